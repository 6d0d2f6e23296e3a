/*
 * Summarises one private chat conversation: the other participant, the last message and its read
 * state, parsed from JSON or filled with sample data.
 */
using Newtonsoft.Json.Linq;


public class MChatSession 
{
	#region Public Variables

    public MChatSession(JToken data)
    {
		this.participant = new MProfile(data.Value<JToken>("participant_info"));
		this.lastMessage = new MChatMsg(data.Value<JToken>("last_msg"));
		// The last message's profile becomes the current user's when they sent it and the
		// participant's otherwise, replacing any profile parsed from the message's user_info.
		this.lastMessage.profile = this.lastMessage.fromId == ProfileViewModel.instance.myProfile.Id ? ProfileViewModel.instance.myProfile : this.participant;
        this.firstMessageId = data.Value<string>("first_msg_id");
        this.lastReadMessageId = SharedTransformers.TransformString (data.Value<string>("last_read_msg_id"));
        // Read when the last message is the one marked read, or when the current user sent it. For
        // example, last id "9" from the participant with last_read_msg_id "7" is unread.
        this.isRead = this.lastMessage.id == this.lastReadMessageId || this.lastMessage.fromId == ProfileViewModel.instance.myProfile.Id;
	}

	public MChatSession()
	{
	}
		

	public MProfile participant { get; set; }

	public MChatMsg lastMessage { get; set; }

    public string firstMessageId { get; set; }

    public string lastReadMessageId { get; set; }

    public bool isRead {get;set;}

    #endregion

    #region Public Methods
    public static MChatSession CreateDummyData()
	{
		return new MChatSession () {
				participant = ProfileViewModel.instance.myProfile,
				lastMessage = MChatMsg.CreateDummyData (),
				firstMessageId = "12121",
				lastReadMessageId = "32323",
				isRead = false,
			};
	}

    public static MChatSession CreateDummyData2()
    {
        return new MChatSession()
        {
            participant = ProfileViewModel.instance.myProfile,
            lastMessage = MChatMsg.CreateDummyData2(),
            firstMessageId = "12121",
            lastReadMessageId = "32323",
            isRead = false,
        };
    }
    #endregion
}
