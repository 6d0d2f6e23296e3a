/*
 * Shows the end-of-game popup for team Spades games and lets the player continue or leave the
 * table. Show orders the seats by the last round's scores, then sets the win or lose badge and
 * sound. It fills four player slots with avatar, VIP badge, name and total score before sliding
 * the popup in. For other game types the slot filling is skipped and the popup only slides in.
 * Every close path slides out into Hide, which parks the popup at top center, deactivates it and
 * posts RemoveBlackBackground; Awake calls Hide too, so that notification is also posted when the
 * popup is created.
 */
using System.Collections.Generic;
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;



public class GameOverPopUp : BaseMonoBehaviour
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
    public Text p2Name;
    public Text p2CoinsWon;
    public Image p2VIPBadge;

    public AvatarLoader p3AvatarLoader;
    public Text p3Name;
    public Text p3Score;
    public Text p3CoinsWon;
    public Image p3VIPBadge;

    public AvatarLoader p4AvatarLoader;
    public Text p4Name;
    public Text p4Score;
    public Text p4CoinsWon;
    public Image p4VIPBadge;

    /// <summary>
    /// LeaveTable calls this with false and does not null-check it, so it must be assigned before
    /// that button is used.
    /// </summary>
    public UnityAction<bool> LeaveTableHandler;

    void Awake()
    {
        base.Awake();
        Hide();
    }

    private void OnDestroy()
    {
        base.OnDestroy();

        // Cleared so the popup keeps no reference to its listener after it is destroyed.
        LeaveTableHandler = null;
    }



    /// <summary>
    /// Turns on exactly one of the two badges and plays the matching sound.
    /// </summary>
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
            break;
        case SPConstants.GameType.SpadesTeam:
        {
            // Reads the last entry of RoundScores, so that list must not be empty, and the sorted
            // result must hold at least four entries.
            List<MPlayerWithScores> playersWithScores = god.Table.TableSeats.SortForTeam(god.Table.RoundScores[god.Table.RoundScores.Count-1]);
            // The badge shows a win when the team of the first sorted entry is the winner team.
            if (playersWithScores[0].player.team == god.WinnerTeam) {
                ShowBadge (true);

                p1AvatarLoader.SetProfile (playersWithScores[0].player.profile, true);
                p2AvatarLoader.SetProfile (playersWithScores[1].player.profile, true);
                p3AvatarLoader.SetProfile (playersWithScores[2].player.profile, true);
                p4AvatarLoader.SetProfile (playersWithScores[3].player.profile, true);
                
                p1VIPBadge.enabled = playersWithScores[0].player.profile.isVip;
                p2VIPBadge.enabled = playersWithScores[1].player.profile.isVip;
                p3VIPBadge.enabled = playersWithScores[2].player.profile.isVip;
                p4VIPBadge.enabled = playersWithScores[3].player.profile.isVip;
                
                p1Name.text = playersWithScores [0].player.profile.Name.ToUpperTR ();
                p2Name.text = playersWithScores [1].player.profile.Name.ToUpperTR ();
                p3Name.text = playersWithScores [2].player.profile.Name.ToUpperTR ();
                p4Name.text = playersWithScores [3].player.profile.Name.ToUpperTR ();

                p1Score.text = playersWithScores [0].roundScore.totalScore.FormatTR ();
                p2Score.text = playersWithScores [1].roundScore.totalScore.FormatTR ();
                p3Score.text = playersWithScores [2].roundScore.totalScore.FormatTR ();
                p4Score.text = playersWithScores [3].roundScore.totalScore.FormatTR ();

            } else {
                ShowBadge (false);

                // On a loss the entries are rotated by two: sorted order A,B,C,D fills slots 1 to
                // 4 as C,D,A,B, so entries 2 and 3 take the top slots.
                p1AvatarLoader.SetProfile (playersWithScores[2].player.profile, true);
                p2AvatarLoader.SetProfile (playersWithScores[3].player.profile, true);
                p3AvatarLoader.SetProfile (playersWithScores[0].player.profile, true);
                p4AvatarLoader.SetProfile (playersWithScores[1].player.profile, true);

                p1VIPBadge.enabled = playersWithScores[2].player.profile.isVip;
                p2VIPBadge.enabled = playersWithScores[3].player.profile.isVip;
                p3VIPBadge.enabled = playersWithScores[0].player.profile.isVip;
                p4VIPBadge.enabled = playersWithScores[1].player.profile.isVip;
                
                p1Name.text = playersWithScores [2].player.profile.Name.ToUpperTR ();
                p2Name.text = playersWithScores [3].player.profile.Name.ToUpperTR ();
                p3Name.text = playersWithScores [0].player.profile.Name.ToUpperTR ();
                p4Name.text = playersWithScores [1].player.profile.Name.ToUpperTR ();

                p1Score.text = playersWithScores [2].roundScore.totalScore.FormatTR ();
                p2Score.text = playersWithScores [3].roundScore.totalScore.FormatTR ();
                p3Score.text = playersWithScores [0].roundScore.totalScore.FormatTR ();
                p4Score.text = playersWithScores [1].roundScore.totalScore.FormatTR ();
            }
            // Slots 1 and 2 each show half the vault and slots 3 and 4 show 0; a vault of 1000
            // shows 500, 500, 0, 0.
            p1CoinsWon.text = (god.Table.Vault / 2).FormatTR ();
            p2CoinsWon.text = (god.Table.Vault / 2).FormatTR ();
            p3CoinsWon.text = 0 + string.Empty;
            p4CoinsWon.text = 0 + string.Empty;
            break;
        }
        }
        // Reached for every game type, so a plain Spades game still shows the popup with whatever
        // the slots held before.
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

        // The handler runs before the slide-out starts.
        LeaveTableHandler (false);

        SlideOut (Hide);
    }
}
