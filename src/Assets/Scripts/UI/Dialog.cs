/*
 * A popup dialog built on BaseDialogWindow. Each SetData overload stores the slide-in side, dialog
 * type, close permission and the OK, yes, no, close and value callbacks in the base class's
 * members. The string overloads fill ContentText. The GameObject overloads instantiate a copy of
 * the given prefab under Panel and hide ContentText. The overloads with button labels also write
 * the yes, no and OK label texts. Activate shows the dialog and slides it from the stored side to
 * the local origin, so SetData has to run first. DeActivate hides the dialog at once.
 */
using UnityEngine;
using UnityEngine.UI;
using BaseClasses;
using System;
using Popups;

public class Dialog : BaseDialogWindow
{
	public GameObject Panel;
	public Text TitleText;
	public Text ContentText;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	public void SetData(SPConstants.DialogType type, SPConstants.DialogAnimatonSide sideFrom, string title, string content, bool canClose = true, Action onOk = null, Action onYes = null, Action onNo = null, Action onClose = null, Action<System.Object> onReturnValue = null)
	{
		// Nothing is shown yet; Activate and the base dialog read these stored values later.
		this.AnimationSide = sideFrom;
		this.DialogType = type;
		this.CanClose = canClose;
		this.OnOk = onOk;
		this.OnYes = onYes;
		this.OnNo = onNo;
		this.OnClose = onClose;
		this.OnOkWithValue = onReturnValue;
		
		this.TitleText.text = title;
		this.ContentText.text = content;
	}

	public void SetData(SPConstants.DialogType type, SPConstants.DialogAnimatonSide sideFrom, string title, GameObject content, bool canClose = true, Action onOk = null, Action onYes = null, Action onNo = null, Action onClose = null, Action<System.Object> onReturnValue = null)
	{
		this.AnimationSide = sideFrom;
		this.DialogType = type;
		this.CanClose = canClose;
		this.OnOk = onOk;
		this.OnYes = onYes;
		this.OnNo = onNo;
		this.OnClose = onClose;
		this.OnOkWithValue = onReturnValue;

		// The copy is parented to Panel. Each call adds one more copy, and copies from earlier
		// calls stay.
		Instantiate (content, Panel.transform);
		
		this.TitleText.text = title;
		// Hides the text body so that only the instantiated content shows under the title.
		this.ContentText.gameObject.SetActive (false);
	}
	
	public void SetData(SPConstants.DialogType type, SPConstants.DialogAnimatonSide sideFrom, string title, string content, string positiveButtonText = "", string negativeButtonText = "", string okButtonText = "", bool canClose = true, Action onOk = null, Action onYes = null, Action onNo = null, Action onClose = null, Action<System.Object> onReturnValue = null)
	{
		// Each label is the Text component on the button object itself; the empty-string defaults
		// clear any label left from earlier.
		this.YesButton.GetComponent<Text> ().text = positiveButtonText;
		this.NoButton.GetComponent<Text> ().text = negativeButtonText;
		this.OkButton.GetComponent<Text> ().text = okButtonText;
		this.AnimationSide = sideFrom;
		this.DialogType = type;
		this.CanClose = canClose;
		this.OnOk = onOk;
		this.OnYes = onYes;
		this.OnNo = onNo;
		this.OnClose = onClose;
		this.OnOkWithValue = onReturnValue;
		
		this.TitleText.text = title;
		this.ContentText.text = content;
	}

	public void SetData(SPConstants.DialogType type, SPConstants.DialogAnimatonSide sideFrom, string title, GameObject content, string positiveButtonText = "", string negativeButtonText = "", string okButtonText = "", bool canClose = true, Action onOk = null, Action onYes = null, Action onNo = null, Action onClose = null, Action<System.Object> onReturnValue = null)
	{
		// Same as the string-content overload with labels, except that the body is a copy of the
		// content prefab placed under Panel.
		this.YesButton.GetComponent<Text> ().text = positiveButtonText;
		this.NoButton.GetComponent<Text> ().text = negativeButtonText;
		this.OkButton.GetComponent<Text> ().text = okButtonText;
		this.AnimationSide = sideFrom;
		this.DialogType = type;
		this.CanClose = canClose;
		this.OnOk = onOk;
		this.OnYes = onYes;
		this.OnNo = onNo;
		this.OnClose = onClose;
		this.OnOkWithValue = onReturnValue;
		
		Instantiate (content, Panel.transform);
		
		this.TitleText.text = title;
		this.ContentText.gameObject.SetActive (false);
	}

	public void Activate()
	{
		gameObject.SetActive (true);
		
		// Start offsets are 500 above, 500 below, 1200 to the left or 1200 to the right. Each
		// slides linearly to 0 on that axis in 0.3 s. Any other side value shows the dialog where
		// it is, with no animation.
		if (AnimationSide == SPConstants.DialogAnimatonSide.FromTop) {
			gameObject.GetComponent<RectTransform> ().localPosition = new Vector3 (0, 500, 0);
			LeanTween.moveLocalY (gameObject, 00, 0.3f).setEase (LeanTweenType.linear);
		} else if (AnimationSide == SPConstants.DialogAnimatonSide.FromBottom) {
			gameObject.GetComponent<RectTransform> ().localPosition = new Vector3 (0, -500, 0);
			LeanTween.moveLocalY (gameObject, 00, 0.3f).setEase (LeanTweenType.linear);
		} else if (AnimationSide == SPConstants.DialogAnimatonSide.FromLeft) {
			gameObject.GetComponent<RectTransform> ().localPosition = new Vector3 (-1200, 0, 0);
			LeanTween.moveLocalX (gameObject, 00, 0.3f).setEase (LeanTweenType.linear);
		} else if (AnimationSide == SPConstants.DialogAnimatonSide.FromRight) {
			gameObject.GetComponent<RectTransform> ().localPosition = new Vector3 (1200, 0, 0);
			LeanTween.moveLocalX (gameObject, 00, 0.3f).setEase (LeanTweenType.linear);
		}
	}
	
	public void DeActivate()
	{
		// Hiding has no exit animation and does not reset the position or the callbacks.
		gameObject.SetActive (false);
	}
}
