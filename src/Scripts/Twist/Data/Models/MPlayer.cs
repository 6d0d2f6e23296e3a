/*
 * MPlayer is one seated player's state at a card table: coins, seat, bid, tricks made, round and
 * total scores, bags, team, hand, profile and bot flag. Both the token constructor and SetData run
 * Map, so a player object can be refreshed in place from later messages. IsMe compares the player
 * id with the signed-in profile held by ProfileViewModel.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

[System.Serializable]
public class MPlayer : BaseModel
{
    public MPlayer(){

    }

    public MPlayer(JToken token)
    {
        Map(token);
    }

	public int                  coin { get; set; }
    public string               id { get; set; }
    public bool                 isBot {get;set;}
    public MProfile             profile { get; set; }
	public int                  seat { get; set; }
    public List<MCard>          Hand { get; set; }
    public int                  bid {get;set;}
    public int                  made {get;set;}
    public int                  totalScore { get; set; }
    public int                  totalBag { get; set; }
    public string               team {get;set;}
    public int                  bag {get;set;}
    public int                  roundScore {get;set;}
    public override void SetData(JToken playerJToken) {
        Map(playerJToken);
    }

    public void Map(JToken playerDataJT)
    {
        JObject playerData          = playerDataJT.Value<JObject>();
        id                          = playerData.Value<string>("id");
        coin                        = playerData.Value<int>("coin");
        seat                        = playerData.Value<int>("seat");
        // Unlike the other numeric fields, bid goes through TransformInt, with -10 as its second
        // argument, instead of a plain int read.
        bid                         = SharedTransformers.TransformInt(playerData.Value<JValue>("bid"),-10);
        bag                         = playerData.Value<int>("bag");
        made                        = playerData.Value<int>("made");
        roundScore                  = playerData.Value<int>("round_score");
        totalScore                  = playerData.Value<int>("total_score");
        totalBag                    = playerData.Value<int>("total_bag");
        team                        = playerData.Value<string>("team");

        JArray cardData = playerData.Value<JArray>("hand");
        // When Value<JArray> yields null, Hand is left as it was, so a refresh without a hand
        // keeps the earlier cards; when the array is present, a fresh list replaces the old one.
        if (cardData != null)
        {
            Hand = new List<MCard>();
            for (int i = 0; i < cardData.Count; i++)
            {
                Hand.Add(new MCard(cardData[i]));
            }
        }

        // profile is rebuilt from profile_info on every Map call, replacing any earlier instance.
        profile                     = new MProfile(playerData.Value<JToken>("profile_info"));
        isBot                       = playerData.Value<bool>("is_bot");
    }

    public bool IsMe()
    {
        // Needs ProfileViewModel.instance and its myProfile to be set, and matches by exact string
        // equality of ids.
        return ProfileViewModel.instance.myProfile.Id == this.id;
    }
}
