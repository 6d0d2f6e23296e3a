/*
 * Static helpers that turn raw server values into client enums, ints and models, and turn some
 * enums back into wire strings. The string mappers compare against fixed literals. Most fall back
 * to a default for unrecognised input, while the section and state mappers throw instead. The JSON
 * helpers treat a missing token and a JSON null alike and return a default.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;

public class SharedTransformers {
	static Dictionary<string, int> cache;

	/// <summary>
	/// Any unlisted string, null included, maps to Finished. The enum is returned as its int value.
	/// </summary>
	public static int TransformStatus(string status) {
		if (status == "not_started")
			return (int)SPConstants.TableStatus.NotStarted;
		else if (status == "inplay")
			return (int)SPConstants.TableStatus.InPlay;
		else if (status == "bidding")
			return (int)SPConstants.TableStatus.Bidding;
		else if (status == "set_trump")
			return (int)SPConstants.TableStatus.SetTrump;
		else
			return (int)SPConstants.TableStatus.Finished;
	}

	/// <summary>
	/// Unknown types fall back to Spades, so a round trip through ReverseTransformGameType turns
	/// "rummy" into "spades".
	/// </summary>
	public static SPConstants.GameType TransformGameType(string gameType) {
		if (gameType == "spades")
			return SPConstants.GameType.Spades;
		else if (gameType == "spades_team")
			return SPConstants.GameType.SpadesTeam;
		else if (gameType == "auction")
			return SPConstants.GameType.Auction;
		else if (gameType == "auction_team")
			return SPConstants.GameType.AuctionTeam;
		else
			return SPConstants.GameType.Spades;
	}

	/// <summary>
	/// Any value other than the first three yields "auction_team".
	/// </summary>
	public static string ReverseTransformGameType(SPConstants.GameType gameType) {
		if (gameType == SPConstants.GameType.Spades)
			return "spades";
		else if (gameType == SPConstants.GameType.SpadesTeam)
			return "spades_team";
		else if (gameType == SPConstants.GameType.Auction)
			return "auction";
		else
			return "auction_team";
	}

	/// <summary>
	/// Folds the literal "undefined" into null so callers need one check. Every other string passes
	/// through unchanged.
	/// </summary>
	public static string TransformString(string str) {
		if (null == str || str == "undefined")
			return null;
		else
			return str;
	}

	/// <summary>
	/// A missing token or JSON null yields returnVal. Otherwise Convert.ToInt32 converts the stored
	/// value, so the string "12" becomes 12 and a double is rounded.
	/// </summary>
	public static int TransformInt(JValue value, int returnVal = 0) {
		if (null == value)
			return returnVal;

		if (value.Type == JTokenType.Null)
			return returnVal;

		return Convert.ToInt32(value.Value);
	}

	/// <summary>
	/// A missing token or JSON null gives 0. Otherwise the stored value is cast to long.
	/// </summary>
	public static long TransformLong(JValue value) {
		if (null == value)
			return 0;

		if (value.Type == JTokenType.Null)
			return 0;

		return (long)value.Value;
	}

	public static MCard TransformCard(JObject cardData) {
		if (null == cardData)
			return null;
		return new MCard(cardData);
	}

	/// <summary>
	/// Value&lt;object&gt;() hands back the token itself, so any primitive token, such as the
	/// string "undefined" or a JSON null, is a JValue and yields null. Only objects and arrays
	/// reach SetData on a fresh instance.
	/// </summary>
	public static T TransformUndefinedToBaseModel<T>(JToken data) where T : BaseModel, new() {
		if (null == data)
			return null;
		if (data.Value<object>() is JValue)
			return null;
		T baseModel = new T();
		baseModel.SetData(data);
		return baseModel;
	}

	/// <summary>
	/// A null reference or JSON null yields default(T), for example 0 for int or null for string.
	/// Otherwise the token is converted to T.
	/// </summary>
	public static T TransformUndefined<T>(JToken data) {
		if (null == data)
			return default(T);

		if (data.Type == JTokenType.Null)
			return default(T);

		return data.Value<T>();
	}

	public static SPConstants.PlayCommandType TransformCommandType(string cmd) {
		return SPConstants.PlayCommandType.ThrowCard;
	}

	/// <summary>
	/// "undefined" and any unlisted value, null included, map to None.
	/// </summary>
	public static SPConstants.Currency TransformCurrency(string cmd) {
		switch (cmd) {
			case "coin":
				return SPConstants.Currency.Coin;
			case "gem":
				return SPConstants.Currency.Gem;
			case "iap":
				return SPConstants.Currency.IAP;
			case "undefined":
				return SPConstants.Currency.None;
			default:
				return SPConstants.Currency.None;
		}
	}

	/// <summary>
	/// Wire codes are single letters, and unknown codes default to Daily.
	/// </summary>
	public static SPConstants.VIPAmountType TransformVIPAmountType(string cmd) {
		switch (cmd) {
			case "d":
				return SPConstants.VIPAmountType.Daily;
			case "w":
				return SPConstants.VIPAmountType.Weekly;
			case "m":
				return SPConstants.VIPAmountType.Monthly;
			default:
				return SPConstants.VIPAmountType.Daily;
		}
	}

	/// <summary>
	/// An unknown or null section string throws ArgumentOutOfRangeException, so callers must pass
	/// one of the six listed values or catch the exception.
	/// </summary>
	public static SPConstants.SectionType TransformSectionType(string cmd) {
		switch (cmd) {
			case "gem":
				return SPConstants.SectionType.Gem;
			case "coin":
				return SPConstants.SectionType.Coin;
			case "vip":
				return SPConstants.SectionType.Vip;
			case "pot":
				return SPConstants.SectionType.Pot;
			case "campaign":
				return SPConstants.SectionType.Campaign;
			case "item":
				return SPConstants.SectionType.Item;
			default:
				throw new System.ArgumentOutOfRangeException("SectionType");
		}
	}

	/// <summary>
	/// Unknown categories fall back to Food rather than throwing.
	/// </summary>
	public static SPConstants.ItemCategory TransformItemCategory(string cat) {
		switch (cat) {
			case "cue":
				return SPConstants.ItemCategory.Cue;
			case "card":
				return SPConstants.ItemCategory.Card;
			case "food":
				return SPConstants.ItemCategory.Food;
			case "drink":
				return SPConstants.ItemCategory.Drink;
			case "tobacco":
				return SPConstants.ItemCategory.Tobacco;
			case "flirt":
				return SPConstants.ItemCategory.Flirt;
			case "luxury":
				return SPConstants.ItemCategory.Luxury;
			case "entertainment":
				return SPConstants.ItemCategory.Entertainment;
			case "luck":
				return SPConstants.ItemCategory.Luck;
			case "pot":
				return SPConstants.ItemCategory.Pot;
			default:
				return SPConstants.ItemCategory.Food;
		}
	}

	/// <summary>
	/// Unknown reward types count as Coin.
	/// </summary>
	public static SPConstants.PotRewardType TransformPotRewardType(string rewardType) {
		switch (rewardType) {
			case "coin":
				return SPConstants.PotRewardType.Coin;
			case "gem":
				return SPConstants.PotRewardType.Gem;
			case "item":
				return SPConstants.PotRewardType.Item;
			case "vip":
				return SPConstants.PotRewardType.VIP;
			default:
				return SPConstants.PotRewardType.Coin;
		}
	}

	/// <summary>
	/// Returns localization keys, not display text. Item and any other type give an empty string,
	/// meaning there is no description key.
	/// </summary>
	public static string ReverseLocalizedTransformPotRewardType(SPConstants.PotRewardType potRewardType) {
		if (potRewardType == SPConstants.PotRewardType.Coin)
			return ("kCoinCampDesc");
		if (potRewardType == SPConstants.PotRewardType.Gem)
			return ("kGemCampDesc");
		if (potRewardType == SPConstants.PotRewardType.VIP)
			return("kVIPCampDesc");
		return string.Empty;
	}

	/// <summary>
	/// Throws ArgumentOutOfRangeException for anything but the three listed states.
	/// </summary>
	public static SPConstants.DBStateType TransformStateType(string cmd) {
		switch (cmd) {
			case "bonus":
				return SPConstants.DBStateType.Bonus;
			case "time":
				return SPConstants.DBStateType.Time;
			case "match_count":
				return SPConstants.DBStateType.MatchCount;
			default:
				throw new System.ArgumentOutOfRangeException("SectionType");
		}
	}

	/// <summary>
	/// Unknown types become a plain message. This matches the fallback in
	/// ReverseTransformMessageType.
	/// </summary>
	public static SPConstants.MessageType TransformMessageType(string cmd) {
		switch (cmd) {
			case "message":
				return SPConstants.MessageType.Message;
			case "quick_message":
				return SPConstants.MessageType.QuickMessage;
			case "emoji":
				return SPConstants.MessageType.Emoji;
			default:
				return SPConstants.MessageType.Message;
		}
	}

	public static string ReverseTransformMessageType(SPConstants.MessageType msgType) {
		if (msgType == SPConstants.MessageType.Message)
			return "message";
		if (msgType == SPConstants.MessageType.QuickMessage)
			return "quick_message";
		if (msgType == SPConstants.MessageType.Emoji)
			return "emoji";

		return "message";
	}
}
