using UnityEngine;
using System.Linq;
using UnityEngine.UI;

[ExecuteInEditMode]
public class AttachLocalizeScript : MonoBehaviour
{
    private int _oldTextCount = 0;
    // Use this for initialization

    void Start ()
    {
        
    }
	
	// Update is called once per frame
	void Update ()
	{

        int currentTexCount = FindObjectsOfType<Text>().Count();
        
		if (_oldTextCount != currentTexCount) {


            var texts = FindObjectsOfType<Text>();
			foreach( var i in texts) {
                        

                LocalizedObject localize = i.GetComponent<LocalizedObject>();
                if (localize == null) {
                    i.gameObject.AddComponent<LocalizedObject>();
                    i.text = "Text";
                }

            }
        }
		_oldTextCount = currentTexCount;
    }
}
