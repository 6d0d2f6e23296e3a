/*
 * Holds one MTable for the table the player is at and rewrites it from the notifications that
 * Initialize registers. Each notification method first changes _table (seats, bids, turn, trick
 * slots, used cards, status) and then calls its matching UnityAction if one is set, so a listener
 * that reads the query methods sees the table already updated. Notifications that carry a whole
 * table (start game, next round, start next round, game over, reset) replace _table through
 * SetTable, which fills in missing lists. Three flags order a reconnection: SocketDisconnected,
 * then SocketConnected, then ProfileReceived, then GoLastSeat or GoLastSeatError; each step is
 * ignored unless the previous one has happened. The queries read _table without null checks, so
 * they need Initialize to have been given a table first.
 */
using System.Collections.Generic;
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.Events;

// The state of the table the player is at (seats, hands, bids, trick, used cards, turn, status, scores). It keeps
// the table up to date from the table notifications that WSAPI posts, and tells GameSceneController through the
// handlers it sets.
public class GameManager : BaseScriptableObject
{
    /// <summary>
    /// Each handler runs only after the table has been changed, and only when it is not null; with
    /// no listener set, the update still happens and nothing is raised.
    /// </summary>
    public UnityAction<MPlayer> PlayerSitHandler;
    public UnityAction<MPlayer> PlayerStandHandler;
    public UnityAction<int> StartCountDownHandler;
    public UnityAction StartGameHandler;
    public UnityAction StandTableHandler;
    public UnityAction SitTableHandler;
    public UnityAction<int, int> NextBiddingHandler;
    public UnityAction<int, int, List<MCard>, int> NextStateHandler;
    public UnityAction<int, MCard, List<MCard>, int> NextRoundHandler;
    public UnityAction StartNextRoundHandler;
    public UnityAction<int, MCard, List<MCard>, int> NextTrickHandler;
    public UnityAction<int, MCard, List<MCard>> NextTurnHandler;
    public UnityAction<MGameOverData> GameOverHandler;
    public UnityAction<MProfile> ProfileChangedHandler;
    public UnityAction LeaveTableHandler;
    public UnityAction ResetTableHandler;
    public UnityAction SpadesBrokenHandler;
    public UnityAction<MProfile, string, MItem> ReceivedGiftHandler;
    public UnityAction<string, MItem> ItemChangedHandler;
    /// <summary>
    /// Raised with false and the stored profile when the socket drops, and with true and the newly
    /// received profile once the login after a reconnection arrives.
    /// </summary>
    public UnityAction<bool, MProfile> SocketStateChanged;
    public UnityAction Reconnected;

    /// <summary>
    /// Stays null until SetTable gets non-null data; every query and most notification methods
    /// dereference it directly.
    /// </summary>
    private MTable _table;
    /// <summary>
    /// Set when the socket drops; SocketConnected acts only while it is set, so a connection with
    /// no drop before it does not start waiting for a login.
    /// </summary>
    private bool _isDisconnected;
    /// <summary>
    /// True from a reconnection until the next ProfileReceived; any profile received outside that
    /// window is ignored here.
    /// </summary>
    private bool _isWaitingForLogin;
    /// <summary>
    /// True only when the profile received after the re-login has a LastSeat; GoLastSeat and
    /// GoLastSeatError do nothing unless it is set.
    /// </summary>
    private bool _isWaitingForLastSeat;

    /// <summary>
    /// Calls base.OnDestroy first, then drops every handler, so the destroyed manager no longer
    /// holds the delegates or the objects they point to.
    /// </summary>
    private new void OnDestroy () {
        base.OnDestroy ();
        PlayerSitHandler = null;
        PlayerStandHandler = null;
        StartCountDownHandler = null;
        StartGameHandler = null;
        StandTableHandler = null;
        SitTableHandler = null;
        NextBiddingHandler = null;
        NextStateHandler = null;
        NextRoundHandler = null;
        StartNextRoundHandler = null;
        NextTrickHandler = null;
        NextTurnHandler = null;
        GameOverHandler = null;
        ProfileChangedHandler = null;
        LeaveTableHandler = null;
        ResetTableHandler = null;
        SpadesBrokenHandler = null;
        ReceivedGiftHandler = null;
        ItemChangedHandler = null;
        SocketStateChanged = null;
        Reconnected = null;
    }

    /// <summary>
    /// SetTable runs before any subscription, so a notification can only reach a table that has
    /// already been filled in; a null tableData leaves _table as it was.
    /// </summary>
    public void Initialize (MTable tableData) {
        SetTable (tableData);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.PlayerSit, PlayerSit);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.PlayerStand, PlayerStand);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.StartCountDown, StartCountDown);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.StartGame, StartGame);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.StandTable, StandTable);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.SitTable, SitTable);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.NextBidding, NextBidding);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.NextState, NextState);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.NextTurn, NextTurn);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.NextTrick, NextTrick);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.NextRound, NextRound);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.StartNextRound, StartNextRound);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.GameOver, GameOver);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.ResetTable, ResetTable);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.LeaveTable, LeaveTable);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.KickedFromTable, KickedFromTable);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.TurnTimedOut, TurnTimedOut);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.SpadesBroken, SpadesBroken);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.ReceivedGift, ReceivedGift);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.ItemChanged, ItemChanged);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.ProfileChanged, ProfileChanged);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.SocketDisconnected, SocketDisconnected);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.SocketConnected, SocketConnected);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.ProfileReceived, ProfileReceived);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.GoLastSeat, GoLastSeat);
        SubscribeToNotificationWithSelector (SPConstants.NotificationType.GoLastSeatError, GoLastSeatError);
    }

    #region Queries

    /// <summary>
    /// Returns the live table object, so any change a caller makes to it changes this manager's
    /// state too.
    /// </summary>
    public MTable GetTableData () {
        return _table;
    }

    public int GetTableStatus () {
        return _table.Status;
    }

    public SPConstants.GameType GetGameType () {
        return _table.GameType;
    }

    public int GetTableBet () {
        return _table.Bet;
    }

    public int GetTurn () {
        return _table.Turn;
    }

    public int GetDealer () {
        return _table.Dealer;
    }

    public int GetTrump () {
        return _table.Trump;
    }

    public int GetMaxBid () {
        return _table.MaxBid;
    }

    public long GetUpdatedAt () {
        return _table.UpdatedAt;
    }

    public List<MCard> GetUsedCards () {
        return _table.UsedCards;
    }

    /// <summary>
    /// Any seat outside 0 to 3 gives null; that is how GetMySeat's -1 turns into a null player in
    /// GetMyHand and ProfileChanged.
    /// </summary>
    public MPlayer GetPlayerData (int seat) {
        var seats = _table.TableSeats;
        switch (seat) {
            case 0:
                return seats.Seat0;
            case 1:
                return seats.Seat1;
            case 2:
                return seats.Seat2;
            case 3:
                return seats.Seat3;
            default:
                return null;
        }
    }

    // my seat index, -1 when I only watch the table
    public int GetMySeat () {
        // Checks the four seats in order and returns the first one whose player reports IsMe.
        for (var i = 0; i < 4; i++) {
            var player = GetPlayerData (i);
            if (player != null && player.IsMe ()) {
                return i;
            }
        }
        return -1;
    }

    public List<MCard> GetMyHand () {
        var me = GetPlayerData (GetMySeat ());
        return me == null ? null : me.Hand;
    }

    public bool AmIPlaying () {
        return GetMySeat () >= 0;
    }

    public bool AmIDealer () {
        // AmIPlaying is checked first so that a watcher's -1 is never compared with Dealer;
        // without it, a watcher would count as dealer whenever Dealer held -1.
        return AmIPlaying () && _table.Dealer == GetMySeat ();
    }

    public bool IsMyTurn () {
        // Requiring a started game keeps a Turn value left over from an earlier game from counting
        // as my turn.
        return IsGameStarted () && AmIPlaying () && _table.Turn == GetMySeat ();
    }

    // bidding, setting the trump or playing the cards
    public bool IsGameStarted () {
        return _table.Status == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_READY ||
            _table.Status == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_WAIT_TRUMP ||
            _table.Status == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_STARTED;
    }

    // the cards are being played
    public bool IsGameBeingPlayed () {
        return _table.Status == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_STARTED;
    }

    public bool IsTeamGame () {
        return _table.GameType == SPConstants.GameType.SpadesTeam || _table.GameType == SPConstants.GameType.AuctionTeam;
    }

    public bool IsGameTypeSpades () {
        return _table.GameType == SPConstants.GameType.Spades || _table.GameType == SPConstants.GameType.SpadesTeam;
    }

    public bool IsGameTypeAuction () {
        return _table.GameType == SPConstants.GameType.Auction || _table.GameType == SPConstants.GameType.AuctionTeam;
    }

    #endregion

    #region Table updates

    /// <summary>
    /// A null snapshot is ignored and the previous table is kept.
    /// </summary>
    private void SetTable (MTable tableData) {
        if (tableData == null) {
            return;
        }
        if (tableData.TableSeats == null) {
            // A snapshot that has no seats takes over the current seat objects, or empty seats on
            // the first call, so it never empties the seats.
            tableData.TableSeats = (_table != null && _table.TableSeats != null) ? _table.TableSeats : new MTableSeats ();
        }
        if (tableData.TrickCards == null) {
            tableData.TrickCards = new List<MCard> ();
        }
        // one place per seat
        while (tableData.TrickCards.Count < 4) {
            // For example, a snapshot with one trick card becomes [card, null, null, null], so
            // ThrowCard and CollectTrick can index the slots by seat 0 to 3; a longer list is left
            // as it is.
            tableData.TrickCards.Add (null);
        }
        if (tableData.UsedCards == null) {
            tableData.UsedCards = new List<MCard> ();
        }
        if (tableData.RoundScores == null) {
            tableData.RoundScores = new List<List<MRoundScore>> ();
        }
        _table = tableData;
    }

    /// <summary>
    /// Any seat outside 0 to 3 is ignored without an error.
    /// </summary>
    private void SetPlayerData (int seat, MPlayer player) {
        var seats = _table.TableSeats;
        switch (seat) {
            case 0:
                seats.Seat0 = player;
                break;
            case 1:
                seats.Seat1 = player;
                break;
            case 2:
                seats.Seat2 = player;
                break;
            case 3:
                seats.Seat3 = player;
                break;
        }
    }

    /// <summary>
    /// Matches by id across the four seats, so a watcher or any user who is not seated gives null.
    /// </summary>
    private MPlayer FindPlayer (string userId) {
        for (var i = 0; i < 4; i++) {
            var player = GetPlayerData (i);
            if (player != null && player.id == userId) {
                return player;
            }
        }
        return null;
    }

    private void SetItem (MProfile profile, MItem item) {
        if (profile == null || item == null) {
            return;
        }
        // An item of the Card category becomes the profile's card; an item of any other category
        // becomes its selected item.
        if (item.category == SPConstants.ItemCategory.Card) {
            profile.Card = item;
        } else {
            profile.SelectedItem = item;
        }
    }

    // the card leaves the player's hand and lies on the table in front of the seat
    private void ThrowCard (int seat, MCard card) {
        // A null card changes nothing: no hand, trick slot or used card is touched.
        if (card == null) {
            return;
        }
        var player = GetPlayerData (seat);
        if (player != null && player.Hand != null) {
            // List.Remove uses MCard's equality, so the card from the notification leaves the hand
            // only if it compares equal to the card held there.
            player.Hand.Remove (card);
        }
        // The bounds check lets a seat outside the trick slots still update the hand and UsedCards
        // without throwing.
        if (seat >= 0 && seat < _table.TrickCards.Count) {
            _table.TrickCards[seat] = card;
        }
        // Keeps each card in UsedCards at most once, even if the same card is thrown twice.
        if (!_table.UsedCards.Contains (card)) {
            _table.UsedCards.Add (card);
        }
    }

    // the trick goes to the winner's side
    private void CollectTrick (int trickWinnerSide) {
        // For example, a winner with made 2 goes to 3, all four trick slots are set to null, and
        // Trick goes from 5 to 6; an empty winner seat still clears the slots and counts the
        // trick.
        var winner = GetPlayerData (trickWinnerSide);
        if (winner != null) {
            winner.made++;
        }
        for (var i = 0; i < _table.TrickCards.Count; i++) {
            _table.TrickCards[i] = null;
        }
        _table.Trick++;
    }

    #endregion

    #region Notifications

    private void PlayerSit (Notification n) {
        // Overwrites the seat whoever sits in it now.
        var player = (MPlayer) n.Data;
        SetPlayerData (player.seat, player);
        if (PlayerSitHandler != null) {
            PlayerSitHandler (player);
        }
    }

    private void PlayerStand (Notification n) {
        var player = (MPlayer) n.Data;
        var seated = GetPlayerData (player.seat);
        // Clears the seat only if the same player is still in it, so a late stand notice cannot
        // remove someone who has sat down there since; the handler is still called either way.
        if (seated != null && seated.id == player.id) {
            SetPlayerData (player.seat, null);
        }
        if (PlayerStandHandler != null) {
            PlayerStandHandler (player);
        }
    }

    private void StartCountDown (Notification n) {
        var totalTime = (int) n.Data;
        if (StartCountDownHandler != null) {
            StartCountDownHandler (totalTime);
        }
    }

    private void StartGame (Notification n) {
        SetTable ((MTable) n.Data);
        if (StartGameHandler != null) {
            StartGameHandler ();
        }
    }

    // reply to my stand_table
    private void StandTable (Notification n) {
        // My seat is looked up before it is cleared; for a watcher nothing is cleared, but the
        // handler still runs.
        var mySeat = GetMySeat ();
        if (mySeat >= 0) {
            SetPlayerData (mySeat, null);
        }
        if (StandTableHandler != null) {
            StandTableHandler ();
        }
    }

    // reply to my sit_table: my seat
    private void SitTable (Notification n) {
        var me = (MPlayer) n.Data;
        SetPlayerData (me.seat, me);
        if (SitTableHandler != null) {
            SitTableHandler ();
        }
    }

    private void NextBidding (Notification n) {
        var data = (MNextBiddingData) n.Data;
        var bidder = GetPlayerData (data.Seat);
        if (bidder != null) {
            // An empty bidder seat skips only the bid; turn, max bid and time still change.
            bidder.bid = data.Bid;
        }
        _table.Turn = data.Turn;
        _table.MaxBid = data.MaxBid;
        _table.UpdatedAt = data.UpdatedAt;
        if (NextBiddingHandler != null) {
            NextBiddingHandler (data.Seat, data.Bid);
        }
    }

    // bidding ends (cards are played, or the auction's winner sets the trump), or the trump is set
    private void NextState (Notification n) {
        var data = (MNextStateData) n.Data;
        // The status is read before it is overwritten below, so the seat's bid is recorded only
        // when this notice ends the bidding, and not when it reports the trump being set.
        if (_table.Status == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_READY) {
            // the last bid of the bidding
            var bidder = GetPlayerData (data.Seat);
            if (bidder != null) {
                bidder.bid = data.Bid;
            }
        }
        _table.Status = (int) data.TableState;
        _table.Turn = data.Turn;
        _table.Trump = data.Trump;
        _table.MaxBid = data.MaxBid;
        _table.UpdatedAt = data.UpdatedAt;
        // Checked after the new status is stored: when the table now waits for the trump, the seat
        // whose turn it is gets MaxBid as its bid.
        if (_table.Status == SPConstants.TABLE_STATUS_TYPE.TABLE_STATUS_WAIT_TRUMP) {
            // the highest bidder sets the trump
            var trumpSetter = GetPlayerData (data.Turn);
            if (trumpSetter != null) {
                trumpSetter.bid = data.MaxBid;
            }
        }
        if (NextStateHandler != null) {
            NextStateHandler (data.Seat, data.Bid, data.AvailableCards, data.Trump);
        }
    }

    private void NextTurn (Notification n) {
        var data = (MNextTurnData) n.Data;
        // ThrowCard runs before the turn moves, so by the time the handler runs the card is out of
        // the hand and on the table.
        ThrowCard (data.Seat, data.Card);
        _table.Turn = data.Turn;
        _table.UpdatedAt = data.UpdatedAt;
        if (NextTurnHandler != null) {
            NextTurnHandler (data.Seat, data.Card, data.AvailableCards);
        }
    }

    // the last card of a trick
    private void NextTrick (Notification n) {
        var data = (MNextTrickData) n.Data;
        // The card is thrown before the trick is collected, so the last card reaches UsedCards and
        // its slot is then cleared with the others.
        ThrowCard (data.Seat, data.Card);
        CollectTrick (data.TrickWinnerSide);
        _table.Turn = data.Turn;
        _table.UpdatedAt = data.UpdatedAt;
        if (NextTrickHandler != null) {
            NextTrickHandler (data.Seat, data.Card, data.AvailableCards, data.TrickWinnerSide);
        }
    }

    // the last card of a round; the table comes with the round's scores
    private void NextRound (Notification n) {
        var data = (MNextRoundData) n.Data;
        // Throw and collect change the current table; if data.Table is null, SetTable keeps that
        // table, and otherwise the snapshot replaces it, keeping the current seat objects only
        // when the snapshot has none.
        ThrowCard (data.Seat, data.Card);
        CollectTrick (data.TrickWinnerSide);
        _table.UpdatedAt = data.UpdatedAt;
        SetTable (data.Table);
        if (NextRoundHandler != null) {
            NextRoundHandler (data.Seat, data.Card, data.AvailableCards, data.TrickWinnerSide);
        }
    }

    private void StartNextRound (Notification n) {
        SetTable ((MTable) n.Data);
        if (StartNextRoundHandler != null) {
            StartNextRoundHandler ();
        }
    }

    // the last card of the game; the table comes with the final scores
    private void GameOver (Notification n) {
        var data = (MGameOverData) n.Data;
        ThrowCard (data.Seat, data.Card);
        CollectTrick (data.TrickWinnerSide);
        // Vault and Status are set after SetTable so that they land on the table that results from
        // it.
        SetTable (data.Table);
        _table.Vault = data.Vault;
        _table.Status = (int) data.TableState;
        if (GameOverHandler != null) {
            GameOverHandler (data);
        }
    }

    private void ResetTable (Notification n) {
        SetTable ((MTable) n.Data);
        if (ResetTableHandler != null) {
            ResetTableHandler ();
        }
    }

    private void LeaveTable (Notification n) {
        if (LeaveTableHandler != null) {
            LeaveTableHandler ();
        }
    }

    // the server took me off the table: leave it as after leave_table
    private void KickedFromTable (Notification n) {
        // Shares LeaveTable's handler and leaves _table unchanged.
        if (LeaveTableHandler != null) {
            LeaveTableHandler ();
        }
    }

    // a player let the time run out; the server plays for them and sends the card with next_turn/next_trick.
    // Only the turn's clock moves here, and only while that player's turn is still the current one.
    private void TurnTimedOut (Notification n) {
        var data = (MTimeOutTurnData) n.Data;
        // A timeout for a seat whose turn has already passed is dropped, so a late notice cannot
        // move the turn back.
        if (data.Seat != _table.Turn) {
            return;
        }
        _table.Turn = data.Turn;
        _table.UpdatedAt = data.UpdatedAt;
    }

    private void SpadesBroken (Notification n) {
        _table.IsSpadesBroken = true;
        if (SpadesBrokenHandler != null) {
            SpadesBrokenHandler ();
        }
    }

    private void ReceivedGift (Notification n) {
        var data = (MReceivedGiftData) n.Data;
        var sender = data.Sender;
        // The sender may be unseated; then only the users list is updated with the new coin count.
        var senderPlayer = FindPlayer (sender.Id);
        if (senderPlayer != null) {
            senderPlayer.coin = sender.Coin;
            if (senderPlayer.profile != null) {
                senderPlayer.profile.Coin = sender.Coin;
            }
        }
        _table.UpdateCoinInUsers (sender.Id, sender.Coin);

        var receiver = FindPlayer (data.ToId);
        if (receiver != null) {
            SetItem (receiver.profile, data.Item);
        }
        // A null item leaves the receiver's profile unchanged (SetItem ignores it) and skips the
        // users list.
        if (data.Item != null) {
            _table.UpdateSelectedItemInUsers (data.ToId, data.Item);
        }
        // the gift flies to the receiver's seat: nothing to show for a receiver who is not seated
        if (receiver != null && ReceivedGiftHandler != null) {
            ReceivedGiftHandler (sender, data.ToId, data.Item);
        }
    }

    private void ItemChanged (Notification n) {
        var data = (MItemChangedData) n.Data;
        var player = FindPlayer (data.UserId);
        if (player != null) {
            SetItem (player.profile, data.Item);
        }
        if (data.Item != null) {
            _table.UpdateSelectedItemInUsers (data.UserId, data.Item);
        }
        // Unlike a gift, this handler also runs for a user who is not seated.
        if (ItemChangedHandler != null) {
            ItemChangedHandler (data.UserId, data.Item);
        }
    }

    // my profile changed (coins, VIP...)
    private void ProfileChanged (Notification n) {
        var profile = (MProfile) n.Data;
        // Only a seated me is updated here, and isVip only on that player's profile; a watcher's
        // coins change only in the users list.
        var me = GetPlayerData (GetMySeat ());
        if (me != null) {
            me.coin = profile.Coin;
            if (me.profile != null) {
                me.profile.Coin = profile.Coin;
                me.profile.isVip = profile.isVip;
            }
        }
        _table.UpdateCoinInUsers (profile.Id, profile.Coin);
        if (ProfileChangedHandler != null) {
            ProfileChangedHandler (profile);
        }
    }

    private void SocketDisconnected (Notification n) {
        _isDisconnected = true;
        // Clearing the login wait means a profile that arrives while the socket is down is not
        // taken as the re-login.
        _isWaitingForLogin = false;
        if (SocketStateChanged != null) {
            SocketStateChanged (false, ProfileViewModel.instance.myProfile);
        }
    }

    // the socket is back; the login that follows brings my profile anew
    private void SocketConnected (Notification n) {
        // A connection with no drop before it, such as the first one, is ignored.
        if (!_isDisconnected) {
            return;
        }
        _isDisconnected = false;
        _isWaitingForLogin = true;
    }

    // my profile after the login that followed a reconnection: its last seat tells whether I am still at the table
    private void ProfileReceived (Notification n) {
        if (!_isWaitingForLogin) {
            return;
        }
        _isWaitingForLogin = false;
        var profile = (MProfile) n.Data;
        // A profile without a LastSeat ends the reconnection here; with one, the GoLastSeat or
        // GoLastSeatError reply decides what happens next.
        _isWaitingForLastSeat = profile.LastSeat != null;
        // The state change is reported before Reconnected is raised.
        if (SocketStateChanged != null) {
            SocketStateChanged (true, profile);
        }
        if (Reconnected != null) {
            Reconnected ();
        }
    }

    // the reply to the go_last_seat that GameSceneController sends after a reconnection: the table is entered anew
    // as LaunchManager enters it at a start (LaunchManager observes it too once it has done so, and clears the last seat)
    private void GoLastSeat (Notification n) {
        // Both the flag and the stored LastSeat are cleared before the scene changes, so a second
        // go_last_seat reply does nothing.
        if (!_isWaitingForLastSeat || ProfileViewModel.instance.myProfile.LastSeat == null) {
            return;
        }
        _isWaitingForLastSeat = false;
        ProfileViewModel.instance.myProfile.LastSeat = null;
        var lastSeat = (MGoLastSeatData) n.Data;
        // The reply's table, the goLastSeat flag and the available cards are stored as
        // GameSceneController parameters before GotoGameScene is called.
        SceneManager.instance.SetParam (typeof (GameSceneController), "tableData", lastSeat.Table);
        SceneManager.instance.SetParam (typeof (GameSceneController), "goLastSeat", true);
        SceneManager.instance.SetParam (typeof (GameSceneController), "availableCards", lastSeat.AvailableCards);
        SceneManager.instance.GotoGameScene ();
    }

    // my seat is gone meanwhile
    private void GoLastSeatError (Notification n) {
        // Only a pending last-seat request leads to the menu; any other error notice is ignored.
        if (!_isWaitingForLastSeat) {
            return;
        }
        _isWaitingForLastSeat = false;
        SceneManager.instance.GotoMenuScene ();
    }

    #endregion
}
