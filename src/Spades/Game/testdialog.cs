using UnityEngine;
using BaseClasses;

public class testdialog : MonoBehaviour
{
    void Awake()
    {
        LocalizationManager.instance.LoadLocalizedText("lng_eng");

    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnGUI()
    {
        if (GUILayout.Button("show"))
        {
            Indicator.Show(null);
        }
        if (GUILayout.Button("hide"))
        {
            Indicator.Hide(null);
        }
    }
}
