/*
 * Pairs a privacy status flag with an error flag, both passed in directly.
 */
using Newtonsoft.Json.Linq;

public class SetPrivacyStatusResult
{
    public bool status;
    public bool error;

    public SetPrivacyStatusResult(bool _status, bool _error)
    {
        status = _status;
        error = _error;
    }
}
