using UnityEngine;
using UnityEngine.UI;

public class LocalizedObject : MonoBehaviour
{
    public string TextKey; 
    
    // Start is called before the first frame update
    void Start()
    {
        this.gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue(TextKey);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
