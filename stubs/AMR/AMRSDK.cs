// Stand-in for AMR (Admost mediation ads SDK): ads are not rebuilt. There is never an ad to show: a load
// reports "no ad" through the rewarded-video fail callback on the next frame; showing does nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AMR
{
    public class AMRSdkConfig
    {
        public string ApplicationIdAndroid { get; set; }
        public string ApplicationIdIOS { get; set; }
        public string RewardedVideoIdAndroid { get; set; }
        public string RewardedVideoIdIOS { get; set; }
    }

    public class AMRRewardedVideoView
    {
    }

    public class AMRSDK
    {
        static readonly object gate = new object();
        static readonly List<Action> later = new List<Action>();
        static Action<string> onRewardedVideoFail;

        static AMRSDK()
        {
            Engine.AddTicker(RunLater);
        }

        /// <summary>
        /// The config is ignored here, while the AMR SDK starts its mediation with these
        /// application and ad unit ids.
        /// </summary>
        public static void startWithConfig(AMRSdkConfig config) { }
        public static void setOnRewardedVideoReady(Action<string> callback) { }
        public static void setOnRewardedVideoFail(Action<string> callback) { onRewardedVideoFail = callback; }
        public static void setOnRewardedVideoDismiss(Action<string> callback) { }
        public static void setOnRewardedVideoComplete(Action<string> callback) { }
        public static bool isRewardedVideoReady() { return false; }
        public static void showRewardedVideo() { }
        public static void trackPurchaseForAndroid(string receipt, decimal localizedPrice, string isoCurrencyCode) { }
        public static void trackPurchaseForIOS(string transactionId, decimal localizedPrice, string isoCurrencyCode) { }

        public static void loadRewardedVideo()
        {
            var fail = onRewardedVideoFail;
            if (fail != null) lock (gate) later.Add(() => fail("no ad"));
        }

        static void RunLater(float deltaTime)
        {
            Action[] due;
            lock (gate)
            {
                due = later.ToArray();
                later.Clear();
            }
            foreach (var action in due) Engine.Guard(action);
        }
    }
}
