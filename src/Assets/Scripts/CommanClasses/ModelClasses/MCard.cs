/*
 * A serializable card model that holds a card type and an integer value. It is read from JSON
 * through the JToken constructor or SetData, and both go through Map. ToObject writes it back to
 * JSON. Clone and Equals use only type and value, so Clone resets Index, IsUsed, WasJoker,
 * IsReversed and IsMarkedAsPlayed, and Equals ignores them.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BaseClasses;

[System.Serializable]
public class MCard : BaseModel
{
	#region Public Variables
	[JsonProperty("type")]
  	public SPConstants.CardType type;

  	[JsonProperty ("value")]
  	public int value;

    public int Index;
    public bool IsUsed;
    public bool WasJoker;
	public bool IsReversed;
    public bool IsMarkedAsPlayed;
    #endregion

    #region Constructors 
    public MCard(SPConstants.CardType type, int value)
	{
		this.type = type;
		this.value = value;
	}

	public MCard()
	{
	}

    public MCard(JToken cardDataJT)
    {
       Map(cardDataJT);
    }

    #endregion

    public MCard Clone ()
    {
        return new MCard(type, value);
    }

    public string Key()
    {
        return ToString();
    }



    #region Public Methods
    public override void SetData(JToken cardDataJT)
    {
        Map (cardDataJT);
    }
	
	void Map(JToken cardDataJT)
	{
		JObject _cardDataJO = cardDataJT.Value<JObject> ();
        // The type is read as an int and cast to the enum, so an int that names no enum member is
        // still stored.
        this.type = (SPConstants.CardType)cardDataJT.Value<int>("type");

        this.value = _cardDataJO.Value<int> ("value");
    }

    public JObject ToObject()
    {
        JObject cardObject = new JObject();
        cardObject.Add("type", (int)type);
        cardObject.Add("value", value);
        return cardObject;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is MCard)) {
            return false;
        }

        MCard card = (MCard)obj;
        return card.type == this.type && card.value == this.value;
    }
    #endregion
}
