/*
 * Stores a player's game statistics. Each field is bound to a snake_case JSON key through
 * JsonProperty, so Newtonsoft can fill it during deserialization. The rates are whole numbers, and
 * the list of recent games stays a raw JArray.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[System.Serializable]
public class MStat : BaseModel
{
    [JsonProperty("total_games")]
    public int totalGames;
    [JsonProperty("total_won")]
    public int totalWon;
    [JsonProperty("win_rate")]
    public int winRate;
    [JsonProperty("last_games")]
    public JArray lastGames;
    [JsonProperty("bid_success_rate")]
    public int bidSuccessRate;
    [JsonProperty("nill_success_rate")]
    public int nilSuccessRate;
    [JsonProperty("blind_nill_success_rate")]
    public int blindNilSuccessRate;
    [JsonProperty("in_all_count")]
    public int inAllCount;
    [JsonProperty("in_all_success_rate")]
    public int inAllRate;
}
