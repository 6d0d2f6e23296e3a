/*
 * Displays a leaderboard reward popup. On Start it reads league, rank and prize from the profile's
 * pending reward, clears that reward so it is shown once, and fills the texts and the wing and
 * crown images for the rank. Closing takes two steps: LetItClose must be called before Close will
 * fade the popup out over 0.3 s and destroy it.
 */
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardRewardPrefab : BaseMonoBehaviour
{
	public Sprite[] CrownSprites;

	public Sprite[] WingSprites0;
	public Sprite[] WingSprites1;
	public Sprite[] WingSprites2;

	public AvatarLoader Avatar;
	public Image Crown;
	public Image[] LeftWings;
	public Image[] RightWings;


	public Text HeaderText;
	public Text PrizeText;
	public Text RankText;

    bool CanClose = false;

    /// <summary>
    /// Defaults used when there is no profile or no pending reward.
    /// </summary>
    int League=20;
    int Rank=1;
    int Prize=20;


    // Use this for initialization
    private void Start()
	{
		base.Start();

        CanClose = false;

        if (ProfileViewModel.instance.myProfile != null)
        {
            if (ProfileViewModel.instance.myProfile.LeaderboardReward != null)
            {
                League = ProfileViewModel.instance.myProfile.LeaderboardReward.League;
                Rank = ProfileViewModel.instance.myProfile.LeaderboardReward.Rank;
                Prize = ProfileViewModel.instance.myProfile.LeaderboardReward.Reward;

                // Clearing the pending reward means a later Start finds none and falls back to the
                // defaults.
                ProfileViewModel.instance.myProfile.LeaderboardReward = null;
            }

   
            Avatar.SetProfile(ProfileViewModel.instance.myProfile, true);
        }

		HeaderText.text = BaseClasses.Singleton<LocalizationManager>.instance.GetLocalizedValue("kNthLeague", League);
		RankText.text = Rank.FormatTR()+ ".";
        PrizeText.text = Prize.FormatTR();

        // Ranks 1, 2 and 3 map to WingSprites0, WingSprites1 and WingSprites2.
        Sprite[] wings = GetSpritesByRank(Rank);


        // Each wing array needs at least three images, and the same sprite goes to matching left
        // and right slots.
        for (int i = 0; i < 3; i++) {
            LeftWings[i].overrideSprite = wings[i];
            RightWings[i].overrideSprite = wings[i];
        }
        // Rank 1 uses CrownSprites[0], so the array needs one entry per rank shown.
        Crown.overrideSprite = CrownSprites[Rank - 1];
    }

	private Sprite[] GetSpritesByRank(int rank){
        if (rank == 1) {
            return WingSprites0;

        } else if (rank == 2) {
            return WingSprites1;

        } else if (rank == 3) {
            return WingSprites2;
        }
        return null;
    }

	public void LetItClose()
	{
        CanClose = true;
    }

    public void Close()
    {
        if (!CanClose) return;

        CanClose = false;
		// A new CanvasGroup is added only to drive the fade.
		LeanTween.alphaCanvas(gameObject.AddComponent<CanvasGroup>(), 0f, 0.3f).setOnComplete(() => { if (this == null || gameObject == null) return;  Destroy(gameObject); });
    }

	public void Share()
	{

	}

	void DisplayShareScreen()
	{

	}

}
