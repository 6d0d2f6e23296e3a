/*
 * Wraps a profile with a selection flag for an invite list, starting unselected.
 * ConvertToFacebookInvitableFriend copies the avatar, Facebook id, name and current selection into
 * a new MFacebookInvitableFriend.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MPlayerInviteData : BaseModel 
{
    public MProfile profile;
    public bool isSelected;

    public MPlayerInviteData(MProfile p) 
    {
        profile = p;
        isSelected = false;
    }

    public MFacebookInvitableFriend ConvertToFacebookInvitableFriend()
    {
        return new MFacebookInvitableFriend
        {
            AvatarURL = profile.AvatarURL,
            FBId = profile.FBId,
            Name = profile.Name,
            isSelected = isSelected
        };
    }
}
