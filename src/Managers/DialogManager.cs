/*
 * Creates dialogs from size-specific prefabs under the scene's Canvas and shows them one at a
 * time. Each ShowDialog overload builds and fills a dialog the same way and then appends it to the
 * static DialogQueue. The dialog is activated only if the queue was empty; otherwise it is
 * deactivated. CheckNextDialog drops the front entry and enables the next one, so it must be
 * called once for each dialog that finishes. The overloads differ only in whether the content is
 * text or a GameObject and whether button labels are passed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BaseClasses;
using Element.UI;

public class DialogManager : Singleton<DialogManager> {

	private DialogManager() {
		// The queue is static but assigned here, so constructing another instance replaces it with
		// an empty list and loses any queued dialogs.
		DialogQueue = new List<Dialog>();
	}

	static List<Dialog> DialogQueue;

	void Awake() {
		base.Awake();
	}

	public void ShowDialog(SPConstants.DialogType type, SPConstants.DialogAnimatonSide sideFrom, SPConstants.DialogSize size,
		string title,
		string content,
		bool canClose = true,
		Action onOk = null, Action onYes = null, 
		Action onNo = null, Action onClose = null, Action<object> onReturnValue = null
	  )
	{
		// A size other than these three leaves path empty for Resources.Load.
		string path = string.Empty;
		if (size == SPConstants.DialogSize.Small) {
			path = "DialogSmall";
		} else if (size == SPConstants.DialogSize.Medium) {
			path = "DialogMedium";
		} else if (size == SPConstants.DialogSize.Big) {
			path = "DialogBig";
		}

		var prefabDialog = Resources.Load<Dialog>(path);
		// GameObject.Find returns only an active object named Canvas; if there is none, reading
		// transform throws NullReferenceException.
		var instantiated = Instantiate(prefabDialog, GameObject.Find("Canvas").transform);
		Dialog dialog = instantiated.GetComponent<Dialog>();
		dialog.SetData(type, sideFrom, title, content, canClose, onOk, onYes, onNo, onClose, onReturnValue);

		// The front of the queue is the visible dialog. For example, with three calls in a row the
		// first dialog is activated, and the next two are created deactivated and wait in order.
		if (DialogQueue.Count == 0) {
			dialog.Activate();
		} else {
			dialog.DeActivate();
		}
		DialogQueue.Add(dialog);

	}

	/// <summary>
	/// This overload takes size before sideFrom, the reverse of the first overload, and passes
	/// three button labels through to SetData.
	/// </summary>
	public void ShowDialog(SPConstants.DialogType type,
		SPConstants.DialogSize size,
		SPConstants.DialogAnimatonSide sideFrom,
		string title,
		string content,
		string positiveButtonText = "",
		string negativeButtonText = "",
		string okButtonText = "",
		bool canClose = true,
		Action onOk = null, Action onYes = null, Action onNo = null, Action onClose = null,
		Action<object> onReturnValue = null

		) {
		string path = string.Empty;
		if (size == SPConstants.DialogSize.Small) {
			path = "DialogSmall";
		} else if (size == SPConstants.DialogSize.Medium) {
			path = "DialogMedium";
		} else if (size == SPConstants.DialogSize.Big) {
			path = "DialogBig";
		}

		var prefabDialog = Resources.Load<Dialog>(path);
		var instantiated = Instantiate(prefabDialog, GameObject.Find("Canvas").transform);
		Dialog dialog = instantiated.GetComponent<Dialog>();
		dialog.SetData(type, sideFrom, title, content, positiveButtonText, negativeButtonText, okButtonText, canClose, onOk, onYes, onNo, onClose, onReturnValue);

		if (DialogQueue.Count == 0) {
			dialog.Activate();
		} else {
			dialog.DeActivate();
		}
		DialogQueue.Add(dialog);
	}

	// burda content tipi asagiya obje olarak secilmis
	public void ShowDialog(SPConstants.DialogType type,
		SPConstants.DialogSize size,
		SPConstants.DialogAnimatonSide sideFrom,
		string title,
		GameObject content,
		bool canClose = true,
		Action onOk = null, Action onYes = null, 
		Action onNo = null, Action onClose = null, Action<object> onReturnValue = null
	  )
	{
		string path = string.Empty;
		if (size == SPConstants.DialogSize.Small) {
			path = "DialogSmall";
		} else if (size == SPConstants.DialogSize.Medium) {
			path = "DialogMedium";
		} else if (size == SPConstants.DialogSize.Big) {
			path = "DialogBig";
		}

		var prefabDialog = Resources.Load<Dialog>(path);
		var instantiated = Instantiate(prefabDialog, GameObject.Find("Canvas").transform);
		Dialog dialog = instantiated.GetComponent<Dialog>();
		dialog.SetData(type, sideFrom, title, content, canClose, onOk, onYes, onNo, onClose, onReturnValue);

		if (DialogQueue.Count == 0) {
			dialog.Activate();
		} else {
			dialog.DeActivate();
		}
		DialogQueue.Add(dialog);

	}

	/// <summary>
	/// Takes GameObject content plus button labels, with size before sideFrom as in the text
	/// overload that takes labels.
	/// </summary>
	public void ShowDialog(SPConstants.DialogType type,
		SPConstants.DialogSize size,
        SPConstants.DialogAnimatonSide sideFrom,
        string title,
        GameObject content,
        string positiveButtonText = "",
		string negativeButtonText = "",
		string okButtonText = "",
		bool canClose = true,
		Action onOk = null, Action onYes = null, Action onNo = null, Action onClose = null,
		Action<object> onReturnValue = null
		) {
		string path = string.Empty;
		if (size == SPConstants.DialogSize.Small) {
			path = "DialogSmall";
		} else if (size == SPConstants.DialogSize.Medium) {
			path = "DialogMedium";
		} else if (size == SPConstants.DialogSize.Big) {
			path = "DialogBig";
		}

		var prefabDialog = Resources.Load<Dialog>(path);
		var instantiated = Instantiate(prefabDialog, GameObject.Find("Canvas").transform);
		Dialog dialog = instantiated.GetComponent<Dialog>();
		dialog.SetData(type, sideFrom, title, content, positiveButtonText, negativeButtonText, okButtonText, canClose, onOk, onYes, onNo, onClose, onReturnValue);

		if (DialogQueue.Count == 0) {
			dialog.Activate();
		} else {
			dialog.DeActivate();
		}
		DialogQueue.Add(dialog);

	}

	/// <summary>
	/// RemoveAt(0) throws ArgumentOutOfRangeException on an empty queue. The next dialog is shown
	/// by calling SetActive(true) on its GameObject rather than through its Activate method.
	/// </summary>
	public void CheckNextDialog() {
		DialogQueue.RemoveAt(0);
		if (DialogQueue.Count > 0) {
			DialogQueue[0].gameObject.SetActive(true);
		}
	}

}
