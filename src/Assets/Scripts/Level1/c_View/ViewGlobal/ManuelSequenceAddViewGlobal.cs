/*
 * One row of the add-sequence list. With the default id "-1" it is a header that shows a project
 * name and hides its add button. Otherwise it is an indented sequence that clicking adds to the
 * current manual.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ManuelSequenceAddViewGlobal : MonoBehaviour {
    [SerializeField] private TMP_Text _name;
    [SerializeField] private GameObject _addButton;
    private string _id = "-1";

    public void InitAdd(string name, string id = "-1") {
        _id = id;
        if (_id == "-1") {
            _addButton.SetActive(false);
            _name.text = name + " :";
        } else {
            _name.text = "  - " + name;
        }
    }
    
    public void OnClickOnAdd(){
        if (_id != "-1") {
            ControlerGlobal.Instance.AddSequenceToCurrentManuel(_id);
        }
    }
}
