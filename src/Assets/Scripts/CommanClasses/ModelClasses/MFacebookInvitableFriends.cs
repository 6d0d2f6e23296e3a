/*
 * Turns Facebook friend JSON into MFacebookInvitableFriend objects holding an ID, name, avatar URL
 * and a selection flag that starts false. MFacebookInvitableFriendsData converts a whole array
 * into a same-length array in order.
 */
using Newtonsoft.Json.Linq;

public class MFacebookInvitableFriend : BaseModel
{
    public MFacebookInvitableFriend(JToken friendData)
    {
        JObject _friendDataJO = friendData.Value<JObject> ();
        this.FBId = _friendDataJO.Value<string> ("id");
        this.Name = _friendDataJO.Value<string> ("name");
        this.isSelected = false;
        // The avatar comes from picture.data.url. The picture object is serialised and parsed
        // again before data and then url are read, so picture and its data object must be present.
        this.AvatarURL = ((JObject.Parse (_friendDataJO.Value<JObject> ("picture").ToString ())).Value<JObject> ("data")).ToString () != null ? JObject.Parse ((JObject.Parse (_friendDataJO.Value<JObject> ("picture").ToString ())).Value<JObject> ("data").ToString ())
            .Value<JToken> ("url").ToString () : null;
    }

    public MFacebookInvitableFriend()
    {
    }

    public string Name{ get; set; }

    public string FBId{ get; set; }

    public string AvatarURL{ get; set; }

    public bool isSelected{ get; set; }
}

public class MFacebookInvitableFriendsData : UnityEngine.MonoBehaviour
{
    public MFacebookInvitableFriend[] data;

    public MFacebookInvitableFriendsData(JArray dataJT)
    {
        data = new MFacebookInvitableFriend[dataJT.Count];
        for (int i = 0; i < dataJT.Count; i++)
        {
            data[i] = new MFacebookInvitableFriend(dataJT[i]);
        }
    }
}
