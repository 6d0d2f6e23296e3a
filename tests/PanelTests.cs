// One panel per area, made as the program makes it (Resources.Load + Instantiate under the scene), calling back what
// its job needs when its buttons are pressed (the public methods the buttons call).
using System.Collections.Generic;
using CoreManagers;
using Managers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit makes a new instance for each test, so each test gets a fresh scene root, and Dispose
/// removes it so no panel outlives its test.
/// </summary>
public class PanelTests : System.IDisposable
{
    readonly GameObject scene = new GameObject("panel-scene");

    public void Dispose()
    {
        Object.Destroy(scene);
        // Object.Destroy only takes effect at the end of a frame, so one tick is run to remove the
        // scene before the next test starts.
        Engine.Tick(0.02f);
    }

    T Open<T>(string prefab) where T : Component
    {
        var panel = Object.Instantiate(Resources.Load<T>(prefab), scene.transform, false);
        // One tick lets the new panel run its first frame before the test calls into it.
        Engine.Tick(0.02f);
        return panel;
    }

    /// <summary>
    /// Each step advances the engine by one whole second, which is how the panels' countdowns are
    /// driven here.
    /// </summary>
    static void Seconds(int n) { for (int i = 0; i < n; i++) Engine.Tick(1f); }

    [Fact]
    public void AuctionBidMustTopTheHighestBidAndRunningOutOfTimePasses()
    {
        // The bid time is a setting on a shared instance, so it is restored in finally even when
        // an assertion fails.
        int saved = ConfigManager.instance.bidTime;
        ConfigManager.instance.bidTime = 3;
        try
        {
            var panel = Open<AuctionBiddingPanel>("AuctionBiddingPanel");
            var bids = new List<int>();
            panel.BidHandler = bids.Add;
            // The panel starts hidden until Show is called.
            Assert.False(panel.gameObject.activeSelf);

            panel.Show(5);
            panel.Bid(5);    // not above the highest bid
            panel.Bid(14);   // more tricks than a hand has
            panel.Bid(6);
            panel.Bid(7);    // one bid a turn
            // Of the four bids, only 6 reaches the handler: it is above 5, within a hand's tricks,
            // and the first bid of this turn.
            Assert.Equal(new[] { 6 }, bids);
            Seconds(1);
            // After a bid, the panel hides itself within a second.
            Assert.False(panel.gameObject.activeSelf);

            panel.Show(6);
            Assert.Equal("3", panel.remainingText.text);
            // Five seconds outlast the three-second bid time, so the panel reports -1 on its own.
            Seconds(5);
            Assert.Equal(new[] { 6, -1 }, bids);
        }
        finally { ConfigManager.instance.bidTime = saved; }
    }

    [Fact]
    public void TrumpIsASuitAndRunningOutOfTimeChoosesSpades()
    {
        int saved = ConfigManager.instance.setTrumpTime;
        ConfigManager.instance.setTrumpTime = 2;
        try
        {
            var panel = Open<SelectTrumpPanel>("SelectTrumpPanel");
            var trumps = new List<int>();
            panel.SetTrumpHandler = trumps.Add;

            panel.Show();
            panel.SelectTrump(0);
            panel.SelectTrump(5);
            panel.SelectTrump((int)SPConstants.CardType.Hearts);
            // 0 and 5 are refused, and only Hearts, which is 3, is passed on.
            Assert.Equal(new[] { 3 }, trumps);
            Seconds(1);

            panel.Show();
            Seconds(4);
            // Four seconds outlast the two-second trump time, so Spades is sent without a choice.
            Assert.Equal(new[] { 3, (int)SPConstants.CardType.Spades }, trumps);
        }
        finally { ConfigManager.instance.setTrumpTime = saved; }
    }
}
