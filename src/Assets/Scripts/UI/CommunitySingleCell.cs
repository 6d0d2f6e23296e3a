/*
 * Renders one profile tile: Clear resets every field to the non-VIP, offline, empty state, then
 * SetData fills in the name, coins, level, online status, win rate, recent results and avatar. The
 * card theme image stays hidden until an HTTPAPI image load calls back into SetCardSprite, which
 * runs later and so first checks that the tile still exists.
 */
using APIs;
using BaseClasses;
using CoreManagers;
using UnityEngine;
using UnityEngine.UI;

public class CommunitySingleCell : BaseMonoBehaviour
{

	public Text statusText;
	public Text nameText;
	public Text coinText;
	public Text successText;
	public Text levelText;
	public Image onlineIcon;
	public Image offlineIcon;
	public Image successFillImage;
	public AvatarLoader avatarLoader;
	public Image[] wonLostIcons;
	public Sprite wonSprite;
	public Sprite lostSprite;
	public Sprite wonLostDefaultSprite;
	public Image nameBg;
	public Image boxBg;
	public Image vipBadge;
	public Image cardThemeImage;

	public void SetData(MProfile profile)
	{
		Clear();
		gameObject.SetActive(true);
		nameBg.overrideSprite = AssetBundleManager.instance.GetSprite(profile.isVip ? "vip_nameband" : "name_bg");
		boxBg.overrideSprite = AssetBundleManager.instance.GetSprite(profile.isVip ? "vip_profile_bg" : "profile_bg");
		vipBadge.enabled = profile.isVip;
		// Players in a game show a localized in-game label, others show the time elapsed since
		// they were last seen, and the text is hidden while the player is online.
		statusText.text = profile.GameState == null ? profile.LastSeenAt.ElapsedTime() : LocalizationManager.instance.GetLocalizedValue("kInGame");
		statusText.gameObject.SetActive(!profile.isOnline);
		nameText.text = profile.Name.ToUpperTR();
		nameText.color = profile.isVip ? Color.black : Color.white;
		coinText.text = profile.Coin.FormatTR();
		float winRate = profile.SpadesTeamStats.winRate;
		successText.text = LocalizationManager.instance.GetLocalizedValue("kSuccessRate", winRate);
		levelText.text = profile.Level.ToString();
		onlineIcon.enabled = profile.isOnline;
		offlineIcon.enabled = !profile.isOnline;
		// winRate is treated as a percentage, so 75 gives a fill of 0.75.
		successFillImage.fillAmount = winRate / 100f;
		avatarLoader.SetProfile(profile, true);

		cardThemeImage.raycastTarget = false;
		// Load failures are ignored, which leaves the card image hidden as Clear set it.
		HTTPAPI.instance.LoadImage(profile.Card.imgUrl, SetCardSprite, (string s) => { });

		// Results fill the icons from the end: with three games, entries 0, 1 and 2 go to icons 4,
		// 3 and 2, while icons 0 and 1 keep the default sprite; the break stops after five
		// entries. A value of 0 means lost, and any other value means won.
		for (int i = 0; i < profile.SpadesTeamStats.lastGames.Count; i++)
		{
			wonLostIcons[4 - i].overrideSprite = ((int)profile.SpadesTeamStats.lastGames[i] == 0 ? lostSprite : wonSprite);
			if (i == 4)
				break;
		}
	}

	private void SetCardSprite(Sprite sprite)
	{
		if (this == null || gameObject == null || cardThemeImage == null)
			return;
		cardThemeImage.gameObject.SetActive(true);
		cardThemeImage.overrideSprite = sprite;
		cardThemeImage.SetNativeSize();
	}

	private void Clear()
	{
		nameBg.overrideSprite = AssetBundleManager.instance.GetSprite("name_bg");
		boxBg.overrideSprite = AssetBundleManager.instance.GetSprite("profile_bg");
		statusText.text = string.Empty;
		nameText.text = string.Empty;
		coinText.text = string.Empty;
		successText.text = string.Empty;
		levelText.text = string.Empty;
		onlineIcon.enabled = false;
		offlineIcon.enabled = true;
		successFillImage.fillAmount = 0f;
		avatarLoader.ClearUI();
		foreach (Image image in wonLostIcons)
		{
			image.overrideSprite = wonLostDefaultSprite;
		}
		cardThemeImage.gameObject.SetActive(false);
	}

}
