/*
 * Fills one seat's round result from JSON. SetData passes the token to Map, which casts it to a
 * JObject, reads seat with Value<int> and sends the other six fields through
 * SharedTransformers.TransformInt.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

[System.Serializable]
public class MRoundScore : BaseModel
{
    public MRoundScore()
    {
    }

    public int seat { get; set; }
    public int bid { get; set; }
    public int made { get; set; }
    public int bag { get; set; }
    public int roundScore { get; set; }
    public int totalScore { get; set; }
    public int totalBag { get; set; }

    public override void SetData(JToken roundScoreToken)
    {
        Map(roundScoreToken);
    }

    private void Map(JToken roundScoreToken)
    {
        JObject roundScoreData = roundScoreToken.Value<JObject>();
        // seat is read without a transformer, so Json.NET's Value<int> alone decides what a
        // missing or non-numeric seat gives.
        seat        = roundScoreData.Value<int>("seat");
        // bid passes -10 as TransformInt's second argument, where every other field passes 0.
        bid         = SharedTransformers.TransformInt(roundScoreData.Value<JValue>("bid"), -10);
        made        = SharedTransformers.TransformInt(roundScoreData.Value<JValue>("made"), 0);
        bag         = SharedTransformers.TransformInt(roundScoreData.Value<JValue>("bag"), 0);
        roundScore  = SharedTransformers.TransformInt(roundScoreData.Value<JValue>("round_score"), 0);
        totalScore  = SharedTransformers.TransformInt(roundScoreData.Value<JValue>("total_score"), 0);
        totalBag    = SharedTransformers.TransformInt(roundScoreData.Value<JValue>("total_bag"), 0);
    }
}
