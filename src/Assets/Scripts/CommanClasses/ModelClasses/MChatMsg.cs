/*
 * Represents one chat message, either parsed from a server JSON object or built locally as a
 * system log or sample message. Parsing copies the fields and attaches a sender profile only when
 * user_info is present. It leaves fromMe and fromSystem false for callers such as
 * TableMessagesManager to set.
 */
using Newtonsoft.Json.Linq;
using BaseClasses;
using Managers;

public class MChatMsg : BaseModel
{
	#region Public Variables
    public MChatMsg()
    {
        
    }

    public MChatMsg(JToken msgDataJT)
    {
		JObject _msgDataJO = msgDataJT.Value<JObject> ();
		this.id = _msgDataJO.Value<string> ("id");
        // msg_id and emoji_id go through SharedTransformers.TransformInt with 0 as the second
        // argument, rather than a direct integer read.
        this.msgId = SharedTransformers.TransformInt(_msgDataJO.Value<JValue>("msg_id"), 0);
        this.fromId = _msgDataJO.Value<string>("from_id");
        this.toId = _msgDataJO.Value<string> ("to_id");
		this.createdAt = _msgDataJO.Value<long> ("created_at");
		this.body = _msgDataJO.Value<string> ("body");
        this.emojiId = SharedTransformers.TransformInt(_msgDataJO.Value<JValue>("emoji_id"), 0);
        this.type = SharedTransformers.TransformMessageType(_msgDataJO.Value<string>("type"));

		JToken profileDataJT = _msgDataJO.Value<JToken> ("user_info");
		if (profileDataJT != null) 
		{
			this.profile =  new MProfile (profileDataJT);
        }

        this.fromMe = false;
        this.fromSystem = false;
	}

	public string id { get; set; }

    public int msgId { get; set; }

	public string fromId { get; set; }

	public string toId { get; set; }

    public long createdAt { get; set; }

	public MProfile profile { get; set; }

	public MProfile receiver { get; set; }

    public string body { get; set; }

    public int emojiId { get; set; }

    public SPConstants.MessageType type { get; set; }

    public bool fromMe { get; set; }

    public bool fromSystem { get; set; }

    #endregion

    #region Public Methods
    public static MChatMsg CreateSystemLog(string body)
    {
        MChatMsg _system = new MChatMsg();
        System.DateTime _epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // Seconds since the Unix epoch, taken from DateTime.Now, then reduced by SettingsManager's
        // timestampDelta; the sample builders below use the same adjustment.
        _system.createdAt = (long)(System.DateTime.Now - _epochStart).TotalSeconds - SettingsManager.instance.timestampDelta;
        _system.body = body;
        // System logs carry no sender, profile or type; fromSystem is their only marker.
        _system.fromSystem = true;
        return _system;
    }

    public static MChatMsg CreateDummyData()
	{
		MChatMsg _item = new MChatMsg();
		System.DateTime _epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        _item.createdAt = (long)(System.DateTime.Now - _epochStart).TotalSeconds - SettingsManager.instance.timestampDelta;
        _item.body = "YEGDG";
		_item.profile = ProfileViewModel.instance.myProfile;
        _item.type = SPConstants.MessageType.Message;
        // fromId is set to the current profile's ID, so comparisons against that ID treat this
        // sample as the user's own.
        _item.fromId = _item.profile.Id;
		return _item;
	}

    public static MChatMsg CreateDummyData2()
    {
        MChatMsg _item = new MChatMsg();
        System.DateTime _epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        _item.createdAt = (long)(System.DateTime.Now - _epochStart).TotalSeconds - SettingsManager.instance.timestampDelta;
        _item.body = string.Empty;
        _item.profile = ProfileViewModel.instance.myProfile;
        _item.type = SPConstants.MessageType.Emoji;
        // Emoji sample: an empty body with emojiId 2 in place of text.
        _item.emojiId = 2;
        _item.fromId = _item.profile.Id;
        return _item;
    }
    #endregion
}
