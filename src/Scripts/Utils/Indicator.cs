using UnityEngine;

/// <summary>
/// Shows/hides a loading indicator in the given <paramref name="parent"/> or in the current scene
/// </summary>
public class Indicator  {

	/// <summary>
	/// Shows a loading indicator in the given <paramref name="parent"/> or in the current scene
	/// </summary>
	/// <param name="parent">The parent that the indicator should be added </param>
	public static void Show(Transform parent = null) {
		
		if(parent == null){
			GameObject[] indicators = GameObject.FindGameObjectsWithTag("indicator_scene");

			foreach(GameObject item in indicators){
				MonoBehaviour.Destroy(item);
			}

			GameObject indicator = MonoBehaviour.Instantiate<GameObject>(Resources.Load<GameObject>("LoadingIndicator"), GameObject.Find("Canvas").transform);
			indicator.tag = "indicator_scene";
		}else{
			GameObject indicator = MonoBehaviour.Instantiate<GameObject>(Resources.Load<GameObject>("LoadingIndicator"), parent);
			indicator.tag = "indicator_object";
		}

	}

	/// <summary>
	/// Hides all of the instances of the indicator in the scene. can be specific parent to hide in.
	/// </summary>
	/// <param name="parent">The parent to hide in.</param>
	public static void Hide(Transform parent=null) {

		if(parent == null){
			GameObject[] indicators = GameObject.FindGameObjectsWithTag("indicator_scene");

			foreach(GameObject item in indicators){
				MonoBehaviour.Destroy(item);
			}
		}else{
			// Hide if parent assigned
			foreach(Transform child in parent){
				if(child.tag == "indicator_object"){
					MonoBehaviour.Destroy(child.gameObject);
				}
			}
		}

		
	}
}
