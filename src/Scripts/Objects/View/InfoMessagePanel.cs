/*
 * Shows a coloured message panel that slides to x = 140, waits, then slides to x = -50 and
 * destroys itself. SetData drives the whole lifetime. The delayed auto-hide is skipped once
 * OnClick has set the clicked flag. A click runs the optional callback and starts its own hide
 * with the button disabled, so it cannot fire twice.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InfoMessagePanel : MonoBehaviour
{
	bool _hasClick;
	public Text ContentText;
	Action _onPanelClick;
	SPConstants.InfoMessageTypes _type;
	string _message;
	float _speed = 0.5f;
	float _showTime = 2f;

	public SPConstants.InfoMessageTypes type
	{
		get
		{
			return _type;
		}
		set
		{
			_type = value;
			// Colour is set only for Info, Success and Error; any other value leaves the Image
			// colour unchanged.
			if (_type == SPConstants.InfoMessageTypes.Info)
			{
				gameObject.GetComponent<Image>().color = Color.blue;
			}
			else if (_type == SPConstants.InfoMessageTypes.Success)
			{
				gameObject.GetComponent<Image>().color = Color.green;
			}
			else if (_type == SPConstants.InfoMessageTypes.Error)
			{
				gameObject.GetComponent<Image>().color = Color.red;
			}
		}
	}

	public string message
	{
		get
		{
			return _message;
		}

		set
		{
			_message = value;
			ContentText.text = _message;
		}

	}

	public void SetData(SPConstants.InfoMessageTypes messageType, string content, Action onClick = null)
	{
		type = messageType;
		message = content;
		_onPanelClick = onClick;
		LeanTween.moveX(gameObject, 140f, _speed);

		// Counts 2 s from this call, not from the end of the 0.5 s slide-in.
		LeanTween.delayedCall(_showTime, ()=> {
			if (!_hasClick)
			{
				LeanTween.moveX(gameObject, -50f, _speed).setOnComplete(() => {
					Destroy(gameObject);
				});
			}
		});
	}

	public void OnClick()
	{
		if (_onPanelClick != null)
		{
			_onPanelClick();
		}
		// Set so the pending auto-hide in SetData does not start a second slide-out.
		_hasClick = true;
		HideAndDestroy();	
	}

	/// <summary>
	/// time delays the start of the slide-out; OnClick passes none, so it uses 0.
	/// </summary>
	void HideAndDestroy(float time = 0f)
	{
		gameObject.GetComponent<Button>().enabled = false;

		LeanTween.delayedCall(time, () =>
		{
			LeanTween.moveX(gameObject, -50f, _speed).setOnComplete(() => {
				Destroy(gameObject);
			});
		});

	}
}
