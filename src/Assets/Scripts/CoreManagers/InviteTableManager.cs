/*
 * Handles table invitations and table changes that arrive as notifications, once WakeUp has
 * subscribed them. InviteReceived saves the invitation and shows a yes/no alert naming the sender,
 * the bet and the game type; choosing yes asks the server to move the player to the sender's room
 * and table. GoToTableReceived hands the table to GameSceneController through scene parameters and
 * loads the game scene.
 */
using System;
using Managers;
using APIs;
using static SPConstants;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace CoreManagers
{
    public class InviteTableManager : BaseClasses.Singleton<InviteTableManager>
    {
        /// <summary>
        /// A newer invitation overwrites this field, and the yes callback reads the field when
        /// clicked, so it uses the latest sender's table.
        /// </summary>
        TableInvitation tableInvitation;
        private InviteTableManager()
        {
        }

        public void WakeUp()
        {
            SubscribeToNotificationWithSelector(NotificationType.InviteTableReceived, InviteReceived);
            SubscribeToNotificationWithSelector(NotificationType.GoToTable, GoToTableReceived);
        }

        void InviteReceived(Notification notification)
        {
            tableInvitation = (TableInvitation )notification.Data;
            string tableInviteHeader = LocalizationManager.instance.GetLocalizedValue("kTableInvitationHeader");
            string tableDescription = string.Format(LocalizationManager.instance.GetLocalizedValue("kTableInvitationDesc"), tableInvitation.Sender.Name.ToUpperTR(), tableInvitation.Bet.FormatTR(), GetGameType());
            AlertWindow.Instance().ShowAlertYesNo(tableInviteHeader, tableDescription, () =>
            {
                WSAPI.instance.GoToTable(tableInvitation.Sender.GameState.RoomId, tableInvitation.Sender.GameState.TableId);
            });
        }

        string GetGameType()
        {
            // Any game type that contains "auction" is labelled as auction; every other type is
            // labelled classic.
            if (tableInvitation.GameType.Contains("auction"))
                return LocalizationManager.instance.GetLocalizedValue("kAuction");

            return LocalizationManager.instance.GetLocalizedValue("kClassic");
        }

        public void GoToTableReceived(Notification notification)
        {
            MTable table = (MTable)notification.Data;
            // The parameters are set before GotoGameScene: no move to the last seat and an empty
            // card list.
            SceneManager.instance.SetParam(typeof(GameSceneController), "tableData", table);
            SceneManager.instance.SetParam(typeof(GameSceneController), "goLastSeat", false);
            SceneManager.instance.SetParam(typeof(GameSceneController), "availableCards", new List<MCard>());


            SceneManager.instance.GotoGameScene();
        }
    }
}
