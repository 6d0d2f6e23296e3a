using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

// a table's pot ("pot", "last_pot"); no member of it is read by the client
[System.Serializable]
public class MPot : BaseModel
{
    public MPot()
    {
    }

    public MPot(JToken potToken)
    {
    }
}
