using UnityEngine;
using BaseClasses;
using APIs;
using Managers;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;


public class RoomSelectionViewModel : BaseScriptableObject
{
    public bool isLoaded;

	public UnityAction<RoomSelectionPopUp.RoomPopUpUpdateFor> ViewModelUpdated;
	public UnityAction ViewModelDataError;

    public MLobby lobby;

    private bool _isLobbyGetterCoroutineExecuting;
	private int _delayedCallId;

	public RoomSelectionViewModel()
	{
	}

    void Awake()
    {
        SubscribeToNotificationWithSelector(SPConstants.NotificationType.LobbyReceived, LobbyDataReceived);
    }

	void OnDestroy()
    {
		LeanTween.cancel(_delayedCallId);
        base.OnDestroy();
	}
    

	public void GetLobby()
    {
		if(_isLobbyGetterCoroutineExecuting)
		{
			return;
		}
		_isLobbyGetterCoroutineExecuting = true;
		WSAPI.instance.GetLobbyData();
    }
    
	public void LobbyDataReceived(Notification notification)
    {
        this.lobby = (MLobby)notification.Data;
        isLoaded = true;
		bool isFetching = _isLobbyGetterCoroutineExecuting;
		_isLobbyGetterCoroutineExecuting = false;
		ViewModelUpdated(RoomSelectionPopUp.RoomPopUpUpdateFor.RoomData);
#if !UNITY_WEBGL
		// a reply that comes after StopFetching starts no new polling
		if (isFetching)
		{
			_delayedCallId = LeanTween.delayedCall(5f, GetLobby).id;
		}
#endif
    }

    public void StopFetching()
	{
		LeanTween.cancel(_delayedCallId);
		_isLobbyGetterCoroutineExecuting = false;
	}
}
