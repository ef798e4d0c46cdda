using UnityEngine;
 
using System.Xml.Serialization;
 
/// Uses this class allows you to easily scale you're application form multiple DPI/Size screen.
public class DPIScale : MonoBehaviour
{ 
    // The default DPI wich is named "100%" scaling in windows, that one will define your default dimension in all your images and UI elements (e.i 720p - 1200p). 
    [XmlElement("DefaultDPI")]
    [SerializeField]
    public float defaultDPI = 100.0f;

    //Actual DPI of the player screen.
    private float actualDPI = 100.0f;

    public void OnEnable()
    {
        Init();
    }

    public void Init()
    {
        //DPI si unavailable on some device.
        if (Screen.dpi != 0)
        {
            // This resets defaultDPI to 100 every time Init runs, so a value set in the inspector
            // does not last.
            defaultDPI = 100.0f;
            actualDPI = Screen.dpi;
            float proportion = (actualDPI / defaultDPI);
            // 240 dpi gives 2.4. 300 dpi gives 3.0, which is clamped to 2.5. 72 dpi gives 0.72,
            // which is clamped to 0.8.
            proportion = Mathf.Clamp(proportion,0.8f,2.5f);
            if (gameObject.GetComponent<UnityEngine.UI.CanvasScaler>() != null)
            {
                //Overide the scaler of the canvar with the calculated one.
                gameObject.GetComponent<UnityEngine.UI.CanvasScaler>().scaleFactor = proportion;
            }
        }
    }
}
