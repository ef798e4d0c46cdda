/*
 * Lazily creates this view as a singleton and, once started, spawns the main generate UI prefab
 * under a canvas, keeping its MainPrefabViewGenerate component for other code to use.
 */
using UnityEngine;

public class ViewGenerate : AbstractView
{
    private static ViewGenerate _instance;

    public static ViewGenerate Instance
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed component as null, so the
            // lookup runs again after destruction.
            if (_instance == null)
            {
                GameObject viewGameObject = GameObject.Find("View");
                if (viewGameObject == null)
                {
                    viewGameObject = new GameObject("View");
                    _instance = viewGameObject.AddComponent<ViewGenerate>();
                }
                else
                {
                    // If a "View" object exists without this component, GetComponent returns null,
                    // the error below is logged, and Instance returns null.
                    _instance = viewGameObject.GetComponent<ViewGenerate>();
                }
                if (_instance == null)
                {
                    Debug.LogError("VIEW GENERATE Call");
                }
            }
            return _instance;
        }
    }
    
    [SerializeField]
    
    private Transform _canvas;

    [Header("UI Pages")] [SerializeField] private GameObject _generateMainPrefab;

    [HideInInspector] public MainPrefabViewGenerate mainPrefabViewGenerate;
    private int _currentPageElementsDisplayed;

    public Transform CanvasTransform
    {
        get { return _canvas; }
    }
    private void Start()
    {
        Init();
    }

    public override void Init()
    {
        base.Init();

        if (_canvas == null)
        {
            // Used only when no canvas was assigned in the Inspector.
            _canvas = GameObject.Find("Canvas").transform;
        }

        // Start calls Init, so mainPrefabViewGenerate stays null until this component has started.
        var go = Instantiate(_generateMainPrefab, _canvas);
        mainPrefabViewGenerate = go.GetComponent<MainPrefabViewGenerate>();
    }
}
