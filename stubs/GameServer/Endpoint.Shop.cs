// The game server stand-in (not the real server): the WebSocket commands of the shop and the economy — buying with
// gems or coins (store_purchase), crediting an app store purchase by its receipt (iap_purchase), converting gems to
// coins, and the banner reward. Replies are MPurchaseData, MGemConversionData and MBannerClaimData.
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Endpoint
    {
        Tuple<string, JObject, string> ShopProduct(JObject d)
        {
            string productId = d.Value<string>("product_id");
            _note += " " + productId;
            var found = ServerState.FindProduct(Me, productId);
            if (found == null)
                throw new Refusal(d["campaign_id"] != null ? "campaign_not_found" : "product_not_found");
            if (found.Item1 == "campaign" && found.Item2.Value<string>("campaign_id") != d.Value<string>("campaign_id"))
                throw new Refusal("campaign_not_found");
            return found;
        }

        // {product_id, campaign_id?} -> MPurchaseData; errors product_not_found, campaign_not_found, iap_product (paid at the
        // app store), insufficient_level, not_vip, insufficient_gem, insufficient_coin
        void store_purchase(JObject d)
        {
            var found = ShopProduct(d);
            JObject product = found.Item2;
            string costType = product.Value<string>("cost_type");
            int cost = product.Value<int?>("cost") ?? 0;
            if (costType != "gem" && costType != "coin")
                throw new Refusal("iap_product");
            if (found.Item1 == "item" && product.Value<int>("level_limit") > Me.Level)
                throw new Refusal("insufficient_level");
            if (found.Item1 == "item" && product.Value<bool>("is_vip") && Me.VipEndsAt <= ServerState.Now())
                throw new Refusal("not_vip");
            if (costType == "gem" && Me.Gem < cost)
                throw new Refusal("insufficient_gem");
            if (costType == "coin" && Me.Coin < cost)
                throw new Refusal("insufficient_coin");
            int gemBefore = Me.Gem, coinBefore = Me.Coin;
            if (costType == "gem") Me.Gem -= cost; else Me.Coin -= cost;
            JObject reply = ServerState.Deliver(Me, found, null, gemBefore, coinBefore);
            _result = " -" + cost + " " + costType + ": gem " + Me.Gem + " coin " + Me.Coin;
            Reply(reply);
        }

        // {corr_id (order / transaction id), store, product_id, receipt, campaign_id?} -> MPurchaseData; errors
        // product_not_found, campaign_not_found, not_iap_product, invalid_receipt, existing_purchase (already credited)
        void iap_purchase(JObject d)
        {
            var found = ShopProduct(d);
            string corrId = d.Value<string>("corr_id"), receipt = d.Value<string>("receipt");
            _note += " " + d.Value<string>("store") + " order " + corrId;
            if (found.Item2.Value<string>("cost_type") != "iap")
                throw new Refusal("not_iap_product");
            if (string.IsNullOrEmpty(corrId) || string.IsNullOrEmpty(receipt))
                throw new Refusal("invalid_receipt");
            if (ServerState.StoreTransactions.Contains(corrId) || ServerState.StoreTransactions.Contains(receipt))
                throw new Refusal("existing_purchase");
            ServerState.StoreTransactions.Add(corrId);
            ServerState.StoreTransactions.Add(receipt);
            JObject reply = ServerState.Deliver(Me, found, corrId, Me.Gem, Me.Coin);
            _result = ": gem " + Me.Gem + " coin " + Me.Coin;
            Reply(reply);
        }

        // {gem} -> {gem, coin, delta_gem, delta_coin}; errors invalid_amount, insufficient_gem
        void convert_gem_to_coin(JObject d)
        {
            int gem = d.Value<int?>("gem") ?? 0;
            _note += " " + gem + " gem";
            if (gem <= 0)
                throw new Refusal("invalid_amount");
            if (Me.Gem < gem)
                throw new Refusal("insufficient_gem");
            Me.Gem -= gem;
            Me.Coin += gem * ServerState.CoinsPerGem;
            _result = ": gem " + Me.Gem + " coin " + Me.Coin;
            Reply(new JObject { ["gem"] = Me.Gem, ["coin"] = Me.Coin, ["delta_gem"] = gem, ["delta_coin"] = gem * ServerState.CoinsPerGem });
        }

        // -> MBannerClaimData {reward_data{state, reward, banner_reward, currency}, gem, coin}; error already_claimed
        // within banner_video_timeout (parameters) of the last claim
        void claim_banner_reward(JObject d)
        {
            if (ServerState.Now() - Me.LastBannerSeenAt < 60)
                throw new Refusal("already_claimed");
            Me.LastBannerSeenAt = ServerState.Now();
            Me.Coin += ServerState.BannerReward;
            _result = " +" + ServerState.BannerReward + " coin: coin " + Me.Coin;
            Reply(new JObject
            {
                ["reward_data"] = new JObject { ["state"] = 1, ["reward"] = ServerState.BannerReward, ["banner_reward"] = ServerState.BannerReward, ["currency"] = "coin" },
                ["gem"] = Me.Gem,
                ["coin"] = Me.Coin,
            });
        }
    }
}
