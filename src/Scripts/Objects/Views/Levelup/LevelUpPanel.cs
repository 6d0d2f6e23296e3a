/*
 * Shows the player's current level from the profile on Start. On Close it fades out over 0.3 s and
 * destroys itself, but Close does nothing until LetItClose has been called.
 */
using UnityEngine;
using BaseClasses;
using UnityEngine.UI;
using Managers;

public class LevelUpPanel : BaseMonoBehaviour
{

	public Text levelText;

    bool _canClose;

    private void Start()
	{
		base.Start();

        if (ProfileViewModel.instance.myProfile != null)
            levelText.text = ProfileViewModel.instance.myProfile.Level.FormatTR();
	}

    public void LetItClose()
    {
        _canClose = true;

    }

	public void Share()
	{

	}


	void DisplayShareScreen()
	{

	}


	public void Close()
    {
        if (!_canClose) return;

        // Cleared first so repeated Close calls during the fade start no second tween.
        _canClose = false;

		LeanTween.alphaCanvas(gameObject.AddComponent<CanvasGroup>(), 0f, 0.3f).setOnComplete(() => { if (this == null || gameObject == null) return;  Destroy(gameObject); });
       
    }

  
   
}
