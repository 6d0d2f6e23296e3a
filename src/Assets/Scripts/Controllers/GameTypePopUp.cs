/*
 * A popup that asks the player to pick a game type: Show records which flow asked for it, and the
 * choice is passed back through SelectinHandler together with that flow before the popup slides
 * out.
 */
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GameTypePopUp : BaseMonoBehaviour
{

	public enum GameTypeCalledFor
	{
		QuickPlay,RoomSelection
	}


	public UnityAction<SPConstants.GameType, GameTypeCalledFor> SelectinHandler;

	public GameTypeCalledFor gameType;

    int _remainingTime;
    int _delayedCallId;


	void Awake()
	{
		base.Awake();
		Hide () ;
	}

	void OnDestroy()
	{
		SelectinHandler = null;
		base.OnDestroy();
	}

	public void Show(GameTypeCalledFor gType)
	{


		gameType = gType;
		gameObject.SetActive (true);
		SlideIn ();
	}

    void LockUI()
    {
        LeanTween.cancel(_delayedCallId);
    }

    public void Hide()
    {
        LockUI();
		SendToTopCenter ();
		gameObject.SetActive (false);
	}

	public void SlideOut()
	{

		Singleton<NotificationCenter>.instance.PostNotification (this, SPConstants.NotificationType.RemoveBlackBackground);
		SlideOut (Hide);
	}

	/// <summary>
	/// 0 maps to SpadesTeam and any other value maps to Auction; unlike the public SlideOut, this
	/// path does not post RemoveBlackBackground.
	/// </summary>
	public void SelectGameType(int gType)
	{

	    LockUI();
	    if (gType == 0) {
	        SelectinHandler (SPConstants.GameType.SpadesTeam, gameType);
	    } else {
	        SelectinHandler (SPConstants.GameType.Auction, gameType);  
	    }
		SlideOut (Hide);
	}
}
