using UnityEngine;


public class LoadingIndicator : MonoBehaviour
{

	public GameObject IndicatorImage;
	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		IndicatorImage.transform.Rotate(Vector3.forward * Time.deltaTime * 100);
	}
}
