/*
 * Displays one seat at a card table: the occupant's name, level, flag, coins, bid and score, win
 * stats, gift button, dealer marker, bid balloon and turn countdown. SetData first empties the
 * seat through Clear, then fills it from an MPlayer and ends with UpdateUIByTableState, which
 * picks between the info panel and the bid panel. Later bid, coin and gift updates write back into
 * that same player object, so they need SetData to have run. The Start*Timer methods set a total
 * time and call EnableTimer, and Update then counts it down each frame.
 */
using System;
using BaseClasses;
using CoreManagers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlayerMonitor : BaseMonoBehaviour {
    public Text userNameText;
    public Text coinText;
    public AvatarLoader avatarLoader;
    public WonLostBar wonLostBar;
    public Text scoreText;
    public Image giftImage;
    public Image timerImage;
    public GameObject giftButton;
    public GameObject giftButtonBg;
    public GameObject sitButton;
    public GameObject inviteButton;
    public Text sitButtonText;
    public Image dealerImage;
    public GameObject bidBalloon;
    public Text bidBalloonText;
    public GameObject vipBadge;
    public Text levelText;
    public Text winRateText;
    public Image flagImage;
    public GameObject flagContainer;
    public GameObject bidPanel;
    public GameObject playerInfoPanel;
    public GameObject soloRing;
    public Text levelLabel;
    public Text winRateLabel;
    public GameObject tableInfoPanel;
    public GameObject turnRing;
    public GameObject giftPositionOverProfile;
    public GameObject giftPositionNearProfile;

    public Color soloLabelColor;

    /// <summary>
    /// Lets the low-time vibration and tick sound start only once per turn; each Start*Timer method
    /// sets it back to true.
    /// </summary>
    bool _canVibrate = true;
    MPlayer _playerData;

    CanvasGroup _cg;
    /// <summary>
    /// _tweenId1 and _tweenId2 hold the balloon fade-in and fade-out tweens, so a new bid or Clear
    /// can cancel them before reusing the balloon.
    /// </summary>
    int _tweenId1;
    int _tweenId2;
    int _tweenId3;
    /// <summary>
    /// Turn length and time left, both in seconds; their ratio drives timerImage.fillAmount.
    /// </summary>
    float _totalTime;
    float _currentTime;
    bool _isTimerActive;
    bool _isTeamGame;
    /// <summary>
    /// Clear sets this to -1, which UpdateUIByTableState treats as "no state yet" and ignores.
    /// </summary>
    int _tableState;
    /// <summary>
    /// Id of the pending tick-sound call; cancelling it ends the repeating tick chain.
    /// </summary>
    int _soundPlayId;

    public UnityAction<string> ShowGiftPanelHandler;

    /// <summary>
    /// Default gift sprite that SetGift(null) falls back to; the VIP and normal layout methods swap
    /// it.
    /// </summary>
    Sprite _giftButtonSprite;

    /// <summary>
    /// Switches the default gift sprite to the VIP one and applies it now, so a later SetGift(null)
    /// also shows the VIP sprite.
    /// </summary>
    public void SetupVIPLayout() {
        _giftButtonSprite = Singleton<AssetBundleManager>.instance.GetSprite("vip_gift");
        giftButton.GetComponent<Image>().overrideSprite =  _giftButtonSprite;
        giftButton.GetComponent<Image>().SetNativeSize();
    }

    /// <summary>
    /// Moves the gift button and its background onto the over-profile anchor, and does nothing when
    /// that anchor is not assigned.
    /// </summary>
    public void LocateGiftOverProfile() {
        if (giftPositionOverProfile == null) return;
        Transform giftButtonBgTransform = giftButtonBg.transform;
        Vector3 position = giftPositionOverProfile.transform.position;
        giftButton.transform.position = position;
        giftButtonBgTransform.position = position;
    }

    public void LocateGiftNearProfile() {
        if (giftPositionNearProfile == null) return;
        Transform giftButtonBgTransform = giftButtonBg.transform;
        Vector3 position = giftPositionNearProfile.transform.position;
        giftButton.transform.position = position;
        giftButtonBgTransform.position = position;
    }

    public void SetupNormalLayout() {
        _giftButtonSprite = Singleton<AssetBundleManager>.instance.GetSprite("gift_button");
        giftButton.GetComponent<Image>().overrideSprite = _giftButtonSprite;
        giftButton.GetComponent<Image>().SetNativeSize();
    }

    /// <summary>
    /// _cg must be fetched before Clear runs, because Clear sets _cg.alpha.
    /// </summary>
    void Awake() {
        base.Awake();
        _giftButtonSprite = Singleton<AssetBundleManager>.instance.GetSprite("gift_button");
        _cg = bidBalloon.GetComponent<CanvasGroup>();
        sitButtonText.text = LocalizationManager.instance.GetLocalizedValue("kSit");
        Clear();
    }
    void Update() {
        base.Update();
        if (_isTimerActive) {
            if (_currentTime > 0) {
                _currentTime -= Time.deltaTime;
                // With a 20 s turn and 5 s left, the fill is 5 / 20 = 0.25.
                timerImage.fillAmount = _currentTime / _totalTime;

                // Only for the local human player, once the time left drops below 10 s, and only
                // once per turn.
                if (_currentTime < 10 && _canVibrate && _playerData != null && !_playerData.isBot && _playerData.id == Singleton<ProfileViewModel>.instance.myProfile.Id) {
                    _canVibrate = false;
                    Handheld.Vibrate();
                    PlaySound();
                }
            } else {
                _isTimerActive = false;
                LeanTween.cancel(_soundPlayId);
                timerImage.fillAmount = 0;
            }
        } else {
            // While no timer runs, this cancels any tick call and hides the timer image on every
            // frame.
            LeanTween.cancel(_soundPlayId);
            timerImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each delayed call plays one tick and schedules the next a second later. The ticking repeats
    /// until _soundPlayId, which always holds the newest pending call, is cancelled.
    /// </summary>
    void PlaySound() {
        _soundPlayId = LeanTween.delayedCall(1f, () => { 
            Singleton<SoundManager>.instance.PlayTicTac();
            PlaySound();
        }).id;
    }

    public void SetData(MPlayer playerData, bool isTeamGame, bool isGameTypeSpades, int tableState, bool amIPlaying) {
        // Clear runs first so nothing from the seat's previous occupant remains.
        Clear();
        _playerData = playerData;
        _isTeamGame = isTeamGame;

        if (soloRing != null) {
            soloRing.SetActive(!_isTeamGame);
        }
        if (!_isTeamGame) {
            levelLabel.color = soloLabelColor;
            winRateLabel.color = soloLabelColor;
        }

        userNameText.text = playerData.profile.Name.ToUpperTR();
        levelText.text = playerData.profile.Level.FormatTR();

        // The flag container is shown in both cases; only the flag image is hidden when no country
        // is set.
        if(!string.IsNullOrEmpty(playerData.profile.Country)){    
            flagImage.overrideSprite = Singleton<AssetBundleManager>.instance.GetSprite(playerData.profile.Country);
            flagImage.SetNativeSize();
            flagImage.transform.localScale = new Vector3(0.6f,0.6f,0);
            flagContainer.SetActive(true);
            flagImage.gameObject.SetActive(true);
        }else{
            flagImage.gameObject.SetActive(false);
            flagContainer.SetActive(true);    
        }
        
        SetCoin(_playerData);
        SetScore(_playerData, isGameTypeSpades);
        // A negative bid reads as blind nil in Spades or pass otherwise. Otherwise "{0}" in the
        // localized text is replaced with the bid.
        bidBalloonText.text = _playerData.bid < 0 ? LocalizationManager.instance.GetLocalizedValue(isGameTypeSpades ? "kgBlindNil" : "kPass") : LocalizationManager.instance.GetLocalizedValue("kIBid").Replace("{0}", _playerData.bid.ToString());

        timerImage.fillAmount = 0;

        // Bots get no stats, so they keep the "0%" set by Clear.
        if (!playerData.isBot) {
            if (isGameTypeSpades) {
                if (isTeamGame) {
                    wonLostBar.SetData(playerData.profile.SpadesTeamStats);
                    winRateText.text = playerData.profile.SpadesTeamStats.winRate + "%";
                } else {
                    wonLostBar.SetData(playerData.profile.SpadesStats);
                    winRateText.text = playerData.profile.SpadesStats.winRate + "%";
                }
            } else {
                if (isTeamGame) {
                    wonLostBar.SetData(playerData.profile.AuctionStats);
                    winRateText.text = playerData.profile.AuctionStats.winRate + "%";
                } else {
                    wonLostBar.SetData(playerData.profile.AuctionStats);
                    winRateText.text = playerData.profile.AuctionStats.winRate + "%";
                }
            }
        }

        avatarLoader.SetProfile(playerData.profile, true);
        sitButton.SetActive(false);
        inviteButton.SetActive(false);
        gameObject.SetActive(true);
        SetAsNotDealer();
        vipBadge.SetActive(_playerData.profile.isVip);
        UpdateUIByTableState(tableState, amIPlaying);
    }

    /// <summary>
    /// Stores the state even when it is negative, but only a non-negative state changes the panels.
    /// </summary>
    public void UpdateUIByTableState(int tableState, bool amIPlaying) {
        _tableState = tableState;
        if (_tableState < 0) return;
        if (_tableState == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_EMPTY) {
            playerInfoPanel.SetActive(true);
            bidPanel.SetActive(false);
            if (tableInfoPanel != null) {
                tableInfoPanel.SetActive(false);
            }
        } else {
            playerInfoPanel.SetActive(false);
            bidPanel.SetActive(true);
            // Only human players get the gift button, and it shows their currently selected item.
            if(_playerData != null && !_playerData.isBot) {
                giftButton.SetActive(!_playerData.isBot);
                giftButtonBg.SetActive(!_playerData.isBot);
                SetGift(_playerData.profile.SelectedItem);
            }
            if (tableInfoPanel != null) {
                if (amIPlaying) {
                    tableInfoPanel.SetActive(true);
                } else {
                    tableInfoPanel.SetActive(false);
                }
            }
        }
    }

    public void HideTableInfo() {
        if (tableInfoPanel != null) {
            tableInfoPanel.SetActive(false);
        }
    }

    public void ShowTableInfo() {
        if (tableInfoPanel != null) {
            tableInfoPanel.SetActive(true);
        }
    }

    public void SetAsDealer() {
        dealerImage.enabled = true;
    }

    public void SetAsNotDealer() {
        dealerImage.enabled = false;
    }

    /// <summary>
    /// Both fades start now: the fade-in lasts 0.5 s, and the fade-out waits 2 s and then lasts 0.5
    /// s. Cancelling first lets a rapid second bid restart the balloon.
    /// </summary>
    public void SetBid(int bid, bool isGameTypeSpades) {
        _playerData.bid = bid;
        LeanTween.cancel(_tweenId1);
        LeanTween.cancel(_tweenId2);
        bidBalloon.SetActive(true);
        _cg.alpha = 0;
        _tweenId1 = LeanTween.alphaCanvas(_cg, 1, 0.5f).id;
        _tweenId2 = LeanTween.alphaCanvas(_cg, 0, 0.5f).setDelay(2).id;
        bidBalloonText.text = _playerData.bid < 0 ? LocalizationManager.instance.GetLocalizedValue(isGameTypeSpades ? "kgBlindNil" : "kPass") : LocalizationManager.instance.GetLocalizedValue("kIBid").Replace("{0}", _playerData.bid.ToString());

        SetScore(_playerData, isGameTypeSpades);
    }

    public void SaySettingTrump(int bid) {
        LeanTween.cancel(_tweenId1);
        LeanTween.cancel(_tweenId2);
        bidBalloon.SetActive(true);
        _cg.alpha = 0;
        _tweenId1 = LeanTween.alphaCanvas(_cg, 1, 0.5f).id;
        // Same balloon animation as SetBid, but it stays visible for 4 s before fading.
        _tweenId2 = LeanTween.alphaCanvas(_cg, 0, 0.5f).setDelay(4).id;
        bidBalloonText.text = LocalizationManager.instance.GetLocalizedValue("kIAmSettingTrump").Replace("{0}", bid.ToString());
    }

    /// <summary>
    /// Records the bid and refreshes the score line without showing the balloon.
    /// </summary>
    public void SetBidMutely(int bid, bool isGameTypeSpades) {
        _playerData.bid = bid;
        SetScore(_playerData, isGameTypeSpades);
    }

    public void SetScore(MPlayer playerData, bool isGameTypeSpades) {
        _playerData = playerData;
        // A bid of -10 turns the whole line into "- / -". Other negative bids show "00" in Spades
        // or "P" otherwise. For example, made 2 with bid -1 in Spades gives "2 / 00", and made 3
        // with bid 4 gives "3 / 4".
        string bidText = _playerData.bid == -10 ? "-" : _playerData.bid < 0 ? isGameTypeSpades ? "00" : "P" : _playerData.bid.ToString();
        scoreText.text = (bidText == "-" ? "-" : _playerData.made.ToString()) + " / " + bidText;
    }

    public void SetCoin(MPlayer playerData) {
        _playerData = playerData;
        coinText.text = _playerData.coin.FormatTR();
    }

    /// <summary>
    /// Writes the coin value into the held player and redraws it; this needs a player set by
    /// SetData.
    /// </summary>
    public void UpdateCoin(int coin) {
        _playerData.coin = coin;
        SetCoin(_playerData);
    }

    public void UpdateAvatar(MProfile profile) {
        vipBadge.SetActive(profile.isVip);
    }

    public void StartBiddingTimer(long updatedAt, bool isGameTypeSpades) {
        _canVibrate = true;
        _totalTime = Singleton<ConfigManager>.instance.bidTime/(isGameTypeSpades?1:1);
        EnableTimer(updatedAt);
    }

    public void StartSetTrumpTimer(long updatedAt) {
        _canVibrate = true;
        _totalTime = Singleton<ConfigManager>.instance.setTrumpTime;
        EnableTimer(updatedAt);
    }

    public void StartPlayingTimer(long updatedAt) {
        _canVibrate = true;
        _totalTime = Singleton<ConfigManager>.instance.playTime;
        EnableTimer(updatedAt);
    }

    /// <summary>
    /// Also cancels the tick sound, so stopping the turn silences the repeating tick at once.
    /// </summary>
    public void StopTimer() {
        turnRing.SetActive(false);
        LeanTween.cancel(_soundPlayId);
        _isTimerActive = false;
    }

    public void HideSitButton() {
        sitButton.SetActive(false);
    }

    /// <summary>
    /// The sit button is offered only on an empty seat.
    /// </summary>
    public void ShowSitButton() {
        if (_playerData == null) {
            sitButton.SetActive(true);
        }
    }

    public void HideInviteButton() {
        if (_playerData != null) {
            inviteButton.SetActive(false);
        }
    }

    /// <summary>
    /// Invite is offered only on an empty seat whose sit button is not currently showing.
    /// </summary>
    public void ShowInviteButton() {
        if (_playerData == null && !sitButton.activeInHierarchy) {
            inviteButton.SetActive(true);
        }
    }

    public bool ContainsUserById(string userId) {
        if (_playerData == null) {
            return false;
        }

        return _playerData.profile.Id == userId;
    }

    /// <summary>
    /// Returns the seat to empty: it hides the monitor, shows the sit button, resets texts and the
    /// timer, cancels balloon tweens and the tick sound, and puts the gift button back near the
    /// profile.
    /// </summary>
    public void Clear() {
        _playerData = null;
        _tableState = -1;
        turnRing.SetActive(false);
        giftButton.SetActive(false);
        giftButtonBg.SetActive(false);
        playerInfoPanel.SetActive(false);
        bidPanel.SetActive(false);
        sitButton.SetActive(true);
        inviteButton.SetActive(false);
        gameObject.SetActive(false);
        flagContainer.SetActive(false);
        userNameText.text = string.Empty;
        coinText.text = "0";
        levelText.text = "0";
        winRateText.text = "0%";
        scoreText.text = "- / -";
        timerImage.fillAmount = 0;
        wonLostBar.gameObject.SetActive(false);
        avatarLoader.ClearUI();
        SetAsNotDealer();
        LeanTween.cancel(_tweenId1);
        LeanTween.cancel(_tweenId2);
        _cg.alpha = 0;
        bidBalloon.SetActive(false);
        StopTimer();
        vipBadge.SetActive(false);
        LocateGiftNearProfile();
    }

    /// <summary>
    /// Seconds since the Unix epoch by DateTime.Now, minus the turn start (updatedAt plus the
    /// server time offset), is the time already spent. Example: a 15 s turn, now at 1000.0 and a
    /// turn start of 996 leave 11 s. If more than the total has passed, the value is negative and
    /// Update ends the timer on the next frame.
    /// </summary>
    void EnableTimer(long updatedAt) {
        TimeSpan ts = DateTime.Now - new DateTime(1970, 1, 1);
        _currentTime = _totalTime - (float) (ts.TotalSeconds - (updatedAt + Singleton<Managers.SettingsManager>.instance.timestampDelta));
        _isTimerActive = true;
        timerImage.gameObject.SetActive(true);
        turnRing.SetActive(true);
    }

    /// <summary>
    /// An empty seat does nothing; otherwise the player's id is passed to ShowGiftPanelHandler.
    /// </summary>
    public void ShowGiftPanel() {
        if (_playerData == null) {
            return;
        }

        ShowGiftPanelHandler(_playerData.id);
    }

    public void SetGift(MItem item) {
        Image giftButtonImage = giftButton.GetComponent<Image>();

        // No item restores the layout's default gift sprite at full scale right away.
        if (item == null) {
            giftButtonImage.overrideSprite = _giftButtonSprite;
            giftButtonImage.SetNativeSize();
            giftButton.transform.localScale = Vector3.one;
            return;
        }

        // Card-category items leave the button as it is and are not stored.
        if (item.category == SPConstants.ItemCategory.Card) return;
        _playerData.profile.SelectedItem = item;
        // The button shrinks to zero, swaps to the item's table sprite, then bounces back to full
        // size over 0.3 s after a 0.8 s delay.
        giftButton.transform.localScale = Vector3.zero;
        giftButtonImage.overrideSprite = Singleton<AssetBundleManager>.instance.GetSprite("item_table_" + item.id);
        giftButtonImage.SetNativeSize();
       
        LeanTween.scale(giftButton, Vector3.one, 0.3f).setEaseOutBounce().setDelay(0.8f);
    }
}
