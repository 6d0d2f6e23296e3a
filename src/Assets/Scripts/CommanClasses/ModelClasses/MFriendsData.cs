/*
 * Parses friend JSON: MFriendRequest wraps one friend profile with a status string.
 * MFriendRequests turns a bare array into profiles flagged as requests. MFriendsData reads
 * profiles from the friends key of an object.
 */
using Newtonsoft.Json.Linq;

public class MFriendRequest
{
    public MFriendRequest(JToken data)
    {
        this.Friend = new MProfile(data.Value<JToken>("friend"));
        this.Status = data.Value<string>("status");
    }

    public MProfile Friend { get; set; }

    public string Status { get; set; }
}

public class MFriendRequests
{
    public MProfile[] Data;

    public MFriendRequests(JToken dataJT)
    {
        var _dataJT = dataJT.Value<JArray>();
        Data = new MProfile[_dataJT.Count];
        for (int i = 0; i < _dataJT.Count; i++)
        {
            Data[i] = new MProfile(_dataJT[i]);
            // This flag is what separates request entries from ordinary friends built by
            // MFriendsData.
            Data[i].IsFriendRequest = true;
        }
    }
}

public class MFriendsData
{
    public MProfile[] Friends;

    public MFriendsData(JToken dataJT)
    {
        JArray _dataJT = dataJT.Value<JArray>("friends");
        this.Friends = new MProfile[_dataJT.Count];
        for (int i = 0; i < _dataJT.Count; i++)
        {
            this.Friends[i] = new MProfile(_dataJT[i]);
        }
    }
}
