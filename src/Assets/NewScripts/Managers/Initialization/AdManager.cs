/*
 * Wraps a rewarded-video ad SDK in a singleton: Awake configures the SDK and registers four result
 * callbacks, LoadVideo starts a load, and ShowVideo plays a ready video or starts a load instead.
 * The callbacks keep IsVideoLoaded and IsVideoLoading in step. They pass the subscriber actions
 * set by SubscribeToAds to UnityThreadHelper's dispatcher instead of calling them directly. A
 * failed load starts another while retryCount is above zero.
 */
using System;
using UnityEngine;
using BaseClasses;
using AMR;
using UnityThreading;

public class AdManager : Singleton<AdManager> {

	AMRSDK amr;

	AMRRewardedVideoView video;

	public bool IsVideoLoaded = false;
	public bool IsVideoLoading = false;

	private Action OnVideoLoaded;
	private Action OnVideoShown;
	private Action OnVideoDismissed;

	private int retryCount = 0;

	void Awake(){

		AMRSDK.startWithConfig(new AMRSdkConfig() {
			ApplicationIdAndroid = "YOUR_AMR_ANDROID_APPLICATION_ID",
			ApplicationIdIOS = "YOUR_AMR_IOS_APPLICATION_ID",
			RewardedVideoIdAndroid = "YOUR_AMR_ANDROID_REWARDED_VIDEO_ID",
			RewardedVideoIdIOS = "YOUR_AMR_IOS_REWARDED_VIDEO_ID"
		});

		AMRSDK.setOnRewardedVideoReady(didReceiveRewardedVideo);
		AMRSDK.setOnRewardedVideoFail(didFailtoReceiveRewardedVideo);
		AMRSDK.setOnRewardedVideoDismiss(didDismissRewardedVideo);
		AMRSDK.setOnRewardedVideoComplete(didCompleteRewardedVideo);
	}

	/// <summary>
	/// retry is how many reloads the failure callback may start, so LoadVideo(2) allows up to three
	/// attempts (with counts 2, 1 and 0). While a load is pending the call does nothing. If a video
	/// is already loaded it calls OnVideoLoaded at once, on the caller's thread, without going
	/// through the dispatcher.
	/// </summary>
	public void LoadVideo(int retry){

		if(IsVideoLoading == true){
			return;
		}

		if(IsVideoLoaded){
			if(OnVideoLoaded != null){
				OnVideoLoaded();
			}
			return;
		}

		IsVideoLoading = true;
		IsVideoLoaded = false;
		AMRSDK.loadRewardedVideo();
		retryCount = retry;
	}

	public void ShowVideo(){

		if(AMRSDK.isRewardedVideoReady()){
			AMRSDK.showRewardedVideo();
		}
		else{
			// Starts a load with no retries.
			LoadVideo(0);
		}
	}

	public void didReceiveRewardedVideo(string networkName){
		IsVideoLoaded = true;
		IsVideoLoading = false;

		if(OnVideoLoaded != null){
			UnityThreadHelper.Dispatcher.Dispatch(() =>
			{
				OnVideoLoaded();
			});
		}
	}

	public void didFailtoReceiveRewardedVideo(string error){
		IsVideoLoaded = false;
		IsVideoLoading = false;

		if(retryCount > 0){
			LoadVideo(retryCount - 1);
		}
	}

	public void didCompleteRewardedVideo(string networkName){
		IsVideoLoaded = false;

		if(OnVideoShown != null){
			UnityThreadHelper.Dispatcher.Dispatch(() =>
			{
				OnVideoShown();
			});
		}
	}

	public void didDismissRewardedVideo(string networkName){
		IsVideoLoaded = false;

		if(OnVideoDismissed != null){
			UnityThreadHelper.Dispatcher.Dispatch(() =>
			{
				OnVideoDismissed();
			});
		}
	}

	/// <summary>
	/// Overwrites all three handlers, so only the latest subscriber is notified; null is allowed
	/// because each call site checks for it.
	/// </summary>
	public void SubscribeToAds(Action onLoaded, Action onShown, Action onDismissed){
		OnVideoLoaded = onLoaded;
		OnVideoShown = onShown;
		OnVideoDismissed = onDismissed;
	}
}
