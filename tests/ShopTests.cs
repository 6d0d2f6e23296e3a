// Shop, special offers and the economy through the program: the server stand-in and the game
// as processes, the shop's items tapped as their buttons would, the alert's Yes clicked. The stand-in's catalogue
// (State.Shop.cs): coin packs 5,000/20,000/100,000 for 5/15/60 gems and 500,000 at the app store; gem packs at the
// app store; VIP day 5,000 coins, week 15 gems, month 40 gems, month at the app store; items 101 (5 gems), 102
// (level 5), 103 (VIP only); campaigns: gems+coins at the app store (80%), VIP+30 gems for 5,000 coins (70%), 30,000
// coins for 10 gems (50%). A new player has 10,000 coins and 20 gems. The app store stand-in answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ShopTests
{
    static readonly System.Globalization.CultureInfo Invariant = System.Globalization.CultureInfo.InvariantCulture;

    static string OpenShop(GameProcess game)
    {
        game.Do("call MenuScene MenuSceneController.ShowShop");
        return game.WaitFor("productItemPrefab(Clone)");
    }

    /// What the screen shows under the first object of that name (its line and the deeper-indented ones).
    static string Under(string screen, string name)
    {
        var lines = screen.Split('\n');
        // A match is either the name followed by a colon or the bare name on its own line; with no
        // match the result is empty.
        int start = Array.FindIndex(lines, l => l.TrimStart().StartsWith(name + ":") || l.Trim() == name);
        if (start < 0) return "";
        int depth = lines[start].Length - lines[start].TrimStart().Length;
        // Deeper lines belong to the object, as do lines starting with neither a space nor '>'.
        // The first line at its own depth or shallower ends it.
        var below = lines.Skip(start + 1).TakeWhile(l => l.Length - l.TrimStart().Length > depth || !l.StartsWith(" ") && !l.StartsWith(">"));
        return string.Join("\n", new[] { lines[start] }.Concat(below));
    }

    static string Balance(int coin, int gem)
    {
        // Coins are grouped with the invariant culture, e.g. 35000 → "35,000"; gems are not
        // grouped. The 6-space indent must match the screen.
        return "coinText: \"" + coin.ToString("N0", Invariant) + "\"\n      gemText: \"" + gem + "\"";
    }

    /// Taps the shop's item (e.g. "productItemPrefab(Clone)#2 ShopProductItem") and says Yes to its confirmation.
    static void Buy(GameProcess game, string item)
    {
        game.Do("call " + item + ".BuyItem");
        game.WaitFor("AlertWindowPanel(Clone)");
        game.Do("click yesButton");
    }

    static void QuickPlayMasterRoom(GameProcess game)
    {
        game.Do("call MenuScene MenuSceneController.ShowRoomSelection Spades");
        game.WaitFor("roomName: \"Master\"");
        // Cell 4 is the master room, logged as room 4.
        game.Do("call RoomSelectionCell(Clone)#4 RoomSelectionCell.DidTapCell");
        game.Do("call roomSelectionPopUp RoomSelectionPopUp.QuickPlay");
    }

    [Fact]
    public void ShopLoadsTheCatalogueWithItsSectionsVipTabAndImages()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server).SignUp("Alice"))
        {
            string shop = Under(OpenShop(game), "Shop(Clone)");
            foreach (var text in new[] { "5,000 COINS", "20,000 COINS", "100,000 COINS", "COINS_500000", "GEMS_50", "GEMS_150", "\"$0.99\"", "\"Most popular\"", Balance(10000, 20) })
                Assert.Contains(text, shop);
            Assert.Contains("http GET products user 1 en_US", server.Log);
            ServerProcess.Wait(() => server.Log.Contains("avatar/shop/img/coins_5000.png") && server.Log.Contains("avatar/shop/img/gems_150.png"), 10);
            shop = Under(game.Do("call Shop(Clone) Shop.TabChanged 1"), "Shop(Clone)");
            foreach (var text in new[] { "\"DAILY\"", "\"WEEKLY\"", "\"MONTHLY\"", "\"vip_month_iap\"", "\"+ 100,000\"" })
                Assert.Contains(text, shop);
            // The second player's catalogue comes without the VIP bonus.
            server.Type("vip-bonus off");                    // the VIP product at the app store, with no bonus, still shows
            using (var bob = new GameProcess(server).SignUp("Bob"))
            {
                OpenShop(bob);
                bob.Do("call Shop(Clone) Shop.TabChanged 1");
                shop = Under(bob.WaitFor("productImage: image vip_month_iap"), "Shop(Clone)");
                Assert.Contains("PFBlackBackground(Clone)", shop);
                Assert.DoesNotContain("+ 100,000", shop);
            }
        }
    }

    [Fact] // the store stand-in answers unpaid, so the purchase fails as the code shows it and nothing is credited
    public void RealMoneyPurchaseIsDeclinedByTheStoreAndNothingIsCredited()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server, null, new Dictionary<string, string> { ["SPADES_LOG"] = "1" }).SignUp("Alice"))
        {
            OpenShop(game);
            game.Do("call productItemPrefab(Clone)#4 ShopProductItem.BuyItem");       // 500,000 coins at the app store
            ServerProcess.Wait(() => game.Output.Contains("OnPurchaseFailed: FAIL. Product: 'coins_500000', PurchaseFailureReason: PaymentDeclined"), 10);
            Assert.Contains(Balance(10000, 20), game.Do("wait 1"));
            // The declined payment never reaches the server.
            Assert.DoesNotContain("iap_purchase", server.Log);
        }
    }

    [Fact] // once the gems ran out the pack says so (it follows the balance), and so does the special offer's 10-gem campaign, which leads to the shop
    public void CoinPacksBoughtWithGemsUpdateBothBalancesUntilTheGemsRunOut()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server).SignUp("Alice"))
        {
            OpenShop(game);
            Buy(game, "productItemPrefab(Clone)#2 ShopProductItem");
            // Pack 2: 20,000 coins for 15 gems, so 10,000 + 20,000 = 30,000 coins and 20 − 15 = 5
            // gems.
            game.WaitFor(Balance(30000, 5));
            Buy(game, "productItemPrefab(Clone)#1 ShopProductItem");
            // Pack 1: 5,000 coins for 5 gems, so 35,000 coins and 0 gems.
            game.WaitFor(Balance(35000, 0));
            game.Do("call productItemPrefab(Clone)#1 ShopProductItem.BuyItem");
            Assert.Contains("header: \"Not enough gem\"", Under(game.WaitFor("AlertWindowPanel(Clone)"), "AlertWindowPanel(Clone)"));
            game.Do("call AlertWindowPanel(Clone) AlertWindow.ClosePanel");
            game.Do("call Shop(Clone) Shop.Hide");
            game.Do("wait 0.6");
            game.Do("call MenuScene MenuSceneController.ShowSpecialOffer");
            game.WaitFor("campaignCost: \"10\"");
            game.Do("call campaignItemPrefab(Clone)#3 CampaignItem.BuyCampaign");
            string screen = game.WaitFor("AlertWindowPanel(Clone)");
            Assert.Contains("header: \"Not enough gem\"", Under(screen, "AlertWindowPanel(Clone)"));
            Assert.DoesNotContain("productItemPrefab(Clone)", screen);
            game.Do("click yesButton");
            game.WaitFor("productItemPrefab(Clone)");
            // Both refusals come from the game, and the server never sees them.
            Assert.DoesNotContain("insufficient_gem", server.Log);
        }
    }

    [Fact]
    public void VipBoughtWithCoinsShowsTheVipPanelEndTimeAndBonus()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server).SignUp("Alice"))
        {
            OpenShop(game);
            game.Do("call Shop(Clone) Shop.TabChanged 1");
            Buy(game, "vipItemPrefab(Clone)#1 ShopVIPItem");                                        // a day for 5,000 coins, +1,000
            string shop = Under(game.WaitFor("VIPEnabledPanel(Clone)"), "Shop(Clone)");
            // 10,000 − 5,000 + the 1,000 bonus = 6,000 coins.
            Assert.Contains(Balance(6000, 20), shop);
            Assert.Contains("CoinText: \"1,000\"", shop);
            Assert.Contains("HeaderText: \"Daily\"", shop);
            Assert.Contains("VIPEndsAt: \"" + DateTime.UtcNow.AddDays(1).ToString("dd MMMM yyyy", Invariant) + "\"", shop);
            Assert.Contains("avatar/shop/icon/vip_day.png", server.Log);
            Buy(game, "vipItemPrefab(Clone)#2 ShopVIPItem");                                        // a week for 15 gems
            // The week adds 10,000 coins (6,000 → 16,000), and gems go 20 − 15 = 5.
            game.WaitFor(Balance(16000, 5));
            game.Do("call vipItemPrefab(Clone)#2 ShopVIPItem.BuyItem");                             // now too dear
            Assert.Contains("header: \"Not enough gem\"", Under(game.WaitFor("AlertWindowPanel(Clone)"), "AlertWindowPanel(Clone)"));
        }
    }

    [Fact]
    public void ItemBoughtWithGems()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server).SignUp("Alice"))
        {
            OpenShop(game);
            game.Do("call Shop(Clone) Shop.DidTapToBuyItemWithId 101 true");
            Assert.Contains("\"Lucky Card\"", Under(game.WaitFor("AlertWindowPanel(Clone)"), "AlertWindowPanel(Clone)"));
            game.Do("click yesButton");
            // Item 101 costs 5 gems: 20 → 15.
            game.WaitFor(Balance(10000, 15));
            Assert.Contains("store_purchase user 1 101 ok", server.Log);
        }
    }

    [Fact] // shown at the first visit of the VIP tab only
    public void VipFeaturesShowAtTheFirstVisitOfTheVipTab()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server).SignUp("Alice"))
        {
            OpenShop(game);
            Assert.Contains("PFBlackBackground(Clone)", Under(game.Do("call Shop(Clone) Shop.TabChanged 1"), "Shop(Clone)"));
            game.Do("call Shop(Clone) Shop.HideVIPFeatures");
            game.Do("wait 0.5");
            game.Do("call Shop(Clone) Shop.TabChanged 0");
            string shop = Under(game.Do("call Shop(Clone) Shop.TabChanged 1"), "Shop(Clone)");
            Assert.Contains("vipItemPrefab(Clone)", shop);
            Assert.DoesNotContain("PFBlackBackground(Clone)", shop);
        }
    }

    [Fact] // too few coins for the room, and too few gems to cover them
    public void RefusedQuickPlayRedirectsToTheShop()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server).SignUp("Alice"))
        {
            QuickPlayMasterRoom(game);
            string popup = Under(game.WaitFor("RedirectToShopPopup(Clone)"), "RedirectToShopPopup(Clone)");
            Assert.Contains("headerText: \"Not enough coin\"", popup);
            // A new player's 10,000 coins fall short of the room, and 20 gems cannot cover the
            // rest.
            Assert.Contains("quick_play user 1 spades room 4 error insufficient_coin", server.Log);
            game.Do("call RedirectToShopPopup(Clone) RedirectToShopPopup.Buy");
            game.WaitFor("productItemPrefab(Clone)");
        }
    }

    [Fact] // after the VIP campaign (5,000 coins and 50 gems) the master room needs 50,000 coins = 45 gems more
    public void RefusedQuickPlayOffersGemsForCoinsAndThePlayCanBeRetried()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server).SignUp("Alice"))
        {
            game.Do("call MenuScene MenuSceneController.ShowSpecialOffer");
            game.WaitFor("campaignCost: \"5,000\"");
            game.Do("call campaignItemPrefab(Clone)#2 CampaignItem.BuyCampaign");
            game.Do("click yesButton");
            ServerProcess.Wait(() => server.Log.Contains("store_purchase user 1 campaign_vip ok"), 10);
            QuickPlayMasterRoom(game);
            // 50,000 − 5,000 = 45,000 coins short, at 1,000 coins a gem, so 45 gems. Afterwards
            // the player has 50 − 45 = 5 gems and 50,000 coins.
            Assert.Contains("gemText: \"45\"", game.WaitFor("GemConversionPopup(Clone)"));
            game.Do("call GemConversionPopup(Clone) GemConversionPopup.Accept");
            ServerProcess.Wait(() => server.Log.Contains("convert_gem_to_coin user 1 45 gem ok: gem 5 coin 50000"), 10);
            QuickPlayMasterRoom(game);
            game.WaitFor("GameSceneController");
        }
    }

    [Fact]
    public void SpecialOfferListsTheCampaignsAndBuysOneWithGems()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server).SignUp("Alice"))
        {
            game.Do("call MenuScene MenuSceneController.ShowSpecialOffer");
            string offer = Under(game.WaitFor("campaignCost: \"10\""), "SpecialOfferPanel(Clone)");
            foreach (var text in new[] { "campaignCost: \"$0.99\"", "discount: \"%80\"", "discount: \"%70\"", "discount: \"%50\"", "\"Ends in 29:", "\"Ends in 2 hours\"", "\"Ends in 1 days\"", "30,000</color> Coin camp desc" })
                Assert.Contains(text, offer);
            Assert.Contains("campaignSaleText: \"%80\"", game.Do("show"));
            game.Do("call campaignItemPrefab(Clone)#3 CampaignItem.BuyCampaign");
            game.Do("click yesButton");
            ServerProcess.Wait(() => server.Log.Contains("store_purchase user 1 campaign_coins ok"), 10);
            game.Do("wait 0.5");
            Assert.DoesNotContain("SpecialOfferPanel(Clone)", game.Do("show"));
            // 10,000 + 30,000 = 40,000 coins, and 20 − 10 = 10 gems.
            Assert.Contains(Balance(40000, 10), OpenShop(game));
            game.Do("call Shop(Clone) Shop.Hide");
            game.Do("wait 0.6");
            game.Do("call MenuScene MenuSceneController.ShowSpecialOffer");
            string again = Under(game.WaitFor("campaignItemPrefab(Clone)"), "SpecialOfferPanel(Clone)");
            Assert.Equal(2, again.Split('\n').Count(l => l.Contains("campaignItemPrefab(Clone)")));   // the bought one is gone
            server.Type("campaigns off");                    // a catalogue with no campaign: the offer opens empty
            using (var bob = new GameProcess(server).SignUp("Bob"))
            {
                ServerProcess.Wait(() => server.Log.Contains("http GET products user 2"), 10);
                // Only output written after this point is searched for exceptions.
                int start = bob.Output.Length;
                bob.Do("call MenuScene MenuSceneController.ShowSpecialOffer");
                string empty = Under(bob.Do("wait 2"), "SpecialOfferPanel(Clone)");
                Assert.Contains("SpecialOfferPanel(Clone)", empty);
                Assert.DoesNotContain("campaignItemPrefab(Clone)", empty);
                Assert.DoesNotContain("Exception", bob.Output.Substring(start));
            }
        }
    }

    [Fact] // a campaign paid with coins that gives VIP and gems: both balances and the VIP state follow the server
    public void VipCampaignPaidWithCoinsUpdatesBothBalancesAndTheVipState()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server).SignUp("Alice"))
        {
            game.Do("call MenuScene MenuSceneController.ShowSpecialOffer");
            game.WaitFor("campaignCost: \"5,000\"");
            game.Do("call campaignItemPrefab(Clone)#2 CampaignItem.BuyCampaign");
            game.Do("click yesButton");
            Assert.Contains("HeaderText: \"Congrats to be vip\"", game.WaitFor("VIPEnabledPanel(Clone)"));
            string shop = Under(OpenShop(game), "Shop(Clone)");
            // 10,000 − 5,000 = 5,000 coins, and 20 + 30 = 50 gems; the VIP lasts seven days.
            Assert.Contains(Balance(5000, 50), shop);
            Assert.Contains("VIPEndsAt: \"" + DateTime.UtcNow.AddDays(7).ToString("dd MMMM yyyy", Invariant) + "\"", shop);
        }
    }

    [Fact] // the shop's own checks: too few gems, the item's level limit and VIP-only items stop before the server
    public void ShopChecksStopPurchasesTheyDoNotAllow()
    {
        using (var server = new ServerProcess())
        using (var game = new GameProcess(server).SignUp("Alice"))
        {
            OpenShop(game);
            var taps = new[]
            {
                Tuple.Create("call productItemPrefab(Clone)#3 ShopProductItem.BuyItem", "header: \"Not enough gem\""),      // 60 gems
                Tuple.Create("call Shop(Clone) Shop.DidTapToBuyItemWithId 102 true", "header: \"YETERSİZ SEVİYE\""),       // level 5
                Tuple.Create("call Shop(Clone) Shop.DidTapToBuyItemWithId 103 true", "header: \"SADECE VIP\""),            // VIP only
                Tuple.Create("call Shop(Clone) Shop.DidTapToBuyItemWithId vip_month false", "header: \"Not enough gem\""), // 40 gems
            };
            foreach (var tap in taps)
            {
                game.Do(tap.Item1);
                Assert.Contains(tap.Item2, Under(game.WaitFor("AlertWindowPanel(Clone)"), "AlertWindowPanel(Clone)"));
                game.Do("call AlertWindowPanel(Clone) AlertWindow.ClosePanel");
                // Same 0.6 s wait after closing as after Shop.Hide elsewhere, before the next tap.
                game.Do("wait 0.6");
            }
            Assert.DoesNotContain("store_purchase", server.Log);
        }
    }

    [Fact] // the ads stand-in never has an ad: a load retries as asked, then stops; showing loads again
    public void AdManagerLoadRetriesAndShowFallsBackToLoadingWhenThereIsNoAd()
    {
        var ads = AdManager.instance;
        bool loaded = false;
        ads.SubscribeToAds(() => loaded = true, null, null);
        // LoadVideo(2) is asked to retry; ten frames later loading has stopped with no ad.
        ads.LoadVideo(2);
        Assert.True(ads.IsVideoLoading);
        for (int i = 0; i < 10; i++) UnityEngine.Engine.Tick(0.02f);
        Assert.False(ads.IsVideoLoading);
        Assert.False(ads.IsVideoLoaded);
        ads.ShowVideo();
        // Showing with no ad loaded starts a load instead, which also stops within three frames.
        Assert.True(ads.IsVideoLoading);
        for (int i = 0; i < 3; i++) UnityEngine.Engine.Tick(0.02f);
        Assert.False(ads.IsVideoLoading);
        Assert.False(loaded);
    }
}
