/*
 * Shows info messages through the static instance: a panel prefab from Resources is created and
 * given the message type, text and optional click callback.
 */
using System;
using Managers;
using UnityEngine;

public class MessageManager
{
    public static MessageManager instance;

    static MessageManager()
    {
        if (instance == null)
        {
            instance = new MessageManager();
        }

    }

    public MessageManager()
    {
    }

  public void ShowMessage(SPConstants.InfoMessageTypes messageType, string content, Action onClick = null)
  {
    InfoMessagePanel infoMessageResource = Resources.Load <InfoMessagePanel>("InfoMessagePanel");
    // Each call adds a new panel under the scene object named Canvas.
    InfoMessagePanel _infoMessage = UnityEngine.Object.Instantiate(infoMessageResource, GameObject.Find("Canvas").transform);
    _infoMessage.GetComponent <InfoMessagePanel>().SetData(messageType, content, onClick);
  }
}
