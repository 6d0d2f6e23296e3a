/*
 * Offers to convert gems into coins. Start parks the popup above the screen and registers it as an
 * open view, and SetData fills the texts and slides it to the center. Accept sends the conversion
 * through WSAPI and then closes the same way as Decline, which unregisters the view, slides the
 * popup below the screen and destroys it.
 */
using BaseClasses;
using APIs;

using Managers;
using UnityEngine;
using UnityEngine.UI;

public class GemConversionPopup : BaseMonoBehaviour {

    public Text descriptionText;
    public Text gemText;

    int _gem;

	// Use this for initialization
	void Start () {
		base.Start();
        transform.position = new Vector3(Screen.width / 2, Screen.height * 1.5f);
        Singleton<SceneManager>.instance.AddToOpenViews(gameObject.name);
	}
	
	// Update is called once per frame
	void Update () {
		base.Update();

        // Escape declines only when this popup is the topmost open view.
        if (Input.GetKeyDown(KeyCode.Escape) && AmIOnTop())
        {
            Decline();
        }
	}

    public void SetData(int gem)
    {
        _gem = gem;

        descriptionText.text = Singleton<LocalizationManager>.instance.GetLocalizedValue("kGemConversionDescription", gem);
        gemText.text = gem.FormatTR();

        LeanTween.move(gameObject, new Vector3(Screen.width / 2, Screen.height / 2), 0.5f).setEaseOutBack();
    }

    public void Accept()
    {
        Singleton<WSAPI>.instance.ConvertGemToCoin(_gem);
        Decline();
    }

    public void Decline()
    {
        Singleton<SceneManager>.instance.RemoveFromOpenViews(gameObject.name);
        LeanTween.move(gameObject, new Vector3(Screen.width / 2, -Screen.height / 2), 0.3f).setEaseInBack().setOnComplete(() => { 

            // The popup may already be destroyed when the tween ends; Unity's overloaded == treats
            // destroyed objects as null.
            if (this == null || gameObject == null)
            {
                return;
            }

            Destroy(gameObject);
        });



    }
}
