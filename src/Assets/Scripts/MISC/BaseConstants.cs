/*
 * Holds the game's shared constants and enums as nested types of SPConstants, so callers write
 * names such as SPConstants.GameType. The SpadesPlusPlus.SPConstants subclass makes the same
 * nested types reachable from that namespace. The table status integers are derived from
 * TableStatus so the two stay in step. Many enums rely on position for their values, so their
 * order matters wherever values are cast to or from int.
 */
using UnityEngine;

public class SPConstants
{
    /// <summary>
    ///  Defines the External IP addresses for Test and Production Environments.
    /// </summary>

    public const string testHost = "203.0.113.10";
    public const string prodHost = "sp-api.example";
    public const string OSMPort = "7979";

    /// <summary>
    /// A const is copied into each caller at compile time, so changing it means rebuilding the code
    /// that reads it.
    /// </summary>
    public const bool isProduction = true;

    public enum StoreType{
        Android,
        IOs,
        Facebook
    }
    public enum GameType{
        /// <summary>
        /// Spades is 0, Auction 1, SpadesTeam 2 and AuctionTeam 3.
        /// </summary>
        Spades,Auction,SpadesTeam,AuctionTeam
    }
    public enum PlayerLocation{
        North,West,South,East,Me
    }
    public enum TableState{
        NotStarted,Bidding,SetTrump,InPlay,Ended
    }
    // the status numbers SharedTransformers.TransformStatus gives a table (same order as TableState)
    public enum TableStatus{
        /// <summary>
        /// Finished shares the value 4 with TableState.Ended, so casting between the two enums maps
        /// members by position.
        /// </summary>
        NotStarted,Bidding,SetTrump,InPlay,Finished
    }
    // MTable.Status values as the game scene compares them
    public static class TABLE_STATUS_TYPE{
        /// <summary>
        /// Each constant is the ordinal of a TableStatus member, e.g. TABLE_STATUS_WAIT_TRUMP is 2
        /// and TABLE_STATUS_FINISHED is 4. Reordering TableStatus changes these numbers.
        /// </summary>
        public const int TABLE_STATUS_EMPTY = (int)TableStatus.NotStarted;
        public const int TABLE_STATUS_READY = (int)TableStatus.Bidding;
        public const int TABLE_STATUS_WAIT_TRUMP = (int)TableStatus.SetTrump;
        public const int TABLE_STATUS_STARTED = (int)TableStatus.InPlay;
        public const int TABLE_STATUS_FINISHED = (int)TableStatus.Finished;
    }
    public enum TurnState{
        None,CardDraw,CardThrow
    }
    public enum AudioType{
        AudioCardDrawn,AudioCardThrown,AudioEndGame
    }
    public enum LoginType{
        NotLoggedIn,Guest,Facebook
    }
    public enum PrebiddingType{
        /// <summary>
        /// These two have explicit values, so default(PrebiddingType), which is 0, names no member.
        /// </summary>
        BlindNil=14, SeeCards=15
    }
    public enum CardType{
        /// <summary>
        /// Suits start at 1, so an uninitialized CardType (0) matches no suit.
        /// </summary>
        Clubs=1, Diamonds=2, Hearts=3, Spades=4
    }
    public enum DialogType{
        Info,Question,Warning,Error
    }
    public enum ProfileType{
        VIP,NORMAL
    }
    public enum FBWallPostType{
        GameWon, PotWon, ItemUpgraded, PotRewardWon, PotOpened, LevelUp, LeaderboardReward
    }
    public enum PotRewardType{
        /// <summary>
        /// Gem is 0, Coin 1, Item 2 and VIP 3.
        /// </summary>
        Gem=0,Coin,Item,VIP
    }
    public enum PotType{
        /// <summary>
        /// NA is -1, so L1, L2 and L3 take 0, 1 and 2, and default(PotType) is L1, not NA.
        /// </summary>
        NA=-1,L1, L2, L3
    }
    public enum ItemCategory{
        /// <summary>
        /// Empty is 0, so a default ItemCategory reads as Empty.
        /// </summary>
        Empty=0,Gifts=1,Cue=2,Card=3,Food=4,Drink=5,Tobacco=6,Flirt=7,Luxury=8,Entertainment=9,Luck=10, Pot=11, Set=12
    }
    public enum ChatMode{
        Read, Write
    }
    public enum ChatLogType{
        UserMessage,SystemMessage,UserJoin,UserLeft, Emoji, Gift
    }
    public enum SectionType{
        /// <summary>
        /// None comes last (6), so a default SectionType is Coin.
        /// </summary>
        Coin,Gem,Vip,Pot,Campaign, Item, None
    }
    public enum CommunityCriteriaSortType{
        /// <summary>
        /// Default is -1, so Login starts at 0, Coin is 1 and Win is 4.
        /// </summary>
        Default=-1, Login, Coin, Level, TotalMatch, Win
    }
    public enum Currency{
        /// <summary>
        /// Money is an alias of IAP and both are 0, so the two compare equal and converting 0 to a
        /// name may give either. Gem is 1, Coin 2 and None 3.
        /// </summary>
        IAP, Gem, Coin, None, Money = IAP
    }
    public enum VIPAmountType{
        Daily,Weekly,Monthly
    }
    public enum MessageType{
        /// <summary>
        /// Text and Normal alias Message (0), so QuickMessage is 1 and Emoji 2.
        /// </summary>
        Message, QuickMessage, Emoji, Text = Message, Normal = Message
    }
    public enum GameChatPanelState{
        TableChat,PrivateChatSessions, Spectators, PrivateChatMessages
    }
    public enum PlayCommandType{
        ThrowCard
    }
    public enum InfoMessageType
	{
		InsufficientCoin, InsufficientGem, ConnectionError, Invitation, Welcome, RemoteNotification ,AvatarUploadError, AvatarUploadSuccess, ChangeNickNameSuccess, ChangeNickNameError, ChangePrivacySuccess, ChangePrivacyError, InGameWarning, FBFriendsError,
        ClaimErrorMessage, PrivateChatError, SendVipGiftError,VideoLoaded,VideoNotLoaded
	};
    
    /// <summary>
    /// A separate three-level severity list, distinct from InfoMessageType above.
    /// </summary>
    public enum InfoMessageTypes
    {
        Info,
        Success,
        Error
    }

    public enum EmojiType
	{
		Laugh, Cry, Asleep, Angry, Congratulate, Satan
	}

    public enum DBStateType{
        Bonus,Time,MatchCount
    }

    public enum DialogSize
    {
        Small,Medium,Big
    }
    
    public enum DialogAnimatonSide
    {
        FromLeft, FromRight, FromTop, FromBottom 
    }

    /// <summary>
    /// Members take their values from their position, so inserting one renumbers every member after
    /// it. Any code that stores or compares these as integers would then see different events.
    /// </summary>
    public enum NotificationType{
        ApplicationDidFinishLaunching,
        ApplicationDidBecomeActive,
        ApplicationDidEnterBackground,        
        UpdateRequired,
        ReachibilityChanged,
        SocketConnected,
        SocketDisconnected,
        LoggedIn,
        LoginError,
        LoginBanned,
        LoggedOut,
        MultipleConnections,
        GuestCanTransformOk,
        GuestCanTransformError,
        GuestTransformFbOk,
        GuestTransformFbError,
        ConfigError,
        ProfileReceived,

        ProfileChanged,
        IAPurchase,
        IAPExistingPurchase,
        IAPurchaseFailed,
        StorePurchase,
        StorePurchaseFailed,

        AssetBundleLoaded,
        AssetBundleLoadError,
        
        ProfileSettingsRecieved,
        ProfileExtraReceived,
        ProfileBlockedReceived,

        ShowBannedAlert,

        LobbyReceived,

        GoToTable,
        GoToTableError,

        QuickPlayRecieved,
        QuickPlayRecievedError,

        PlayerSit,
        PlayerStand,
        StartCountDown,

        StartGame,
        StandTable,
        SitTable,

        NextState,
        NextBidding,
        NextTurn,
        NextRound,
        StartNextRound,
        NextTrick,
        GameOver,
        ResetTable,
        GoLastSeat,
        GoLastSeatError,

        TurnTimedOut,
        KickedFromTable,
        LeaveTable,

        CardUsed,
        SpadesBroken,
        TrumpSet,
        
        TableMsgReceived,
        TableChatMsgs,
        TableChatMsgSent,

        EmojiSent,
        ChatMessageReceived,
        ChatSessionDeleted,
        
        UserUnblocked,
        UserBlocked,
        SendChatMessageError,
        ChatMesssageSent,

        ChatMessagesReceived,
        ChatSessionInfoReceived,
        ChatSessionsReceived,
        PlayerJoined,
        PlayerLeft,

        FriendsDataReceived,
        FriendRequestsReceived,
        
        FriendRequestReceived,
        FriendRequestSent,
        FriendRequestAccepted,
        FriendRequestRejected,
        FriendRemoved,
        FriendLoggedIn,
        FriendsNeedAttention,
        InvitedFriendsReceived,
        GetPrivateMessages,

        FriendManagerReady,
        FriendsDataUpdated,
        
		ShopDataReady,

		ShowNewMessageIndicator,
		HideNewMessageIndicator,

        LeaderboardDataReceived,
        LeaderboardError,

        Top100Received,
        FriendsLeaderboardReceived,

		ReceivedGift,
		ItemChanged,
		ItemSelected,
		SendGiftResult,
		SendGiftError,
        
        ConvertGemDataReceived,
       
		UserReported, 
		UserReportErr,
        
        BannerRewardClaimed,
        
        TableInviteListReceived,
        InviteTableOk,
        
        AvatarChanged,
        SetNickNameRecieved,
        PrivacyStatusRecieved,

        SevenDaysBonusRecieved,
        SevenDaysBonusClaimResult,
        
		ShowBlackBackground,
		RemoveBlackBackground,
        
        NewTableMessageReceived,
        
        InviteFriendsResultReceived,
        InviteFriendsRewardceived,

        FriendCenterClosed,
        InviteTableReceived,
    }

    public enum ReportType
    {
        /// <summary>
        /// Default is -1 and Chat restarts at 1, so 0 names no member and Avatar through Cheat run
        /// from 2 to 5.
        /// </summary>
        Default=-1,
		Chat=1,
		Avatar,
		Nickname,
		Other,
		Cheat
	}
	public enum FeedbackType{
		/// <summary>
		/// None comes last (3), so default(FeedbackType) is Info, not None.
		/// </summary>
		Info,Negative,Positive,None
	}
}

namespace SpadesPlusPlus
{
    // the name ShopManager gives the constants
    public class SPConstants : global::SPConstants { }
}
