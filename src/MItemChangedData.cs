/*
 * Carries a change to one user's item: the user id plus an MItem built from the nested item token.
 */
using Newtonsoft.Json.Linq;

public class MItemChangedData : BaseModel
{
    public MItem Item;
    public string UserId;
    public MItemChangedData(JToken dataJT)
    {
        UserId = dataJT.Value<string>("user_id");
        Item = new MItem(dataJT.Value<JToken>("item"));
    }
}
