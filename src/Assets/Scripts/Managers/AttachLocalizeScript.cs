/*
 * Runs in edit mode as well as play mode and counts the UI Text objects each frame. When the count
 * changes, every Text without a LocalizedObject gets one, and its text is reset to the placeholder
 * "Text".
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

[ExecuteInEditMode]
public class AttachLocalizeScript : MonoBehaviour
{
    /// <summary>
    /// Starting at 0 means the first frame that has any Text triggers a pass.
    /// </summary>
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
			foreach( var textObject in texts) {
                        

                LocalizedObject localize = textObject.GetComponent<LocalizedObject>();
                if (localize == null) {
                    textObject.gameObject.AddComponent<LocalizedObject>();
                    textObject.text = "Text";
                }

            }
        }
		_oldTextCount = currentTexCount;
    }
}
