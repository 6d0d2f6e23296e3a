/*
 * Shows the end-of-game popup for Auction games. Players are ordered with SortForAuction, and four
 * slots get avatar, VIP badge and total score. Only the first slot also gets a name and coins won,
 * which is half the table vault. Other game types leave the slots untouched but still slide the
 * popup in. Every close path slides out into Hide, which deactivates the popup and posts
 * RemoveBlackBackground; Awake also calls Hide once.
 */
using System.Collections.Generic;
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class GameOverPopUpAuction : BaseMonoBehaviour
{

    public GameObject wonBadge;
    public GameObject looseBadge;


    public AvatarLoader p1AvatarLoader;
    public Text p1Name;
    public Text p1Score;
    public Text p1CoinsWon;
    public Image p1VIPBadge;

    public AvatarLoader p2AvatarLoader;
    public Text p2Score;
    public Image p2VIPBadge;

    public AvatarLoader p3AvatarLoader;
    public Text p3Score;
    public Image p3VIPBadge;

    public AvatarLoader p4AvatarLoader;
    public Text p4Score;
    public Image p4VIPBadge;

    /// <summary>
    /// LeaveTable invokes this with false without a null check.
    /// </summary>
    public UnityAction<bool> LeaveTableHandler;

    void Awake()
    {
        base.Awake();
        Hide();
    }

    void OnDestroy()
    {
        base.OnDestroy();

        LeaveTableHandler = null;
    }


    void ShowBadge(bool win)
    {
        if (win) {
            wonBadge.SetActive (true);
            looseBadge.SetActive (false);

            Singleton<SoundManager>.instance.PlayGameWinSound();

        } else {
            wonBadge.SetActive (false);
            looseBadge.SetActive (true);

            Singleton<SoundManager>.instance.PlayGameLoseSound();
        }
    }

    public void Show(MGameOverData god)
    {
        switch (god.Table.GameType)
        {
            case SPConstants.GameType.Spades:
            case SPConstants.GameType.SpadesTeam:
                break;
            case SPConstants.GameType.Auction:
            {
                List<MPlayer> players = god.Table.TableSeats.SortForAuction(god);

                // Win or lose depends on whether the local player comes first in the sorted order.
                ShowBadge(players[0].IsMe());


                p1AvatarLoader.SetProfile(players[0].profile, true);
                p2AvatarLoader.SetProfile(players[1].profile, true);
                p3AvatarLoader.SetProfile(players[2].profile, true);
                p4AvatarLoader.SetProfile(players[3].profile, true);


                p1VIPBadge.enabled = players[0].profile.isVip;
                p2VIPBadge.enabled = players[1].profile.isVip;
                p3VIPBadge.enabled = players[2].profile.isVip;
                p4VIPBadge.enabled = players[3].profile.isVip;

                p1Name.text = players[0].profile.Name.ToUpperTR();

                p1Score.text = players[0].totalScore.FormatTR();
                p2Score.text = players[1].totalScore.FormatTR();
                p3Score.text = players[2].totalScore.FormatTR();
                p4Score.text = players[3].totalScore.FormatTR();

                    // Half the vault goes to the first slot only; a vault of 800 shows 400.
                    p1CoinsWon.text = (god.Table.Vault / 2).FormatTR();

                break;
            }
            case SPConstants.GameType.AuctionTeam:
                break;
        }
        SlideIn ();
        gameObject.SetActive (true);
    }




    void Hide()
    {
        SendToTopCenter ();
        gameObject.SetActive (false);

        Singleton<NotificationCenter>.instance.PostNotification (this, SPConstants.NotificationType.RemoveBlackBackground);
    }

    public void SlideOut()
    {

        SlideOut (Hide);

    }

    public void Continue(){

        SlideOut (Hide);
    }

    public void LeaveTable()
    {

        // Listeners get the leave request before the slide-out begins, while the popup is still
        // active.
        LeaveTableHandler (false);

        SlideOut (Hide);
    }
}
