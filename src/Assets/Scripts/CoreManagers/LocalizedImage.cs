using UnityEngine;
using UnityEngine.UI;

public class LocalizedImage : MonoBehaviour
{
    public string TextKey; 
    
    // Start is called before the first frame update
    void Start()
    {
        string value = LocalizationManager.instance.GetLocalizedValue(TextKey);
        this.gameObject.GetComponent<Image>().sprite = Resources.Load<Sprite>(value);
    }
}
