/*
 * Json.NET target for an invite-friends response; the JSON key reward maps to InviteReward.
 */
using Newtonsoft.Json;
using UnityEngine;

public class MInviteFriendsResult {
	public MInviteFriendsResult () {}
    [JsonProperty("coin")]
    public int Coin{get;set;}
    [JsonProperty("reward")]
    public int InviteReward{get;set;}
    [JsonProperty("invited_friends")]
	public string[] InvitedFriends{get;set;}
}
