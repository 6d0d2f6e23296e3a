/*
 * One cell of an avatar picker. SetData stores the avatar and a callback, shows the loading
 * indicator and starts an image load through HTTPAPI. SetSprite puts the image in place, and the
 * other callback only hides the indicator. OnClick reports the avatar's name to both Select and
 * the stored action, and only once a sprite is present.
 */
using System;
using BaseClasses;
using APIs;
using UnityEngine;
using UnityEngine.UI;

public class AvatarItem : BaseMonoBehaviour
{

	public Image itemImage;
	public GameObject indicator;

	public MAvatar _avatar;
	public Action<string> Select;

	Action<string> _action;
	bool _isEmpty = false;

	public bool IsEmpty {
		get {
			return _isEmpty;
		}
		set {
			_isEmpty = value;
			// An empty cell shows neither the image nor the indicator.
			itemImage.enabled = !value;
			if (value) {
				indicator.SetActive (false);
			}
		}
	}

	public void SetData (MAvatar avatar, Action<string> action)
	{
		_avatar = avatar;
		_action = action;
		IsEmpty = false;
		indicator.SetActive (true);
		// The second lambda only hides the indicator and leaves any earlier sprite in place.
		HTTPAPI.instance.LoadImage (avatar.url, SetSprite, s => {
			// The cell can be destroyed before the load answers; Unity's == null also catches a
			// destroyed object.
			if (this == null || gameObject == null || indicator == null)
				return;
			indicator.SetActive (false);
		});
	}

	void SetSprite (Sprite sprite)
	{
		if (this == null || gameObject == null || itemImage == null)
			return;
		indicator.SetActive (false);
		itemImage.sprite = sprite;
	}

	// the nearer the item is to the middle of the scroll view, the bigger it is
	public void SetScale ()
	{
		// Example on a 1080-wide screen: at x = 540 the scale is 1; at x = 0, 1 − 540/1080 = 0.5
		// is clamped up to 0.6.
		float distance = Mathf.Abs (transform.position.x - Screen.width / 2f);
		float scale = Mathf.Clamp (1f - distance / Screen.width, 0.6f, 1f);
		transform.localScale = new Vector3 (scale, scale, 1f);
	}

	public void OnClick ()
	{
		// Clicks on an empty cell, or before an image has loaded, are ignored.
		if (IsEmpty || _avatar == null || itemImage.sprite == null)
			return;

		if (Select != null)
			Select (_avatar.name);
		if (_action != null)
			_action (_avatar.name);
	}
}
