/*
 * Builds the lobby's room list from a JSON array, one MRoomData per element.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MLobby : BaseModel
{
    public List<MRoomData> roomList;

    public MLobby(JToken lobbyData)
    {
        JArray roomDataArray = lobbyData.Value<JArray>();
        roomList = new List<MRoomData>();
        for(int i = 0; i < roomDataArray.Count; i++)
        {
            // Each room also receives its position in the array, counting from 0.
            roomList.Add(new MRoomData(roomDataArray[i],i));
        }
    }

    public MLobby()
    {
        
    }



}
