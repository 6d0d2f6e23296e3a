/*
 * Holds a nickname update response and an error flag.
 */
using Newtonsoft.Json.Linq;

public class SetNickNameResult
{
    public int nick_updated_at;
    public string nickname;
    public bool error;

    public SetNickNameResult(JToken _data, bool _error)
    {
        // With a null token, nickname stays null and nick_updated_at stays 0, and only the error
        // flag is set.
        if (_data != null)
        {
            nick_updated_at = _data.Value<int>("nick_updated_at");
            nickname = _data.Value<string>("nickname");
        }
        error = _error;
    }
}
