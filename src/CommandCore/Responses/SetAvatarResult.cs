/*
 * Holds an avatar response's name and url, read from a JSON token, plus an error flag supplied by
 * the caller.
 */
using Newtonsoft.Json.Linq;

public class SetAvatarResult
{
    public string name;
    public string url;
    public bool error;

    public SetAvatarResult(JToken _data, bool _error)
    {
        name = _data.Value<string>("name");
        url = _data.Value<string>("url");
        error = _error;
    }
}
