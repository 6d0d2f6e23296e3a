/*
 * Holds a minimum and maximum pair, set directly or read from a JSON array.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class MinMaxEnding : BaseModel
{
    public int minumumValue;
    public int maximumValue;

    public MinMaxEnding()
    {
    }

    public MinMaxEnding(JToken data)
    {
        // Element 0 is the minimum and element 1 the maximum, so the array needs at least two
        // entries.
        JArray parsedData = data.Value<JArray>();
        minumumValue = parsedData[0].Value<int>();
        maximumValue = parsedData[1].Value<int>();
    }

    public MinMaxEnding(int minVal, int maxVal)
    {
        minumumValue = minVal;
        maximumValue = maxVal;
    }

    /// <summary>
    /// Formats the pair as "min / max", for example 100 / 500.
    /// </summary>
    public override string ToString()
    {
        return minumumValue + " / "+ maximumValue;
    }
}
