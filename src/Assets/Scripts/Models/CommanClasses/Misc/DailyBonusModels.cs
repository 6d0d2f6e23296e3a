/*
 * Data for daily bonus states and a seven-day reward cycle; each type is filled from a JSON token
 * in its constructor. SevenDayData holds claim status and a SevenDayStateData, which lists one
 * SevenDayReward per state_rewards entry. Each reward in turn lists its ItemPossibilites.
 * SevenDayRewardResult holds either the outcome of a claim or only an error flag. Several members
 * are not read from JSON and keep their defaults until other code sets them.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

/// <summary>
/// Adds nothing to BaseModel; SetData is not overridden.
/// </summary>
public class DailyBonusModels : BaseModel
{
    #region Constructors

    public DailyBonusModels()
    {
    }
    #endregion
}
[Serializable]
public class DailyBonusState
{
    #region Public Methods

    public DailyBonusState(JToken data)
    {
        this.State = data.Value<int>("state");
        // The type string is mapped to a DBStateType by SharedTransformers.TransformStateType.
        this.Type = SharedTransformers.TransformStateType(data.Value<string>("type"));
        this.Limit = data.Value<int>("limit");
    }

    #endregion

    #region Properties

    public int State { get; set; }
    public SPConstants.DBStateType Type { get; set; }
    public int Limit { get; set; }
    /// <summary>
    /// These four are not parsed and stay false or 0 until other code sets them.
    /// </summary>
    public bool IsActive { get; set; }
    public bool IsClaimed { get; set; }
    public bool IsCurrent { get; set; }
    public int Completed { get; set; }

    #endregion
}
[Serializable]
public class SevenDayData 
{
    public SevenDayData(JToken data)
    {
        this.can_claim = data.Value<bool>("can_claim");
        this.claimed_at = data.Value<int>("claimed_at");
        this.dlb_state=data.Value<int>("dlb_state");
        this.states_data =new SevenDayStateData(data.Value<JToken>("states_data"));
    }


    #region Properties

    public bool can_claim { get; set; }
    public int claimed_at { get; set; }
    public int dlb_state { get; set; }
    public SevenDayStateData states_data { get; set; }

    #endregion
}

[Serializable]
public class SevenDayStateData
{
    public SevenDayStateData(JToken data)
    {
        this.max_day = data.Value<int>("max_day");
        var arrayJT = data.Value<JArray>("state_rewards");
        this.state_rewards = new List<SevenDayReward>();
        // state_rewards must be an array, since Count is read without a null check. The list keeps
        // server order, so index i holds the i-th reward.
        for (int i = 0; i < arrayJT.Count; i++)
        {
            this.state_rewards.Add(new SevenDayReward(arrayJT[i]));
        }
    }
    #region Properties

    public int max_day { get; set; }
    public List<SevenDayReward> state_rewards { get; set; }

    #endregion
}
[Serializable]
public class SevenDayReward 
{
    public SevenDayReward(JToken data)
    {
        this.amount = data.Value<int>("amount");
        this.mystic_index = data.Value<int>("mystic_index");
        this.count = data.Value<int>("count");
        this.type = data.Value<string>("type");
        // item goes through TransformUndefinedToBaseModel<MItem>, so its JSON form is handled
        // there rather than parsed directly.
        this.item = SharedTransformers.TransformUndefinedToBaseModel<MItem>(data.Value<JToken>("item"));
        var arrayJT = data.Value<JArray>("item_possibilities");
        this.item_possibilities = new List<ItemPossibilites>();
        for (int i = 0; i < arrayJT.Count; i++)
        {
            this.item_possibilities.Add(new ItemPossibilites(arrayJT[i]));
        }
    }
    #region Properties

    /// <summary>
    /// IndexNo, CanClaim and Claimed are not read from JSON.
    /// </summary>
    public int IndexNo { get; set; }
    public int amount { get; set; }
    public int count { get; set; }
    public int mystic_index { get; set; }
    public List<ItemPossibilites> item_possibilities { get; set; }
    public string type { get; set; }
    public MItem item;
    public bool CanClaim { get; set; }
    public bool Claimed { get; set; }
    #endregion
}
[Serializable]
public class RewardItem 
{
    public RewardItem(JToken data)
    {
        this.category_type = data.Value<string>("category_type");
        this.id = data.Value<int>("id");
        this.title = data.Value<string>("title");
    }
    #region Properties

    public string category_type { get; set; }
    public int id { get; set; }
    public string title { get; set; }

    #endregion
}

[Serializable]
public class ItemPossibilites {

    //Constructor

    public ItemPossibilites () {
        // The parameterless version fills fixed sample values: an empty MItem, amount 100, count
        // 1, possibility 30 and type "gem".
        this.item = new MItem();
        this.amount = 100;
        this.count = 1;
        this.possibility = 30;
        this.type = "gem";
    }

    public ItemPossibilites (JToken data) {
        amount = data.Value<int>("amount");
        count = data.Value<int>("count");
        type = data.Value<string>("type");
        this.item = SharedTransformers.TransformUndefinedToBaseModel<MItem>(data.Value<JToken>("item"));
        possibility = data.Value<int>("possibility");
    }
    #region Properties

    public int amount { get; set;}
    public int count { get; set;} 
    public int possibility { get; set;}
    public string type { get; set;}
    public MItem item;

    #endregion
   
}

[Serializable]
public class SevenDayRewardResult {

    //Constructor
    public SevenDayRewardResult (bool _error)
    {
        // Error-only result: dlb_state stays 0 and reward stays null.
        this.error = _error;
    }

    public SevenDayRewardResult (JToken data) {
        dlb_state=data.Value<int>("dlb_state");
        // The JSON version never sets states_data or error, so states_data stays null and error
        // stays false.
        reward = new SevenDayReward(data.Value<JToken>("reward"));
    }

    #region Properties

    public int dlb_state { get; set; }
    public SevenDayReward reward { get; set; }
    public SevenDayStateData states_data { get; set; }
    public bool error {get;set;}

    #endregion

}
