/*
 * Profile settings read from a JSON token: the chat configuration, the private flag, and two
 * update times read as ints with 0 as the fallback.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MProfileSettings : BaseModel
{
    public MProfileSettings(JToken settingsData)
    {
        // A null or JSON-null token leaves chat_config null, is_private false and both times 0.
        if (settingsData == null || settingsData.Type == JTokenType.Null)
        {
            return;
        }
        chat_config = SharedTransformers.TransformString(settingsData.Value<string>("chat_config"));
        is_private = SharedTransformers.TransformUndefined<bool>(settingsData.Value<JToken>("is_private"));
        nickname_updated_at = SharedTransformers.TransformInt(settingsData.Value<JValue>("nickname_updated_at"), 0);
        avatar_uploaded_at = SharedTransformers.TransformInt(settingsData.Value<JValue>("avatar_uploaded_at"), 0);
    }

    public string chat_config { get; set; }
    public bool is_private { get; set; }
    public int nickname_updated_at { get; set; }
    public int avatar_uploaded_at { get; set; }
}
