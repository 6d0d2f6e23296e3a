/*
 * Runs the in-game table screen for a four-seat card game with Spades and Auction variants,
 * turning table events into changes on screen. Start reads the scene parameters, creates a
 * GameManager from the table data and hands it this class's handler methods as callbacks, so each
 * table change arrives as a call such as NextTurnHandler, NextTrickHandler or GameOverHandler;
 * player actions go out through WSAPI. _seatMap turns table seat indexes into the four on-screen
 * PlayerMonitor slots and is rebuilt whenever seating may change, so every seat lookup needs
 * SetSeatMap to have run first. Dealing, bidding prompts and thrown cards are LeanTween animations
 * whose ids are kept so they can be cancelled, and delayed callbacks first check that this scene
 * object still exists.
 */
using System.Collections.Generic;
using APIs;
using BaseClasses;
using CoreManagers;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GameSceneController : BaseSceneController
{
    public Deck deck;
    public PlayerMonitor westPlayer;
    public PlayerMonitor eastPlayer;
    public PlayerMonitor southPlayer;
    public PlayerMonitor northPlayer;


    public Text endingPtsText;
    public Text prizeText;
    public Text entryFeeText;

    public Text endingPtsText2;
    public GameObject middleTableInfo;
    public Text prizeText2;
    public Text entryFeeText2;
    public AuctionBiddingPanel auctionBiddingPanel;
    public SpadesBiddingPanel spadesBiddingPanel;
    public PrebiddingPanel prebiddingPanel;
    public CountDownPanel countdownPanel;
    public MenuButton menuButton;
    public ScoreBoardPopUp scoreBoardPopup;
    public ScoreBoardPopUpAuction scoreBoardPopupAuction;
    public GameOverPopUp gameOverPopup;
    public GameOverPopUpAuction gameOverPopupAuction;
    public LeaveGamePopup leaveGamePopup;
    public CardsPanel cardsPanel;
    /// <summary>
    /// Its enabled flag doubles as the open or closed state of the cards panel: Update and
    /// ShowOrHideCardsPanel both set it, and a disabled background means the panel is showing.
    /// </summary>
    public Image cardsButtonBgImage;
    public InGameScore inGameScorePanel;
    public InGameScoreAuction inGameScoreAuction;
    /// <summary>
    /// Works like cardsButtonBgImage, but for the Spades or Auction in-game score panel, which
    /// ShowOrHideInGameScorePanel toggles by flipping this flag.
    /// </summary>
    public Image scoreButtonBgImage;
    public Image trumpImage;
    public Image trumpImageBg;
    public Image trumpCrackImage;
    public SpadesBrokenAnimation spadesBrokenAnimation;
    public TrumpSelectedAnimation trumpSelectedAnimation;
    public SelectTrumpPanel selectTrumpPanel;
    /// <summary>
    /// Indexed directly by the trump value from the table data or from a state change, so it needs
    /// one sprite for every trump value the table can report.
    /// </summary>
    public List<Sprite> trumpSprites;
    public ChatPanelGame chatPanel;
    public Image sendGiftImage;
    public GiftPanel giftPanel;

    public GameObject vipIcon;

    public Sprite vipLight;
    public Color vipBgColor;
    public Sprite trumpVipBg;
    public Image backgroundImage;
    public Image backgroundLight;
    public Image scoreButtonBg;
    public Image cardsButtonBg;
    public Transform cardsContainer;
    /// <summary>
    /// Only a template: Start hides it, and NewTableMessageReceived creates a visible clone of it
    /// for each chat message.
    /// </summary>
    public PlayerChatBalloon chatBalloonPrefab;
    public Transform southBalloonTransform;
    public Transform northBalloonTransform;
    public Transform eastBalloonTransform;
    public Transform westBalloonTransform;
    public Transform spectatorBalloonTransform;
    public GameObject chatMessageIndicator;
    public GameObject myInfoPanel;
    public GameObject tableInfoPanel;
    public GameObject spadesTeamScoreHeader;
    public GameObject auctionSoloScoreHeader;
    public GameObject myDealerIcon;
    public Text myCoinsText;
    public WonLostBar myWonLostBar;

    private GameManager _gameManager;
    /// <summary>
    /// Four entries indexed by table seat (0 to 3), each holding the on-screen monitor that shows
    /// that seat; SetSeatMap rotates the mapping so the local player's seat is always southPlayer.
    /// </summary>
    private List<PlayerMonitor> _seatMap;
    /// <summary>
    /// Seat index of the dealer for the deal in progress; AddToSide reads it for every card, so it
    /// must stay fixed until the deal animation ends.
    /// </summary>
    private int _dealer;
    /// <summary>
    /// Start offsets for dealt cards per monitor, built once on the first deal; each offset moves
    /// the card 200 units from the dealer's monitor toward the middle of the table.
    /// </summary>
    private Dictionary<PlayerMonitor, Vector3> _differenceInPositions;
    /// <summary>
    /// The last choice from the prebidding panel; BidHandler reads it so a blind nil choice reveals
    /// the hand when the real bid is sent.
    /// </summary>
    private int _selectedPrebiddingValue;
    /// <summary>
    /// Ids of deal and bidding tweens, kept so ClearAnimations can cancel them when the player
    /// stands or the table resets.
    /// </summary>
    private List<int> _tweenIdList = new List<int>();
    /// <summary>
    /// Seconds to wait before the bidding prompt appears. It is reset to zero before a new deal,
    /// and DealOutCardsFrom adds the length of the deal animation to it.
    /// </summary>
    private float _prebiddingStartDelay;
    /// <summary>
    /// Card objects created for the deal animation or for rebuilding a hand after rejoining;
    /// ClearAnimations destroys them.
    /// </summary>
    private List<GameObject> _createdCardList = new List<GameObject>();
    /// <summary>
    /// Cards of the trick in progress by screen slot: 0 south, 1 west, 2 north, 3 east.
    /// NextTrickHandler copies it into _lastTrick when the trick closes.
    /// </summary>
    private List<MCard> _tempLastTrick;
    /// <summary>
    /// The last finished trick in the same slot order, shown by the cards panel. Slots that are
    /// null in _tempLastTrick keep their earlier value when it is copied.
    /// </summary>
    private List<MCard> _lastTrick;
    /// <summary>
    /// Set only once at least one round has been scored; ShowDetail does nothing until then.
    /// </summary>
    private bool _canDisplayScorePopup;
    private bool _canStartNewTimer;
    /// <summary>
    /// LeanTween id of the delayed game-over popup, so ResetTableHandler and OnDestroy can cancel
    /// it before it fires.
    /// </summary>
    private int _gameOverPopupDelayId;

    private void Start ()
    {
        // The base controller's Start has to run before the setup below, which relies on it for
        // notifications and scene parameters.
        base.Start ();
        chatBalloonPrefab.gameObject.SetActive (false);
        myInfoPanel.SetActive (false);
        spadesTeamScoreHeader.SetActive (false);
        auctionSoloScoreHeader.SetActive (false);
        // Puts the south monitor back at its spectator position, centred 50 units above the
        // bottom; UpdateUIByTableState moves it down to 0 when the local player is seated during a
        // game.
        southPlayer.transform.position = new Vector3 (Screen.width / 2, 50);
        southPlayer.LocateGiftOverProfile ();
        // The menu scene passes the table snapshot, whether this is a return to a previous seat,
        // and the cards allowed to be thrown; they are removed right away so a later load of this
        // scene cannot reuse them.
        var parameters = SceneManager.instance.GetParams (this);
        var tableData = (MTable) parameters["tableData"];
        var goLastSeat = (bool) parameters["goLastSeat"];
        var availableCards = (List<MCard>) parameters["availableCards"];
        SceneManager.instance.RemoveParams (this);
        // Both trick lists start as four empty slots because NextTurnHandler and NextTrickHandler
        // write by slot index rather than adding items.
        _tempLastTrick = new List<MCard> {
            null,
            null,
            null,
            null
        };
        _lastTrick = new List<MCard> {
            null,
            null,
            null,
            null
        };
        // Scales the hand's resting height from a 1080-pixel reference to the real screen, e.g.
        // 130 × (720 / 1080) ≈ 86.7 on a 720-pixel screen; AddToSide sends south cards to this
        // height.
        deck.baseY = 130f * (Screen.height / 1080.0f);
        _canDisplayScorePopup = tableData.RoundScores.Count > 0;
        // Order matters: the game manager must exist before the seat map, player data, deck and
        // header are built, because each of them asks it about game type, status and seats.
        SetupGameManager (tableData);
        SetupPopups ();
        _prebiddingStartDelay = 0f;
        SetSeatMap (tableData);
        SetPlayersData (tableData);
        SetupDeck (tableData, goLastSeat, availableCards);
        UpdateDealer ();
        CreateHeader (tableData);
        chatPanel.Initialize (tableData);


        // Each monitor reports gift taps through ShowGiftPanelHandler; OnDestroy sets these back
        // to null.
        westPlayer.ShowGiftPanelHandler = ShowGiftPanelHandler;
        southPlayer.ShowGiftPanelHandler = ShowGiftPanelHandler;
        eastPlayer.ShowGiftPanelHandler = ShowGiftPanelHandler;
        northPlayer.ShowGiftPanelHandler = ShowGiftPanelHandler;

        if (tableData.IsVip) {
            SetupVIPLayout ();
        }
        ShowInviteButtons ();

        UpdateUIByTableState ();
        // These notifications let other views dim the table, and let chat events show balloons and
        // the unread indicator.
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.ShowBlackBackground, ShowBlackOverlay);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.RemoveBlackBackground, RemoveBlackOverlay);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.NewTableMessageReceived, NewTableMessageReceived);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.ShowNewMessageIndicator, NewPrivateMessageReceived);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.HideNewMessageIndicator, HideNewMessageIndicator);
        SceneManager.instance.AddToOpenViews (gameObject.name);
    }
    /// <summary>
    /// Refreshes the panels that depend on whether the local player is seated and on the table
    /// status. It runs after every state change, so it is written to be safe to call again and
    /// again.
    /// </summary>
    void UpdateUIByTableState () {
        // The middle info block shows the table's stakes to spectators at all times, and to seated
        // players only while the table is empty.
        if (!_gameManager.AmIPlaying ()) {
            middleTableInfo.SetActive (true);
        } else {
            if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_EMPTY) {
                middleTableInfo.SetActive (true);
            } else {
                middleTableInfo.SetActive (false);
            }
        }

        // Only during bidding, trump selection or play does the seated player get their own info
        // panel and the game's score header.
        if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_STARTED || 
            _gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_READY ||
            _gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_WAIT_TRUMP
            ) {
            // The activeInHierarchy check makes the stats, coins and layout change happen once per
            // seating; SitTableHandler and StandTableHandler turn the panel off again so it is
            // rebuilt on the next call.
            if (_gameManager.AmIPlaying () && !myInfoPanel.activeInHierarchy ) {     

                if (_gameManager.IsGameTypeSpades ()) {
                    if (_gameManager.IsTeamGame ()) {
                        myWonLostBar.SetData(_gameManager.GetPlayerData (_gameManager.GetMySeat ()).profile.SpadesTeamStats);    
                    }
                    else {
                        myWonLostBar.SetData(_gameManager.GetPlayerData (_gameManager.GetMySeat ()).profile.SpadesStats);    
                    }
                }                 
                else  {
                    if (_gameManager.IsTeamGame ()) {
                        myWonLostBar.SetData(_gameManager.GetPlayerData (_gameManager.GetMySeat ()).profile.AuctionStats);    
                    }
                    else {
                        myWonLostBar.SetData(_gameManager.GetPlayerData (_gameManager.GetMySeat ()).profile.AuctionStats);    
                    }
                }

                // Coins are taken from the player data of the local seat; ProfileChangedHandler
                // and UpdateCoins keep this text current later on.
                myCoinsText.text = _gameManager.GetPlayerData (_gameManager.GetMySeat ()).coin.FormatTR ();
                myInfoPanel.SetActive (true);
                // With the info panel showing, the south monitor moves down to the bottom edge (y
                // = 0) and switches to the larger layout.
                southPlayer.transform.position = new Vector3 (Screen.width / 2, 0f);
                southPlayer.SetupVIPLayout ();
            } else {
                southPlayer.SetupNormalLayout ();       
            }

            // Only Spades team games and Auction games have a score header here; other game types
            // show neither.
            if (_gameManager.GetGameType () == SPConstants.GameType.SpadesTeam) {
                spadesTeamScoreHeader.SetActive (true);
            } else if (_gameManager.GetGameType () == SPConstants.GameType.Auction) {
                auctionSoloScoreHeader.SetActive (true);                       
            }
        }

        UpdateUIByTableStateForAllSeats ();
    }

    /// <summary>
    /// Passes the same status and seated flag to all four seat monitors, so _seatMap must already
    /// hold four entries.
    /// </summary>
    void UpdateUIByTableStateForAllSeats () {
        for (var i = 0; i <4 ; i ++) {
            _seatMap[i].UpdateUIByTableState (_gameManager.GetTableStatus (), _gameManager.AmIPlaying ());
        }        
    }

    private void HideNewMessageIndicator (Notification n) {
        chatMessageIndicator.SetActive (false);
    }

    /// <summary>
    /// Private messages always play the sound, but the indicator is lit only while the chat panel
    /// is closed.
    /// </summary>
    private void NewPrivateMessageReceived (Notification n) {
        SoundManager.instance.PlayNewMessageSound ();
        if (!chatPanel.gameObject.activeInHierarchy) {
            chatMessageIndicator.SetActive (true);
        }
    }

    /// <summary>
    /// Shows a table chat message as a balloon next to the sender's seat, or in the top-right
    /// corner when the sender is not seated.
    /// </summary>
    private void NewTableMessageReceived (Notification n) {
        // When table chat is turned off in the chat panel, incoming table messages are ignored
        // entirely, with no sound or indicator.
        if (!chatPanel.GetCanTableChat ()) {
            return;
        }
        var message = (MChatMsg) n.Data;
        SoundManager.instance.PlayNewMessageSound ();
        if (!chatPanel.gameObject.activeInHierarchy) {
            chatMessageIndicator.SetActive (true);
        }
        var id = message.fromId;
        if (_seatMap != null) {
            for (var i = 0; i < _seatMap.Count; i++) {
                var playerMonitor = _seatMap[i];
                // The first monitor holding the sender gets the balloon, and the return below
                // stops the method so the spectator balloon is not created as well.
                if (playerMonitor != null && playerMonitor.ContainsUserById (id)) {
                    var playerChatBalloon = Instantiate (chatBalloonPrefab, transform);
                    playerChatBalloon.transform.position = playerMonitor.transform.position;
                    playerChatBalloon.SetData (message);
                    // Giving the balloon the chat panel's sibling index places it just before the
                    // panel, so an open chat panel draws on top of it.
                    playerChatBalloon.transform.SetSiblingIndex(chatPanel.transform.GetSiblingIndex());

                    // Balloons move 150 units toward the table centre; east, south and north
                    // balloons are mirrored to point back at the speaker, and the south one also
                    // goes up 250 so it clears the hand.
                    if (playerMonitor == eastPlayer) {
                        playerChatBalloon.transform.position += Vector3.left * 150f;
                        playerChatBalloon.FlipHorizontal ();
                    } else if (playerMonitor == westPlayer) {
                        playerChatBalloon.transform.position += Vector3.right * 150f;
                    } else if (playerMonitor == southPlayer) {
                        playerChatBalloon.transform.position += Vector3.left * 150f;
                        playerChatBalloon.transform.position += Vector3.up * 250f;
                        playerChatBalloon.FlipHorizontal ();
                    } else if (playerMonitor == northPlayer) {
                        playerChatBalloon.transform.position += Vector3.left * 150f;
                        playerChatBalloon.FlipHorizontal ();
                    }

                    return;
                }
            }
        }
        // Senders not found at any seat are spectators; their balloon sits 200 units in from the
        // top-right corner and is mirrored both ways to point into the corner.
        var playerChatBalloon2 = Instantiate (chatBalloonPrefab, transform);
        playerChatBalloon2.transform.position = new Vector3 (Screen.width - 200, Screen.height - 200);
        playerChatBalloon2.transform.SetSiblingIndex(chatPanel.transform.GetSiblingIndex());

        playerChatBalloon2.SetData (message);
        playerChatBalloon2.FlipHorizontal ();
        playerChatBalloon2.FlipVertical ();
    }

    /// <summary>
    /// Loads and fades in a new dimming layer over 0.2 s on each call, so several calls stack
    /// several layers; it is also called directly with a null notification before popups open.
    /// </summary>
    private void ShowBlackOverlay (Notification n) {
        var prefabPFBlackBackground = Resources.Load<GameObject> ("PFBlackBackground");
        var blackBackground = Instantiate (prefabPFBlackBackground, transform);
        blackBackground.GetComponent<PFBlackBackground> ().CG.alpha = 0f;
        LeanTween.alphaCanvas (blackBackground.GetComponent<PFBlackBackground> ().CG, 1f , 0.2f);
    }

    /// <summary>
    /// Fades out and destroys every dimming layer among this object's children, so a single remove
    /// notification clears all stacked layers.
    /// </summary>
    private void RemoveBlackOverlay (Notification n) {
        foreach (Transform child in transform) {
            if (child.gameObject.GetComponent<PFBlackBackground> () != null) {
                LeanTween.alphaCanvas (child.gameObject.GetComponent<PFBlackBackground> ().CG, 0f , 0.2f).setOnComplete(() => {
                    Destroy (child.gameObject);
                });
            }
        }
    }

    /// <summary>
    /// Swaps the table background, light, trump frame, seat layouts and the score and cards button
    /// backgrounds to their VIP art; Start calls it only for VIP tables.
    /// </summary>
    private void SetupVIPLayout () {
        vipIcon.SetActive (true);
        backgroundImage.color = vipBgColor;
        backgroundLight.overrideSprite = vipLight;
        trumpImageBg.overrideSprite = trumpVipBg;
        westPlayer.SetupVIPLayout ();
        southPlayer.SetupVIPLayout ();
        eastPlayer.SetupVIPLayout ();
        northPlayer.SetupVIPLayout ();
        var scoreMarkVipSprite = AssetBundleManager.instance.GetSprite ("vip_score_bg");
        scoreButtonBg.overrideSprite = scoreMarkVipSprite;
        cardsButtonBg.overrideSprite = scoreMarkVipSprite;
    }

    /// <summary>
    /// Cancels the pending game-over popup, drops the gift handlers this scene set, and destroys
    /// the runtime GameManager together with the panel components.
    /// </summary>
    private void OnDestroy () {
        base.OnDestroy ();       
        LeanTween.cancel (_gameOverPopupDelayId);
        westPlayer.ShowGiftPanelHandler = null;
        southPlayer.ShowGiftPanelHandler = null;
        eastPlayer.ShowGiftPanelHandler = null;
        northPlayer.ShowGiftPanelHandler = null;
        
        Destroy(_gameManager);
        Destroy(spadesBiddingPanel);
        Destroy(prebiddingPanel);
        Destroy(leaveGamePopup);
        Destroy(gameOverPopup);
        Destroy(gameOverPopupAuction);
        Destroy(auctionBiddingPanel);
        Destroy(countdownPanel);
        Destroy(cardsPanel);
        Destroy(chatPanel);
    }

    private void Update ()
    {
        base.Update ();
        // The Escape key acts like the leave button, but only while this view is on top of the
        // open views, so it does not leave the table while a popup is in front.
        if (Input.GetKeyDown (KeyCode.Escape) && AmIOnTop ()) {

            LeaveTable ();

        }
        // Nothing below can be worked out without table data, so button states stay as they were
        // until the data arrives.
        if (_gameManager == null || _gameManager.GetTableData () == null) {
            return;
        }
        cardsButtonBgImage.enabled = (!cardsPanel.gameObject.activeInHierarchy);
        // The score button background is hidden only while the score panel of the current game
        // type is open.
        scoreButtonBgImage.enabled = ((_gameManager.IsGameTypeSpades () && !inGameScorePanel.gameObject.activeInHierarchy) || (_gameManager.IsGameTypeAuction () && !inGameScoreAuction.gameObject.activeInHierarchy));
    }

    /// <summary>
    /// Fills both copies of the stake header from the table snapshot and sets the trump icon to
    /// match the restored status.
    /// </summary>
    private void CreateHeader (MTable tableData) {
        var bet = tableData.Bet;
        var minScore = tableData.MinEnding;
        var maxScore = tableData.MaxEnding;

        entryFeeText2.text = entryFeeText.text = bet.FormatTR ();

        endingPtsText2.text = endingPtsText.text = minScore.FormatTR () + "/" + maxScore.FormatTR ();

        // Team games pay out double the bet and solo games four times the bet, less the configured
        // commission percent; e.g. bet 100 in a solo game is 400, and a 10 percent commission
        // takes 40, leaving 360.
        var openingEarning = bet * (_gameManager.IsTeamGame () ? 2 : 4);
        openingEarning -= (openingEarning * ConfigManager.instance.commission) / 100;
        prizeText2.text = prizeText.text = openingEarning.FormatTR ();

        trumpCrackImage.enabled = tableData.IsSpadesBroken;
        trumpImage.enabled = false;
        trumpImageBg.enabled = false;
        // The trump icon is shown only when play has already started; during bidding or trump
        // selection the trump is not set yet.
        if (_gameManager.GetTableStatus() == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_STARTED) {
            trumpImageBg.enabled = true;
            trumpImage.enabled = true;
            trumpImage.overrideSprite = trumpSprites[tableData.Trump];
        }
    }

    /// <summary>
    /// Used by the leave popup, by both game-over popups and directly when no penalty applies.
    /// justStand true gives up the seat and stays as a spectator; false leaves the table.
    /// </summary>
    public void LeaveGameYesHandler (bool justStand) {
        if (justStand) {
            countdownPanel.Hide ();
            // Only a seated player is asked to stand, so a spectator pressing stand does nothing
            // beyond hiding the countdown.
            if (_gameManager.AmIPlaying ()) {
                WSAPI.instance.StandTable ();
            }
        } else {
            WSAPI.instance.LeaveTable ();
        }
    }

    private void SetTrumpHandler (int trumpValue) {
        WSAPI.instance.SetTrump (trumpValue);
    }

    /// <summary>
    /// Receives bids from both bidding panels. In Spades, a hand still hidden after a blind nil
    /// prebid is turned face up here, and only values below 14 are sent; Auction bids are always
    /// sent.
    /// </summary>
    private void BidHandler (int bidValue) {
        if (_gameManager.IsGameTypeSpades ()) {
            if (_selectedPrebiddingValue == (int) SPConstants.PrebiddingType.BlindNil) {
                deck.SeeCards (_gameManager.GetMyHand ());
            }
            if (bidValue < 14) {
                WSAPI.instance.Bid (bidValue);
            }
        } else {
            WSAPI.instance.Bid (bidValue);
        }
    }

    /// <summary>
    /// Handles the prebidding choice in Spades. Seeing the cards flips the hand and opens the
    /// normal bidding panel with the time left, while blind nil sends a bid of -1 at once and then
    /// shows the hand.
    /// </summary>
    private void PrebidHandler (int bidValue, int remainingTime) {
        _selectedPrebiddingValue = bidValue;
        if (bidValue == (int) SPConstants.PrebiddingType.SeeCards) {
            deck.SeeCards (_gameManager.GetMyHand ());
            HideScoreBoardPopup ();
            ShowBlackOverlay (null);
            spadesBiddingPanel.Show (remainingTime);
        } else if (bidValue == (int) SPConstants.PrebiddingType.BlindNil) {
            WSAPI.instance.Bid (-1);
            deck.SeeCards (_gameManager.GetMyHand ());
        }
    }

    /// <summary>
    /// Runs when a bid is made during bidding: closes this player's bidding panel, shows the bid on
    /// the seat that bid, stops its timer, then checks straight away whether the next bidder is the
    /// local player.
    /// </summary>
    private void NextBiddingHandler (int seat, int bid) {
        if (_gameManager.IsGameTypeSpades ()) {
            spadesBiddingPanel.Hide ();
        } else {
            auctionBiddingPanel.Hide ();
        }
        _seatMap[seat].SetBid (bid, _gameManager.IsGameTypeSpades ());
        _seatMap[seat].StopTimer ();
        ShowPrebiddingPanelIfPossible (0f);
    }

    /// <summary>
    /// Runs when bidding ends and the table moves on to play or to trump selection.
    /// </summary>
    private void NextStateHandler (int seat, int bid, List<MCard> availableCards, int trump) {
        // This runs first so the info panel and score header match the new status before the seat
        // timers restart.
        UpdateUIByTableState ();

        if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_STARTED) {
            // In Spades the last bid closes bidding, so it is shown on its seat; in Auction the
            // trump chosen by the winner is announced with an animation instead.
            if (_gameManager.IsGameTypeSpades ()) {
                _seatMap[seat].SetBid (bid, _gameManager.IsGameTypeSpades ());
                _seatMap[seat].StopTimer ();
            } else if (_gameManager.IsGameTypeAuction ()) {
                trumpSelectedAnimation.Show (trump);
            }
            _seatMap[_gameManager.GetTurn ()].StartPlayingTimer (_gameManager.GetUpdatedAt ());
            EnableDeckIfPossible (availableCards);
            trumpCrackImage.enabled = false;
            trumpImageBg.enabled = true;
            trumpImage.enabled = true;
            // A new round of play starts with spades unbroken, so the crack overlay is cleared and
            // the trump icon set to the chosen suit.
            trumpImage.overrideSprite = trumpSprites[trump];
        } else if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_WAIT_TRUMP) {
            _seatMap[seat].SetBid (bid, _gameManager.IsGameTypeSpades ());
            _seatMap[seat].StopTimer ();
            // The seat whose turn it now is, the highest bidder, shows the winning bid without a
            // sound and a trump-setting message, and starts its trump timer; the trump panel opens
            // only if that seat is the local player.
            _seatMap[_gameManager.GetTurn ()].SetBidMutely (_gameManager.GetMaxBid (), false);
            _seatMap[_gameManager.GetTurn ()].SaySettingTrump (_gameManager.GetMaxBid ());
            _seatMap[_gameManager.GetTurn ()].StartSetTrumpTimer (_gameManager.GetUpdatedAt ());
            if (_gameManager.IsMyTurn ()) {
                ShowBlackOverlay (null);
                selectTrumpPanel.Show ();
            }
        }
    }

    /// <summary>
    /// Handles the last trick of a round: it closes the trick like any other, then waits 0.8 s for
    /// the cards to move before hiding the trump and showing the round's scoreboard.
    /// </summary>
    private void NextRoundHandler (int seat, MCard card, List<MCard> availableCards, int trickWinnerSide) {
        NextTrickHandler (seat, card, availableCards, trickWinnerSide);
        UpdateUIByTableState ();
        LeanTween.delayedCall (0.8f, () => {
            // The scene may have been destroyed during the delay; Unity's overloaded equality
            // makes a destroyed component compare equal to null.
            if (this == null || gameObject == null) {
                return;
            }
            trumpCrackImage.enabled = false;
            trumpImageBg.enabled = false;
            trumpImage.enabled = false;
            if (_gameManager.IsGameTypeSpades ()) {
                ShowBlackOverlay (null);
                scoreBoardPopup.Show (_gameManager.GetTableData ());
                spadesTeamScoreHeader.GetComponent<SpadesTeamScoreHeader> ().UpdateScore (_gameManager.GetTableData ());
            } else if (_gameManager.IsGameTypeAuction ()) {
                ShowBlackOverlay (null);
                scoreBoardPopupAuction.Show (_gameManager.GetTableData ());
                auctionSoloScoreHeader.GetComponent<AuctionSoloScoreHeader> ().UpdateScore (_gameManager.GetTableData ());
            }
        });
        // From now on at least one round is scored, so ShowDetail may open the scoreboard.
        _canDisplayScorePopup = true;
    }

    /// <summary>
    /// Moves from the round scoreboard to the next deal: seats are rebuilt from the updated table
    /// data and the prebidding delay is reset before StartGameHandler starts the deal.
    /// </summary>
    private void StartNextRoundHandler () {
        if (_gameManager.IsGameTypeSpades ()) {
            scoreBoardPopup.SlideOut ();
        } else if (_gameManager.IsGameTypeAuction ()) {
            scoreBoardPopupAuction.SlideOut ();
        }
        var tableData = _gameManager.GetTableData ();
        _prebiddingStartDelay = 0f;
        SetSeatMap (tableData);
        SetPlayersData (tableData);
        StartGameHandler ();
    }

    /// <summary>
    /// Closes a trick: plays the last card like a normal turn, saves the trick for the cards panel,
    /// updates the winner's score and sweeps the cards toward the winner's monitor.
    /// </summary>
    private void NextTrickHandler (int seat, MCard card, List<MCard> availableCards, int trickWinnerSide) {
        NextTurnHandler (seat, card, availableCards);
        // Only the slots filled during this trick are copied as clones; a slot that stayed null
        // keeps the card from the previous trick.
        for (var i = 0; i < 4; i++) {
            if (_tempLastTrick[i] == null) {
                continue;
            }
            _lastTrick[i] = _tempLastTrick[i].Clone ();
        }
        _seatMap[trickWinnerSide].SetScore (_gameManager.GetPlayerData (trickWinnerSide), _gameManager.IsGameTypeSpades ());
        if (_seatMap[trickWinnerSide] == northPlayer)
            deck.GiveTrickToNorth ();
        else if (_seatMap[trickWinnerSide] == southPlayer)
            deck.GiveTrickToSouth ();
        else if (_seatMap[trickWinnerSide] == westPlayer)
            deck.GiveTrickToWest ();
        else if (_seatMap[trickWinnerSide] == eastPlayer)
            deck.GiveTrickToEast ();
    }

    /// <summary>
    /// Shows one played card: stops the player's timer, sends a CardUsed notification, and either
    /// throws the card from the local hand or animates a new card from the other seat's monitor.
    /// </summary>
    private void NextTurnHandler (int seat, MCard card, List<MCard> availableCards) {
        _seatMap[seat].StopTimer ();
        NotificationCenter.instance.PostNotification (this, SPConstants.NotificationType.CardUsed, card);
        // The local player's own card comes out of the deck, which already holds it; every other
        // seat gets a freshly made card, including south when the local player is only watching.
        if (seat == _gameManager.GetMySeat ())
        {
            _tempLastTrick[0] = card;
            deck.ThrowCard (card);
        }
        else if (_seatMap[seat] == northPlayer)
        {
            _tempLastTrick[2] = card;
            ThrowCardFromNorth (card);
        }
        else if (_seatMap[seat] == southPlayer)
        {
            _tempLastTrick[0] = card;
            ThrowCardFromSouth (card);
        }
        else if (_seatMap[seat] == westPlayer)
        {
            _tempLastTrick[1] = card;
            ThrowCardFromWest (card);
        }
        else if (_seatMap[seat] == eastPlayer)
        {
            _tempLastTrick[3] = card;
            ThrowCardFromEast (card);
        }
        // If play goes on after this card, the next seat's timer starts and the local hand is
        // re-enabled for the new turn.
        if (_gameManager.IsGameBeingPlayed ()) {
            EnableDeckIfPossible (availableCards);
            _seatMap[_gameManager.GetTurn ()].StartPlayingTimer (_gameManager.GetUpdatedAt ());
            NotifyUserForTurn ();
        }
    }

    private void NotifyUserForTurn () {
        // The turn sound plays only on the local player's turn and is tied to the vibration
        // setting.
        if (_gameManager.GetTurn () == _gameManager.GetMySeat () && SettingsManager.instance.IsVibrateEnabled) {
            SoundManager.instance.PlayYourTurnSound ();
        }
    }

    /// <summary>
    /// Prepares the local hand for the current turn. On your own turn only the allowed cards are
    /// highlighted, and automatic throwing is on only during play; otherwise a seated player sees
    /// all cards enabled but not thrown automatically. Spectators get no changes.
    /// </summary>
    private void EnableDeckIfPossible (List<MCard> availableCards) {
        if (_gameManager.IsMyTurn ()) {
            deck.HighlightThrowableCards (availableCards);
            if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_STARTED) {
                deck.SetAllCardsAsCanThrowAutomatically ();
            } else {
                deck.SetAllCardsAsCannotThrowAutomatically ();
            }
        } else if (_gameManager.AmIPlaying ()) {
            deck.HighlightAllCards ();
            deck.EnableAllCards ();
            deck.SetAllCardsAsCannotThrowAutomatically ();
        }
    }

    /// <summary>
    /// Closes the final trick with no allowed-card list, refreshes coins and caches the final table
    /// for the scoreboard, then opens the game-over popup after 2.5 s so the last trick animation
    /// can finish.
    /// </summary>
    private void GameOverHandler (MGameOverData gameOverData) {
        NextTrickHandler (gameOverData.Seat, gameOverData.Card, null, gameOverData.TrickWinnerSide);
        UpdateCoins ();
        if (_gameManager.IsGameTypeSpades ()) {
            scoreBoardPopup.CacheTable(_gameManager.GetTableData ());
            spadesTeamScoreHeader.GetComponent<SpadesTeamScoreHeader> ().UpdateScore (_gameManager.GetTableData ());
        } else if (_gameManager.IsGameTypeAuction ()) {
            scoreBoardPopupAuction.CacheTable (_gameManager.GetTableData ());
            auctionSoloScoreHeader.GetComponent<AuctionSoloScoreHeader> ().UpdateScore (_gameManager.GetTableData ());
        }
        // The id is stored so ResetTableHandler or OnDestroy can cancel the popup if the table
        // resets or the scene closes first.
        _gameOverPopupDelayId = LeanTween.delayedCall (2.5f, () => {
            ShowGameOverPopup (gameOverData);
        }).id;
    }

    /// <summary>
    /// Runs after the local player takes a seat: the seat map is rebuilt so that seat becomes
    /// south, then the layout is reset so UpdateUIByTableState can rebuild the info panel and
    /// headers for the new seat.
    /// </summary>
    public void SitTableHandler () {
        var tableData = _gameManager.GetTableData ();
        SetSeatMap (tableData);
        SetPlayersData (tableData);
        HideSitButtons ();
        ShowInviteButtons ();
        myInfoPanel.SetActive (false);
        spadesTeamScoreHeader.SetActive (false);
        auctionSoloScoreHeader.SetActive (false);
        southPlayer.transform.position = new Vector3 (Screen.width / 2, 50);
        if (_gameManager.AmIPlaying ()) {
            southPlayer.LocateGiftOverProfile();
        } else {
            southPlayer.LocateGiftNearProfile();
        }
        UpdateUIByTableState ();
    }



    /// <summary>
    /// Runs after the local player stands up: hides every panel meant for a seated player, cancels
    /// deal tweens and clears the hand, then shows sit buttons, since the player is now a
    /// spectator.
    /// </summary>
    public void StandTableHandler () {
        var tableData = _gameManager.GetTableData ();
        SetSeatMap (tableData);
        SetPlayersData (tableData);
        auctionBiddingPanel.Hide ();
        spadesBiddingPanel.Hide ();
        prebiddingPanel.Hide ();
        countdownPanel.Hide ();
        leaveGamePopup.Hide ();
        menuButton.CloseMenu ();
        ClearAnimations ();
        deck.Clear ();
        ShowSitButtons ();
        HideInviteButtons ();
        myInfoPanel.SetActive (false);
        UpdateUIByTableState ();
        if (_gameManager.AmIPlaying ()) {
            southPlayer.LocateGiftOverProfile();
        } else {
            southPlayer.LocateGiftNearProfile();
        }        
        southPlayer.transform.position = new Vector3 (Screen.width / 2, 50f);
    }

    /// <summary>
    /// Starts a deal: cards go back face down, the dealer and coins are refreshed, the 52-card deal
    /// animation runs, and the bidding prompt is timed to appear after it.
    /// </summary>
    private void StartGameHandler () {
        deck.areFacesUp = false;
        _canDisplayScorePopup = _gameManager.GetTableData ().RoundScores.Count > 0;
        UpdateDealer ();
        UpdateCoins ();
        UpdateUIByTableState ();
        // DealOutCardsFrom adds the deal's length to _prebiddingStartDelay, so it must run before
        // ShowPrebiddingPanelIfPossible reads that delay.
        DealOutCardsFrom (_gameManager.GetDealer ());
        ShowPrebiddingPanelIfPossible (_prebiddingStartDelay);
        if (_gameManager.AmIPlaying ()) {
            southPlayer.LocateGiftOverProfile();
        } else {
            southPlayer.LocateGiftNearProfile();
        }        
        SoundManager.instance.PlayNextRoundSound ();
    }

    private void StartCountDownHandler (int totalTime) {
        countdownPanel.SetData (totalTime);
    }

    /// <summary>
    /// Fills the monitor for the seat just taken and restarts the timer of the seat whose turn it
    /// is, matched to the status, so the timer shows correctly after the change.
    /// </summary>
    private void PlayerSitHandler (MPlayer player) {
        _seatMap[player.seat].SetData (player, _gameManager.IsTeamGame (), _gameManager.IsGameTypeSpades (), _gameManager.GetTableStatus (), _gameManager.AmIPlaying ());
        if (_gameManager.AmIPlaying ()) {
            southPlayer.LocateGiftOverProfile();
        } else {
            southPlayer.LocateGiftNearProfile();
        }   

        if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_READY) {
            _seatMap[_gameManager.GetTurn ()].StartBiddingTimer (_gameManager.GetUpdatedAt (), _gameManager.IsGameTypeSpades ());
        } else if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_STARTED) {
            _seatMap[_gameManager.GetTurn ()].StartPlayingTimer (_gameManager.GetUpdatedAt ());
        } else if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_WAIT_TRUMP) {
            _seatMap[_gameManager.GetTurn ()].StartSetTrumpTimer (_gameManager.GetUpdatedAt ());
        }
        HideInviteButtons ();
    }

    /// <summary>
    /// Empties the monitor of the seat that was left and stops the start countdown; invite buttons
    /// show again only where ShowInviteButtons allows it.
    /// </summary>
    private void PlayerStandHandler (MPlayer player) {
        _seatMap[player.seat].Clear ();
        countdownPanel.Hide ();
        HideSitButtons ();
        ShowInviteButtons ();
        if (_gameManager.AmIPlaying ()) {
            southPlayer.LocateGiftOverProfile();
        } else {
            southPlayer.LocateGiftNearProfile();
        }
    }

    /// <summary>
    /// Profile changes only matter here while the local player is seated; the seat's coin count,
    /// the info panel coins and the avatar are all updated.
    /// </summary>
    private void ProfileChangedHandler (MProfile profile) {
        if (_gameManager.AmIPlaying ()) {
            _seatMap[_gameManager.GetMySeat ()].UpdateCoin (profile.Coin);            
            myCoinsText.text = profile.Coin.FormatTR ();
            _seatMap[_gameManager.GetMySeat ()].UpdateAvatar (profile);
        }
    }

    private void LeaveTableHandler () {
        SceneManager.instance.RemoveFromOpenViews (gameObject.name);
        SceneManager.instance.GotoMenuScene ();
    }

    /// <summary>
    /// Returns the table to its pre-game state after a game ends: cancels the pending game-over
    /// popup, clears the trick and trump, closes the game-over popup and the cached scoreboard,
    /// then reuses StandTableHandler for the rest.
    /// </summary>
    private void ResetTableHandler () {
        LeanTween.cancel (_gameOverPopupDelayId);
        deck.ClearTrick ();
        _prebiddingStartDelay = 0f;
        trumpCrackImage.enabled = false;
        trumpImage.enabled = false;
        trumpImageBg.enabled = false;
        if (_gameManager.IsGameTypeSpades ()) {
            gameOverPopup.SlideOut ();
        } else if (_gameManager.IsGameTypeAuction ()) {
            gameOverPopupAuction.SlideOut ();
        }
        
        if (_gameManager.IsGameTypeSpades ()) {
            scoreBoardPopup.ClearTableCache();
        } else if (_gameManager.IsGameTypeAuction ()) {
            scoreBoardPopupAuction.ClearTableCache();
        }
        StandTableHandler ();
        // StandTableHandler shows sit buttons to spectators; this call hides them again when the
        // local player is still seated.
        HideSitButtons ();
        spadesTeamScoreHeader.GetComponent<SpadesTeamScoreHeader> ().Reset ();
        auctionSoloScoreHeader.GetComponent<AuctionSoloScoreHeader> ().Reset ();
    }

    private void SpadesBrokenHandler () {
        spadesBrokenAnimation.Show (_gameManager.GetTrump());
        trumpCrackImage.enabled = true;
        SoundManager.instance.PlaySpadesBrokenSound ();
    }

    /// <summary>
    /// Animates a gift from the sender's seat to the receiver's seat and updates the sender's
    /// coins. A sender not found at any seat is shown as sending from the fixed point (1850, 100).
    /// </summary>
    private void ReceivedGiftHandler (MProfile sender, string toId, MItem item) {
        PlayerMonitor senderPlayerMonitor = null;
        PlayerMonitor receiverPlayerMonitor = null;
        // A monitor holding both users would count only as the sender, since the receiver check
        // sits in the else branch.
        for (var i = 0; i < 4; i++) {
            if (_seatMap[i] != null) {
                if (_seatMap[i].ContainsUserById (sender.Id)) {
                    _seatMap[i].UpdateCoin (sender.Coin);
                    senderPlayerMonitor = _seatMap[i];
                } else if (_seatMap[i].ContainsUserById (toId)) {
                    receiverPlayerMonitor = _seatMap[i];
                }
            }
        }

        var senderPosition = senderPlayerMonitor == null ? new Vector3 (1850, 100) : senderPlayerMonitor.transform.position;
        var receiverPosition = receiverPlayerMonitor.transform.position;
        var sendingGift = Instantiate (sendGiftImage, transform);
        sendingGift.sprite = AssetBundleManager.instance.GetSprite ("item_" + item.id);
        sendingGift.SetNativeSize ();
        sendingGift.transform.position = senderPosition;
        // The gift pops to full size in 0.2 s and flies for 1 s; the shrink starts at 0.6 s and
        // ends near 0.8 s, and the image is destroyed once it has shrunk.
        LeanTween.scale (sendingGift.gameObject, Vector3.one, 0.2f).setEaseOutBack ();
        LeanTween.move (sendingGift.gameObject, receiverPosition, 1f).setEaseOutBack ();
        LeanTween.scale (sendingGift.gameObject, Vector3.zero, 0.2f).setEaseOutBack ().setDelay (0.6f).setOnComplete (() => {
            if (this == null || gameObject == null || sendingGift == null || (sendingGift != null && sendingGift.gameObject == null)) {
                return;
            }
            Destroy (sendingGift.gameObject);
        });
    }

    /// <summary>
    /// Card-category items change the card art, not the seat, so they are skipped; any other item
    /// becomes the gift shown on the first seat holding that user.
    /// </summary>
    private void ItemChangedHandler (string userId, MItem item) {
        if (item.category == SPConstants.ItemCategory.Card) {
            return;
        }
        for (var i = 0; i < 4; i++) {
            if (_seatMap[i] != null && _seatMap[i].ContainsUserById (userId)) {
                _seatMap[i].SetGift (item);
                break;
            }
        }
    }

    /// <summary>
    /// Opens the full scoreboard for the current game type. It does nothing before the first scored
    /// round, and spectators cannot open it once the table is finished or empty.
    /// </summary>
    public void ShowDetail () {
        if (_gameManager == null || _gameManager.GetTableData () == null) {
            return;
        }
        if (!_canDisplayScorePopup) {
            return;
        }
        if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_FINISHED || _gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_EMPTY) {
            if (!_gameManager.AmIPlaying ()) {
                return;
            }
        }
        if (_gameManager.IsGameTypeSpades ()) {
            ShowBlackOverlay (null);
            scoreBoardPopup.Show (_gameManager.GetTableData ());
            inGameScorePanel.SlideOut ();
        } else if (_gameManager.IsGameTypeAuction ()) {
            ShowBlackOverlay (null);
            scoreBoardPopupAuction.Show (_gameManager.GetTableData ());
            inGameScoreAuction.SlideOut ();
        }
    }

    /// <summary>
    /// Opens the shop on its VIP tab; this is the yes action of the VIP-only alert in
    /// ShowOrHideCardsPanel.
    /// </summary>
    void OpenVIPShop () {                
        ShopManager.instance.ShouldOpenVIPTab = true;
        var shopPage = Resources.Load<Shop> ("Shop");
        Instantiate (shopPage, transform);
    }

    public void OpenPShop () {                
        ShopManager.instance.ShouldOpenVIPTab = false;
        var shopPage = Resources.Load<Shop> ("Shop");
        Instantiate (shopPage, transform);
    }

    /// <summary>
    /// The cards panel is for VIP members only: other players get a yes/no alert that leads to the
    /// VIP shop. For VIP members it toggles the panel with the used cards and the last trick.
    /// </summary>
    public void ShowOrHideCardsPanel () {
        if (!ProfileViewModel.instance.myProfile.isVip) {
            var prefabInfoMessage = LocalizationManager.instance.GetLocalizedValue("kOnlyVIP");
            var messageInfoMessage = LocalizationManager.instance.GetLocalizedValue("kBeVIPToSeeCards");
            AlertWindow.Instance().ShowAlertYesNo (prefabInfoMessage, messageInfoMessage,OpenVIPShop,null);
            return;
        }
        if (_gameManager == null) {
            return;
        }
        if (_gameManager.GetTableData () == null) {
            return;
        }
        if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_EMPTY) {
            return;
        }
        cardsButtonBgImage.enabled = !cardsButtonBgImage.enabled;
        if (!cardsButtonBgImage.enabled) {
            cardsPanel.Show (_gameManager.GetUsedCards(), _lastTrick);
        } else {
            cardsPanel.SlideOut ();
        }
    }

    /// <summary>
    /// Toggles the compact in-game score panel. While there is no table data or the table is empty
    /// or finished, an info message is shown instead of the panel.
    /// </summary>
    public void ShowOrHideInGameScorePanel () {

        var tableData = _gameManager.GetTableData();
        if (tableData == null)
        {
            InfoMessageManager.instance.DisplayInfoMessage(LocalizationManager.instance.GetLocalizedValue("kCannotDisplayScorePanel"), SPConstants.InfoMessageType.AvatarUploadError);
            return;
        }
        if (tableData.Status == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_EMPTY || tableData.Status == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_FINISHED)
        {
            InfoMessageManager.instance.DisplayInfoMessage(LocalizationManager.instance.GetLocalizedValue("kCannotDisplayScorePanel"), SPConstants.InfoMessageType.AvatarUploadError);
            return;
        }
        scoreButtonBgImage.enabled = !scoreButtonBgImage.enabled;
        if (!scoreButtonBgImage.enabled)
        {
            if (_gameManager.IsGameTypeSpades())
            {
                inGameScorePanel.Show(_gameManager.GetTableData());
            }
            else if (_gameManager.IsGameTypeAuction())
            {
                inGameScoreAuction.Show(_gameManager.GetTableData());
            }
        }
        else
        {
            if (_gameManager.IsGameTypeSpades())
            {
                inGameScorePanel.SlideOut();
            }
            else if (_gameManager.IsGameTypeAuction())
            {
                inGameScoreAuction.SlideOut();
            }
        }
    }

    /// <summary>
    /// Standing up during a started game the local player takes part in costs a penalty, so a
    /// confirmation popup shows it first; otherwise the player stands up at once.
    /// </summary>
    public void StandTable () {
        menuButton.CloseMenu ();
        if (_gameManager.IsGameStarted () && _gameManager.AmIPlaying()) {
            ShowBlackOverlay (null);
            // The penalty is penaltyRatio percent of the table bet, cut down to a whole number;
            // e.g. a ratio of 15 and a bet of 250 give 37.5, shown as 37.
            var coin = (int) ((ConfigManager.instance.penaltyRatio / 100f) * _gameManager.GetTableBet ());
            leaveGamePopup.Show (coin, true);
        } else {
            LeaveGameYesHandler (true);
        }
    }

    public void SitTable (int seat) {
        WSAPI.instance.SitTable (seat);
    }

    public void ShowPlayerInvite () {
        ShowBlackOverlay (null);
        Instantiate (Resources.Load<PlayerInvitePanel> ("PlayerInvitePanel"), transform);
    }

    /// <summary>
    /// Same confirmation and penalty rule as StandTable, but the confirmed action leaves the table
    /// instead of only standing up.
    /// </summary>
    public void LeaveTable () {
        menuButton.CloseMenu ();
        if (_gameManager.IsGameStarted () && _gameManager.AmIPlaying()) {
            ShowBlackOverlay (null);
            var coin = (int) ((ConfigManager.instance.penaltyRatio / 100f) * _gameManager.GetTableBet ());
            leaveGamePopup.Show (coin, false);
        } else {
            LeaveGameYesHandler (false);
        }
    }

    /// <summary>
    /// Tapping your own avatar opens nothing; the gift panel opens only for other users.
    /// </summary>
    private void ShowGiftPanelHandler (string toId) {
        if (toId == ProfileViewModel.instance.myProfile.Id) {
            return;
        }
        giftPanel.Show (toId);
    }

    private void ShowGameOverPopup (MGameOverData god) {
        if (_gameManager.IsGameTypeSpades ()) {
            ShowBlackOverlay (null);
            gameOverPopup.Show (god);
        } else if (_gameManager.IsGameTypeAuction ()) {
            ShowBlackOverlay (null);
            gameOverPopupAuction.Show (god);
        }
    }

    /// <summary>
    /// Clears the dealer mark from every seat, then marks the current dealer and the local dealer
    /// icon, but only once the game has started.
    /// </summary>
    private void UpdateDealer () {
        for (var i = 0; i < 4; i++) {
            _seatMap[i].SetAsNotDealer ();
        }
        if (_gameManager.IsGameStarted ()) {
            _seatMap[_gameManager.GetDealer ()].SetAsDealer ();
            myDealerIcon.SetActive (_gameManager.AmIDealer ());
        }
    }

    /// <summary>
    /// Reads coins for all four seats from the game manager, so every seat index must have a
    /// monitor in _seatMap.
    /// </summary>
    private void UpdateCoins () {
        for (var i = 0; i < 4; i++) {
            _seatMap[i].SetCoin (_gameManager.GetPlayerData (i));
        }
        if (_gameManager.AmIPlaying ()) {
            myCoinsText.text = _gameManager.GetPlayerData (_gameManager.GetMySeat ()).coin.FormatTR ();
        }
    }

    /// <summary>
    /// Sit buttons are hidden only for a seated player; spectators keep theirs so they can take a
    /// free seat.
    /// </summary>
    private void HideSitButtons () {
        if (!_gameManager.AmIPlaying ()) {
            return;
        }
        for (var i = 0; i < 4; i++) {
            _seatMap[i].HideSitButton ();
        }
    }

    private void ShowSitButtons () {
        if (_gameManager.AmIPlaying ()) {
            return;
        }
        for (var i = 0; i < 4; i++) {
            _seatMap[i].ShowSitButton ();
        }
    }

    /// <summary>
    /// Invite buttons disappear only while a game is in progress; in other statuses they keep their
    /// current state.
    /// </summary>
    private void HideInviteButtons () {
        if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_READY || _gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_STARTED || _gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_WAIT_TRUMP) {
            for (var i = 0; i < 4; i++) {
                _seatMap[i].HideInviteButton ();
            }
        }
    }

    /// <summary>
    /// Only a seated player at an empty or finished table may invite others, so spectators never
    /// see invite buttons.
    /// </summary>
    private void ShowInviteButtons () {
        if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_EMPTY || _gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_FINISHED) {
            if (_gameManager.AmIPlaying ())
            {
                for (var i = 0; i < 4; i++) {
                    _seatMap[i].ShowInviteButton ();
                }
            }
        }
    }

    /// <summary>
    /// Called by the deck when a card is dropped. It is sent only on the local player's turn during
    /// play; otherwise the card goes back to its place in the hand.
    /// </summary>
    private void ThrowCardHandler (MCard card, Card script) {
        if (_gameManager.IsMyTurn () && _gameManager.IsGameBeingPlayed ()) {
            WSAPI.instance.ThrowCard (card);
        } else {
            script.SendToInitialPosition ();
        }
    }

    private void HideScoreBoardPopup () {
        if (_gameManager.IsGameTypeSpades ()) {
            scoreBoardPopup.SlideOut ();
        } else if (_gameManager.IsGameTypeAuction ()) {
            scoreBoardPopupAuction.SlideOut ();
        }
    }

    /// <summary>
    /// After the given delay, opens the right bidding prompt if it is the local player's turn and
    /// starts the bidding timer on the current turn's seat. The tween id is kept so a stand or
    /// reset can cancel it.
    /// </summary>
    private void ShowPrebiddingPanelIfPossible (float delay) {
        _tweenIdList.Add (LeanTween.delayedCall (delay, () => {
            if (this == null || gameObject == null) {
                return;
            }
            if (_gameManager.IsMyTurn ()) {
                if (_gameManager.IsGameTypeSpades ()) {
                    // A Spades hand that is already face up, for example after seeing the cards,
                    // skips prebidding and goes straight to bidding with the time left on the
                    // prebidding panel.
                    if (deck.areFacesUp) {
                        HideScoreBoardPopup ();
                        ShowBlackOverlay (null);
                        spadesBiddingPanel.Show (prebiddingPanel.GetRemainingTime ());
                    } else {
                        HideScoreBoardPopup ();
                        ShowBlackOverlay (null);
                        prebiddingPanel.Show ();
                    }
                } else if (_gameManager.IsGameTypeAuction ()) {
                    HideScoreBoardPopup ();
                    ShowBlackOverlay (null);
                    auctionBiddingPanel.Show (_gameManager.GetMaxBid ());
                }
            }
            _seatMap[_gameManager.GetTurn ()].StartBiddingTimer (_gameManager.GetUpdatedAt (), _gameManager.IsGameTypeSpades ());
            NotifyUserForTurn ();
        }).id);
    }

    /// <summary>
    /// Cancels every tracked deal and bidding tween first, so no callback can touch a card after it
    /// is destroyed, then destroys the dealt card objects.
    /// </summary>
    private void ClearAnimations () {
        for (var i = 0; i < _tweenIdList.Count; i++) {
            LeanTween.cancel (_tweenIdList[i]);
        }
        _tweenIdList.Clear ();
        for (var i = 0; i < _createdCardList.Count; i++) {
            Destroy (_createdCardList[i]);
            _createdCardList[i] = null;
        }
        _createdCardList.Clear ();
    }

    /// <summary>
    /// Connects the deck's throw callback and, when returning to a previous seat, rebuilds the
    /// table in one step without deal animations: score header, hand, the prompt or timer for the
    /// current status, and the cards already on the trick.
    /// </summary>
    private void SetupDeck (MTable tableData, bool goLastSeat, List<MCard> availableCards) {
        deck.ThrowCardHandler = ThrowCardHandler;
        if (goLastSeat) {
            if (_gameManager.IsGameTypeSpades ()) {
                spadesTeamScoreHeader.GetComponent<SpadesTeamScoreHeader> ().UpdateScore (tableData);
            } else if (_gameManager.IsGameTypeAuction ()) {
                auctionSoloScoreHeader.GetComponent<AuctionSoloScoreHeader> ().UpdateScore (tableData);
            }
            southPlayer.LocateGiftOverProfile();
            var hand = _gameManager.GetMyHand ();
            if (hand != null && _gameManager.IsGameStarted ()) {
                // One card object is made per card in the hand; SeeCardsImmediately then shows
                // their faces with no flip animation, and areFacesUp stops a later prebidding
                // prompt from asking to see cards again.
                for (var i = 0; i < hand.Count; i++) {
                    var card = Instantiate (deck.cardPrefab, cardsContainer, false);
                    card.transform.SetParent (cardsContainer);
                    _createdCardList.Add (card);
                    deck.AddCard (card);
                }
                deck.SeeCardsImmediately (hand);
                deck.AlignCards ();
                deck.areFacesUp = true;
                if (_gameManager.GetTableStatus() == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_READY) {
                    if (_gameManager.IsMyTurn ()) {
                        if (_gameManager.IsGameTypeSpades ()) {
                            HideScoreBoardPopup ();
                            ShowBlackOverlay (null);
                            spadesBiddingPanel.Show (prebiddingPanel.GetRemainingTime ());
                        } else if (_gameManager.IsGameTypeAuction ()) {
                            HideScoreBoardPopup ();
                            ShowBlackOverlay (null);
                            auctionBiddingPanel.Show (_gameManager.GetMaxBid ());
                        }
                    }
                    _seatMap[_gameManager.GetTurn ()].StartBiddingTimer (_gameManager.GetUpdatedAt (), _gameManager.IsGameTypeSpades ());
                } else if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_WAIT_TRUMP) {
                    if (_gameManager.IsMyTurn ()) {
                        ShowBlackOverlay (null);
                        selectTrumpPanel.Show ();
                    }
                    _seatMap[_gameManager.GetTurn ()].StartSetTrumpTimer (_gameManager.GetUpdatedAt ());
                } else if (_gameManager.GetTableStatus () == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_STARTED) {
                    EnableDeckIfPossible (availableCards);
                    _seatMap[_gameManager.GetTurn ()].StartPlayingTimer (_gameManager.GetUpdatedAt ());
                }
            }
            // TrickCards is indexed by table seat, so each card is placed in front of the monitor
            // _seatMap gives for that seat; empty seats are skipped.
            for (var i = 0; i < tableData.TrickCards.Count; i++) {
                if (tableData.TrickCards[i] == null) {
                    continue;
                }
                var c = Instantiate (deck.cardPrefab, cardsContainer, false);
                var cardScript = c.GetComponent<Card> ();
                cardScript.InitializeForTrick (tableData.TrickCards[i]);
                if (_seatMap[i] == eastPlayer) {
                    deck.ThrowCardToEast (cardScript);
                } else if (_seatMap[i] == westPlayer) {
                    deck.ThrowCardToWest (cardScript);
                } else if (_seatMap[i] == northPlayer) {
                    deck.ThrowCardToNorth (cardScript);
                } else if (_seatMap[i] == southPlayer) {
                    deck.ThrowCardToSouth (cardScript);
                }
            }
        }
    }

    /// <summary>
    /// GameManager is a ScriptableObject made at runtime, so OnDestroy destroys it; each callback
    /// assigned here sends one kind of table event to the matching handler above.
    /// </summary>
    private void SetupGameManager (MTable tableData) {

        _gameManager = ScriptableObject.CreateInstance<GameManager> ();
        _gameManager.Initialize (tableData);
        _gameManager.PlayerSitHandler = PlayerSitHandler;
        _gameManager.PlayerStandHandler = PlayerStandHandler;
        _gameManager.StartCountDownHandler = StartCountDownHandler;
        _gameManager.StartGameHandler = StartGameHandler;
        _gameManager.StandTableHandler = StandTableHandler;
        _gameManager.SitTableHandler = SitTableHandler;
        _gameManager.NextBiddingHandler = NextBiddingHandler;
        _gameManager.NextStateHandler = NextStateHandler;
        _gameManager.NextRoundHandler = NextRoundHandler;
        _gameManager.StartNextRoundHandler = StartNextRoundHandler;
        _gameManager.NextTrickHandler = NextTrickHandler;
        _gameManager.NextTurnHandler = NextTurnHandler;
        _gameManager.GameOverHandler = GameOverHandler;
        _gameManager.ProfileChangedHandler = ProfileChangedHandler;
        _gameManager.LeaveTableHandler = LeaveTableHandler;
        _gameManager.ResetTableHandler = ResetTableHandler;
        _gameManager.SpadesBrokenHandler = SpadesBrokenHandler;
        _gameManager.ReceivedGiftHandler = ReceivedGiftHandler;
        _gameManager.ItemChangedHandler = ItemChangedHandler;
        _gameManager.SocketStateChanged = OnSocketStateChanged;
        _gameManager.Reconnected = OnReconnected;
    }

    void OnReconnected()
    {

    }

    /// <summary>
    /// After a reconnect the player returns to the seat held before, if the profile has one;
    /// otherwise the scene goes back to the menu.
    /// </summary>
    void OnSocketStateChanged(bool isConnected, MProfile myProfile)
    {
        if (!isConnected)
        {            
        }
        else
        {
            if (myProfile.LastSeat != null)
            {                

                WSAPI.instance.GoLastSeat();
            }
            else
            {

                SceneManager.instance.GotoMenuScene();
            }
        }
    }

    /// <summary>
    /// Links the panels' buttons to the handlers that send bids, the trump, or the stand and leave
    /// requests.
    /// </summary>
    private void SetupPopups () {
        auctionBiddingPanel.BidHandler = BidHandler;
        spadesBiddingPanel.BidHandler = BidHandler;
        prebiddingPanel.BidHandler = PrebidHandler;        
        leaveGamePopup.LeaveGameYesHandler = LeaveGameYesHandler;
        gameOverPopup.LeaveTableHandler = LeaveGameYesHandler;
        gameOverPopupAuction.LeaveTableHandler = LeaveGameYesHandler;
        countdownPanel.StandHandler = StandTable;
        selectTrumpPanel.SetTrumpHandler = SetTrumpHandler;
    }

    /// <summary>
    /// Fills each occupied seat's monitor; empty seats are skipped and keep the cleared state
    /// SetSeatMap left them in.
    /// </summary>
    private void SetPlayersData (MTable tableData) {
        if (tableData.TableSeats.Seat0 != null) {
            _seatMap[0].SetData (tableData.TableSeats.Seat0, _gameManager.IsTeamGame (), _gameManager.IsGameTypeSpades (), _gameManager.GetTableStatus (), _gameManager.AmIPlaying ());
        }
        if (tableData.TableSeats.Seat1 != null) {
            _seatMap[1].SetData (tableData.TableSeats.Seat1, _gameManager.IsTeamGame (), _gameManager.IsGameTypeSpades (), _gameManager.GetTableStatus (), _gameManager.AmIPlaying ());
        }
        if (tableData.TableSeats.Seat2 != null) {
            _seatMap[2].SetData (tableData.TableSeats.Seat2, _gameManager.IsTeamGame (), _gameManager.IsGameTypeSpades (), _gameManager.GetTableStatus (), _gameManager.AmIPlaying ());
        }
        if (tableData.TableSeats.Seat3 != null) {
            _seatMap[3].SetData (tableData.TableSeats.Seat3, _gameManager.IsTeamGame (), _gameManager.IsGameTypeSpades (), _gameManager.GetTableStatus (), _gameManager.AmIPlaying ());
        }
        HideSitButtons ();
    }

    /// <summary>
    /// Clears the old monitors, then rotates the seats so the local player's seat maps to south,
    /// followed in seat order by west, north and east. E.g. when the local player is in seat 2,
    /// seat 3 is west, seat 0 north and seat 1 east; a spectator gets seat 0 at south.
    /// </summary>
    private void SetSeatMap (MTable tableData) {
        if (_seatMap != null) {
            for (var i = 0; i < 4; i++) {
                if (_seatMap[i] != null) {
                    _seatMap[i].Clear ();
                }
            }
        }
        _seatMap = new List<PlayerMonitor> {
            null,
            null,
            null,
            null
        };
        if (tableData.TableSeats.Seat0 != null && tableData.TableSeats.Seat0.IsMe()) {
            _seatMap[0] = southPlayer;
            _seatMap[1] = westPlayer;
            _seatMap[2] = northPlayer;
            _seatMap[3] = eastPlayer;
        } else if (tableData.TableSeats.Seat1 != null && tableData.TableSeats.Seat1.IsMe()) {
            _seatMap[1] = southPlayer;
            _seatMap[2] = westPlayer;
            _seatMap[3] = northPlayer;
            _seatMap[0] = eastPlayer;
        } else if (tableData.TableSeats.Seat2 != null && tableData.TableSeats.Seat2.IsMe()) {
            _seatMap[2] = southPlayer;
            _seatMap[3] = westPlayer;
            _seatMap[0] = northPlayer;
            _seatMap[1] = eastPlayer;
        } else if (tableData.TableSeats.Seat3 != null && tableData.TableSeats.Seat3.IsMe()) {
            _seatMap[3] = southPlayer;
            _seatMap[0] = westPlayer;
            _seatMap[1] = northPlayer;
            _seatMap[2] = eastPlayer;
        } else {
            _seatMap[0] = southPlayer;
            _seatMap[1] = westPlayer;
            _seatMap[2] = northPlayer;
            _seatMap[3] = eastPlayer;
        }
    }

    /// <summary>
    /// The east and west throw helpers turn the card 90 degrees so it starts lying sideways at the
    /// side monitor; north and south cards start upright.
    /// </summary>
    private void ThrowCardFromEast (MCard mCard) {
        var c = Instantiate (deck.cardPrefab, cardsContainer, false);
        c.GetComponent<Card> ().InitializeForTrick (mCard);
        c.transform.position = eastPlayer.transform.position;
        c.transform.eulerAngles = new Vector3 (0f, 0f, 90f);
        deck.ThrowCardToEast (c.GetComponent<Card> ());
    }

    private void ThrowCardFromWest (MCard mCard) {
        var c = Instantiate (deck.cardPrefab, cardsContainer, false);
        c.GetComponent<Card> ().InitializeForTrick (mCard);
        c.transform.position = westPlayer.transform.position;
        c.transform.eulerAngles = new Vector3 (0f, 0f, 90f);
        deck.ThrowCardToWest (c.GetComponent<Card> ());
    }

    private void ThrowCardFromNorth (MCard mCard) {
        var c = Instantiate (deck.cardPrefab, cardsContainer, false);
        c.GetComponent<Card> ().InitializeForTrick (mCard);
        c.transform.position = northPlayer.transform.position;
        deck.ThrowCardToNorth (c.GetComponent<Card> ());
    }

    private void ThrowCardFromSouth (MCard mCard) {
        var c = Instantiate (deck.cardPrefab, cardsContainer, false);
        c.GetComponent<Card> ().InitializeForTrick (mCard);
        c.transform.position = southPlayer.transform.position;
        deck.ThrowCardToSouth (c.GetComponent<Card> ());
    }

    /// <summary>
    /// Plans 52 delayed calls to AddToSide, one every 0.032 s from 0.032 s to 1.664 s, each passing
    /// its card number. The loop leaves i at 53, so 53 × 0.032 = 1.696 s is added to the prebidding
    /// delay.
    /// </summary>
    private void DealOutCardsFrom (int dealer) {
        if (_differenceInPositions == null) {
            _differenceInPositions = new Dictionary<PlayerMonitor, Vector3> ();
            _differenceInPositions[southPlayer] = new Vector3 (0f, 0f, 0f);
            _differenceInPositions[northPlayer] = new Vector3 (0f, -200f, 0f);
            _differenceInPositions[westPlayer] = new Vector3 (200f, 0f, 0f);
            _differenceInPositions[eastPlayer] = new Vector3 (-200f, 0f, 0f);
        }
        _dealer = dealer;
        var i = 1;
        for (; i < 53; i++) {
            _tweenIdList.Add (LeanTween.delayedCall (i * 0.032f, AddToSide).setOnCompleteParam (i).id);
        }
        _prebiddingStartDelay += (i * 0.032f);
    }

    /// <summary>
    /// Animates one dealt card from the dealer toward its receiver over 0.8 s. The local player's
    /// cards grow to full size and join the hand; all other cards fade out in 0.64 s and are
    /// destroyed.
    /// </summary>
    private void AddToSide (object cardCounter) {
        if (this == null || gameObject == null) {
            return;
        }
        // Cards go round the table starting with the seat after the dealer: with dealer 2, card 1
        // goes to seat 3, card 2 to seat 0, and card 4 to seat 2, so 52 cards give each seat 13.
        var toSeatIndex = (_dealer + (int) cardCounter % 4) % 4;
        var card = Instantiate (deck.cardPrefab, cardsContainer, false);
        _createdCardList.Add (card);
        card.transform.position = _seatMap[_dealer].transform.position + _differenceInPositions[_seatMap[_dealer]];
        card.transform.localScale = new Vector3 (0.55f, 0.55f);
        SoundManager.instance.PlayCardDeliverSound ();
        var tempPosition = _seatMap[toSeatIndex].transform.position;
        if (_seatMap[toSeatIndex] == southPlayer) {
            // Cards meant for the south seat head to the centre of the hand row at deck.baseY
            // instead of the monitor itself.
            tempPosition = new Vector3 (Screen.width / 2, deck.baseY, 0f);
        }
        if (!_gameManager.AmIPlaying() || (_seatMap[toSeatIndex] != southPlayer && _gameManager.AmIPlaying())) {
            _tweenIdList.Add (LeanTween.alphaCanvas (card.GetComponent<CanvasGroup> (), 0f, 0.64f).setOnComplete (() => {
                if (this == null || gameObject == null) {
                    return;
                }
                Destroy (card);
            }).id);
        }
        if (_seatMap[toSeatIndex] == southPlayer && _gameManager.AmIPlaying()) {
            _tweenIdList.Add (LeanTween.scaleX (card, 1f, 0.8f).id);
            _tweenIdList.Add (LeanTween.scaleY (card, 1f, 0.8f).id);
        }
        _tweenIdList.Add (LeanTween.move (card, tempPosition, 0.8f).setEaseOutBack ().setOnComplete (() => {
            if (this == null || gameObject == null) {
                return;
            }
            if (_seatMap[toSeatIndex] == southPlayer && _gameManager.AmIPlaying()) {
                deck.AddCard (card);
                // The thirteenth card completes the hand, so the deck lays out its cards; in
                // Auction the hand is then turned face up after another 0.8 s.
                if (deck.GetCardCount () == 13) {
                    deck.AlignCards ();
                    if (_gameManager.IsGameTypeAuction ()) {
                        _tweenIdList.Add (LeanTween.delayedCall (0.8f, () => {
                            if (this == null || gameObject == null) {
                                return;
                            }
                            deck.SeeCards (_gameManager.GetMyHand ());
                        }).id);
                    }
                }
            }
        }).id);
        // This runs when the card's deal starts, after StartGameHandler has already passed the
        // delay to ShowPrebiddingPanelIfPossible, so it only changes the value read by later
        // calls.
        _prebiddingStartDelay += 0.8f;
    }
}
