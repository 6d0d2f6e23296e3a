/*
 * MItem holds one shop or inventory item: id, title, price and currency, category, expiry, upgrade
 * and wear flags, counts, level, image URL and VIP and new markers. The parameterless constructor
 * fills fixed sample values. The token constructor and SetData both call the same Map routine, so
 * a reused instance is overwritten field by field from a new payload.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

[System.Serializable]
public class MItem : BaseModel {
	/// <summary>
	/// Sets sample values only; counts, level, upgrade cost, imgUrl and the remaining flags keep
	/// their defaults of 0, null or false.
	/// </summary>
	public MItem () {
		id = 1;
		title = "TESt";
		costType = SPConstants.Currency.Coin;
		cost = 100;
		category = SPConstants.ItemCategory.Empty;
		expirable = false;
		upgradeable = false;
		wearable = false;
	}

	public MItem (JToken itemDataJT) {
		Map (itemDataJT);
	}

	public int id
	{
		get;
		set;
	}
	public string title
	{
		get;
		set;
	}
	public SPConstants.Currency costType
	{
		get;
		set;
	}
	public int cost
	{
		get;
		set;
	}
	public SPConstants.ItemCategory category
	{
		get;
		set;
	}
	public bool expirable
	{
		get;
		set;
	}
	public bool upgradeable
	{
		get;
		set;
	}
	public bool wearable
	{
		get;
		set;
	}
	public int expireCount
	{
		get;
		set;
	}
	public int remainingCount
	{
		get;
		set;
	}
	public int requiredCount
	{
		get;
		set;
	}
	public int itemCount
	{
		get;
		set;
	}
	public int itemLevel
	{
		get;
		set;
	}
	public string imgUrl
	{
		get;
		set;
	}
	public bool isEquipped
	{
		get;
		set;
	}
	public SPConstants.Currency upgradeCostType
	{
		get;
		set;
	}
	public int upgradeCost
	{
		get;
		set;
	}
	public bool isPresentable
	{
		get;
		set;
	}
	public bool isNew
	{
		get;
		set;
	}
	public bool isVip
	{
		get;
		set;
	}
	public override void SetData (JToken itemDataJT) {
		Map (itemDataJT);
	}

	/// <summary>
	/// Every property except isEquipped is read here, so on SetData isEquipped keeps whatever value
	/// it already had.
	/// </summary>
	void Map (JToken itemDataJT) {
		id = itemDataJT.Value<int>("id");
		title = itemDataJT.Value<string>("title");
		// Currency and category arrive as strings and are turned into enums by SharedTransformers;
		// upgrade_cost_type goes through the same currency transform.
		costType = SharedTransformers.TransformCurrency(itemDataJT.Value<string>("cost_type"));
		// Fields read through TransformUndefined hand it the raw token rather than a typed value,
		// while expirable, upgradeable, wearable and is_vip are read directly as bool.
		cost = SharedTransformers.TransformUndefined<int>(itemDataJT.Value<JToken>("cost"));
		category = SharedTransformers.TransformItemCategory(itemDataJT.Value<string>("category_type"));
		expirable = itemDataJT.Value<bool>("expirable");
		upgradeable = itemDataJT.Value<bool>("upgradeable");
		wearable = itemDataJT.Value<bool>("wearable");
		expireCount = SharedTransformers.TransformUndefined<int>(itemDataJT.Value<JToken>("expire_count"));
		remainingCount = SharedTransformers.TransformUndefined<int>(itemDataJT.Value<JToken>("remaining_count"));
		requiredCount = SharedTransformers.TransformUndefined<int>(itemDataJT.Value<JToken>("required_count"));
		itemCount = SharedTransformers.TransformUndefined<int>(itemDataJT.Value<JToken>("item_count"));
		itemLevel = SharedTransformers.TransformUndefined<int>(itemDataJT.Value<JToken>("item_level"));
		imgUrl = itemDataJT.Value<string>("img_url");
		upgradeCostType = SharedTransformers.TransformCurrency(itemDataJT.Value<string>("upgrade_cost_type"));
		upgradeCost = SharedTransformers.TransformUndefined<int>(itemDataJT.Value<JToken>("upgrade_cost"));
		isPresentable = SharedTransformers.TransformUndefined<bool>(itemDataJT.Value<JToken>("is_presentable"));
		isNew = SharedTransformers.TransformUndefined<bool>(itemDataJT.Value<JToken>("is_new"));
		isVip = itemDataJT.Value<bool>("is_vip");
	}
}
