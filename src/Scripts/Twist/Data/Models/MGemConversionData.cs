/*
 * Holds the outcome of a gem and coin conversion: the gem and coin amounts and their deltas, each
 * read straight from the token as an int.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MGemConversionData : BaseModel
{
    public int Gem { get; set; }
    public int Coin { get; set; }
    public int DeltaCoin{ get; set; }
    public int DeltaGem { get; set; }
    public MGemConversionData(JToken cData)
    {
        Gem = cData.Value<int>("gem");
        Coin = cData.Value<int>("coin");
        DeltaGem = cData.Value<int>("delta_gem");
        DeltaCoin = cData.Value<int>("delta_coin");
    }
}
