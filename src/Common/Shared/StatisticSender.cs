// Sends an anonymous usage statistic (an event name and the app mode) to the backend's statistics endpoint; My3DplayerManager calls it in Prod only.
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class StatisticSender
{
    [System.Serializable]
    private class Statistic
    {
        public string name;
        public string mode;
    }

    public void SendStatistic(string myStat)
    {
        Statistic statistic = new Statistic { name = myStat, mode = AbstractControler.Mode.ToString() };
        ResourcesManager.Instance.StartCoroutine(Send(JsonUtility.ToJson(statistic)));
    }

    private IEnumerator Send(string json)
    {
        using (UnityWebRequest www = UnityWebRequest.Post(EditorConfigConst.M3PURL + "statistics", json))
        {
            www.SetRequestHeader("Content-Type", "application/json;charset=UTF-8");
            www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("Statistic not sent: " + www.error);
            }
        }
    }
}
