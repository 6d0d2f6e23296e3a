/*
 * Holds a table's chat messages, built from a JSON array and stored in the reverse of the array's
 * order. The parameterless constructor starts with an empty list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MTableChatMsgs : BaseModel
{
    public MTableChatMsgs(JToken tableChatMsgsJt)
    {
        JArray jarray = tableChatMsgsJt.Value<JArray>();
        messages = new List<MChatMsg>();
        for (int i = 0; i < jarray.Count; i++)
        {
            messages.Add(new MChatMsg(jarray[i]));
        }
        // An array of A, B, C becomes messages C, B, A, so index 0 holds the last element
        // received.
        messages.Reverse();
    }

    public MTableChatMsgs()
    {
        messages = new List<MChatMsg>();
    }

    public List<MChatMsg> messages { get; set; }
    public int Count
    {
        get
        {
            if (messages != null)
            {
                return messages.Count;
            }
            return 0;
        }
    }

    public MChatMsg GetMessageAtIndex(int index)
    {
        // Indexes out of range, including negative ones, return null instead of throwing.
        if (messages != null && index > -1 && index < Count)
        {
            return messages[index];
        }
        return null;
    }
}
