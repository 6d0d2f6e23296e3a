/*
 * Carries one posted notification: the sending Unity object, its type, and an optional untyped
 * payload that receivers cast themselves; the two-argument constructor leaves Data null.
 */
using System;
using UnityEngine;

namespace Managers
{
    public class Notification
    {
        public UnityEngine.Object Sender;
        public SPConstants.NotificationType Type;

        public object Data;

        public Notification(UnityEngine.Object sender, SPConstants.NotificationType type)
        {
            Sender = sender;
            Type = type;
        }

        public Notification(UnityEngine.Object sender, SPConstants.NotificationType type, object data)
        {
            Sender = sender;
            Type = type;
            Data = data;
        }
    }
}
