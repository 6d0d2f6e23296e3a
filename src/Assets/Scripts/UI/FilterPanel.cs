/*
 * Edits community list filters in four toggle groups, where the toggle at index i is on exactly
 * when the group's value is i. SetCriteria loads a CommunityListCriteria and must run before
 * Apply. Apply writes the chosen values back into that same object, hides the panel and passes the
 * object to CommunityFilterHandler. Show and Hide slide the panel vertically and register it with
 * SceneManager's open views, so Escape closes it only when it is on top.
 */
using System.Collections.Generic;
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FilterPanel : BaseMonoBehaviour
{

	public List<Toggle> onlineToggles;
	public List<Toggle> genderToggles;
	public List<Toggle> vipToggles;
	public List<Toggle> sortToggles;

	public UnityAction<CommunityListCriteria> CommunityFilterHandler;

	private CommunityListCriteria _criteria;
	private int _online;
	private int _gender;
	private int _vip;
	private int _sortBy;
	/// <summary>
	/// True from Show until Hide; read by Awake and by the slide-out callback.
	/// </summary>
	private bool _isShown;

	private void Awake()
	{
		base.Awake();
		// Show sets the flag before SetActive(true), so an Awake triggered by that first
		// activation leaves the panel visible.
		if (!_isShown)
			gameObject.SetActive(false);
	}

	private void Update()
	{
		base.Update();
		if (Input.GetKeyDown(KeyCode.Escape) && AmIOnTop())
		{
			Hide();
		}
	}

	public void Show()
	{
		_isShown = true;
		gameObject.SetActive(true);
		transform.SetAsLastSibling();
		// Starts one and a half screen heights up and eases to the center in half a second.
		transform.localPosition = new Vector3(0, Screen.height * 1.5f);
		LeanTween.moveLocalY(gameObject, 0, .5f).setEaseOutBack();

		SceneManager.instance.AddToOpenViews(gameObject.name);
	}

	public void SetCriteria(CommunityListCriteria criteria)
	{
		_criteria = criteria;
		SetOnlineFilter(criteria.onlineFilter);
		SetGenderFilter(criteria.genderFilter);
		SetVipFilter(criteria.vipFilter);
		SetSortBy(criteria.sortBy);
	}

	public void SetOnlineFilter(int value)
	{
		_online = value;
		UpdateToggles(onlineToggles, value);
	}

	public void SetGenderFilter(int value)
	{
		_gender = value;
		UpdateToggles(genderToggles, value);
	}

	public void SetVipFilter(int value)
	{
		_vip = value;
		UpdateToggles(vipToggles, value);
	}

	public void SetSortBy(int value)
	{
		_sortBy = value;
		UpdateToggles(sortToggles, value);
	}

	public void Apply()
	{
		// a filter left as it was stays unset, so that it is not sent
		if (_criteria.onlineFilter != _online)
			_criteria.onlineFilter = _online;
		if (_criteria.genderFilter != _gender)
			_criteria.genderFilter = _gender;
		if (_criteria.vipFilter != _vip)
			_criteria.vipFilter = _vip;
		if (_criteria.sortBy != _sortBy)
			_criteria.sortBy = _sortBy;

		Hide();

		if (CommunityFilterHandler != null)
		{
			CommunityFilterHandler(_criteria);
		}
	}

	public void Hide()
	{
		_isShown = false;
		SceneManager.instance.RemoveFromOpenViews(gameObject.name);
		LeanTween.moveLocalY(gameObject, Screen.height * 1.5f, .3f).setEaseInBack().setOnComplete(() =>
		{
			// A Show during the slide-out sets the flag again, so the panel is not deactivated
			// under it.
			if (this == null || gameObject == null || _isShown)
				return;
			gameObject.SetActive(false);
		});
	}

	private void UpdateToggles(List<Toggle> toggles, int value)
	{
		for (int i = 0; i < toggles.Count; i++)
		{
			// A value outside the list, such as -1, turns every toggle in the group off.
			toggles[i].isOn = i == value;
		}
	}
}
