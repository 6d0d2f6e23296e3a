/*
 * Merges two server arrays into one list of invite entries, each wrapping a profile. Friends come
 * first and invitable users follow, each kept in array order.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class TableInviteList: BaseModel
{
    public List<MPlayerInviteData> Data;

    public TableInviteList(JToken data)
    {
        // Both arrays must be present: a missing key yields null here, and the Count loops below
        // would then throw.
        JArray inviteableFriends = data.Value<JArray>("invitable_users");
        JArray existingFriends = data.Value<JArray>("friends");
        Data = new List<MPlayerInviteData>();
        for (var i = 0; i < existingFriends.Count; i++)
        {
            Data.Add(new MPlayerInviteData(new MProfile(existingFriends[i])));
        }
        for (var i = 0; i < inviteableFriends.Count; i++)
        {
            Data.Add(new MPlayerInviteData(new MProfile(inviteableFriends[i])));
        }
    }
}
