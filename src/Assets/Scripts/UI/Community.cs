/*
 * Shows a paged grid of community profiles with four profiles per table row. It loads either a
 * filtered listing or a search by the typed key, and the trimmed input text decides which one each
 * frame. Requests go through LoadDataByPage, and HandleResult or HandleResultError re-enables
 * scrolling and hides the spinner. Results are appended for later pages or replace the list on
 * page zero, and the list is then regrouped into rows for the table data source. Scrolling near
 * the bottom fetches the next page, and pulling down past a threshold reloads page zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using APIs;
using BaseClasses;
using Managers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Community : BaseMonoBehaviour, Tacticsoft.ITableViewDataSource
{

	public Tacticsoft.TableView tableView;
	public CommunityCell cellPrefab;
	public GameObject activityIndicator;
	public Image activityFillImage;
	public Image searchIcon;
	public Text inputText;
	public FilterPanel filterPanel;
	/// <summary>
	/// Holds the row lists of up to four profiles built by SetDataSource; the table reads it.
	/// </summary>
	private IList _dataSource = new ArrayList();
	/// <summary>
	/// Listing results and search results are kept in separate lists, so switching modes does not
	/// overwrite the other list.
	/// </summary>
	private List<MProfile> _rawData = new List<MProfile>();
	private List<MProfile> _rawSearchData = new List<MProfile>();

	private CommunityListCriteria _criteria;
	/// <summary>
	/// The server page size. A response with exactly this many items is taken to mean more pages
	/// may exist.
	/// </summary>
	private const int _PAGE_COUNT = 48;
	private bool _hasMorePages;

	private ScrollRect _scrollRect;
	private bool _canRefresh;

	private int _searchPageIndex;
	private bool _inSearchMode;

	private void Update()
	{
		base.Update();
		if (Input.GetKeyDown(KeyCode.Escape) && AmIOnTop())
		{
			SlideOut();
		}
		if (inputText != null)
		{
			_inSearchMode = !string.IsNullOrEmpty(GetSearchKey());
			searchIcon.enabled = string.IsNullOrEmpty(inputText.text);
		}
		if (_scrollRect != null)
		{
			// _hasMorePages is cleared before the request so the next frames do not fire duplicate
			// loads while the view stays near the bottom.
			if (_hasMorePages && _scrollRect.verticalNormalizedPosition <= 0.1f)
			{
				_hasMorePages = false;
				LoadNextPageData();
			}
			else if (_canRefresh)
			{
				// Pull-to-refresh: between -10 and -80 the indicator fills in proportion to the
				// pull. For example, -45 gives 35/90 ≈ 0.39. Pulling past -80 reloads page 0 and
				// blocks further refreshes until the response arrives.
				if (tableView.scrollY < -10f && tableView.scrollY > -80f)
				{
					activityFillImage.fillAmount = Mathf.Abs(tableView.scrollY + 10f) / 90f;
				}
				else if (tableView.scrollY  < -80f)
				{
					activityFillImage.fillAmount = 0;
					_canRefresh = false;
					LoadDataByPage(0);	
				}
				else
				{
					activityFillImage.fillAmount = 0;
				}
			}
			
		}
	}

	private void Start()
	{
		base.Start();
		tableView.dataSource = this;
		_scrollRect = tableView.GetComponent<ScrollRect>();
		// Starts two screen widths to the right and slides into place.
		transform.localPosition = new Vector3(Screen.width * 2, 0);
		LeanTween.moveLocalX(gameObject, 0, .5f).setEaseOutBack();

		// A fresh criteria object means the first load uses whatever defaults
		// CommunityListCriteria holds.
		_criteria = ScriptableObject.CreateInstance<CommunityListCriteria>();
		filterPanel.CommunityFilterHandler = CommunityFilterHandler;

		LoadDataByPage(0);
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.ShowBlackBackground, ShowBlackOverlay);
		SubscribeToNotificationWithSelector(SPConstants.NotificationType.RemoveBlackBackground, RemoveBlackOverlay);

		SceneManager.instance.AddToOpenViews(gameObject.name);
	}

	private void ShowBlackOverlay(Notification n)
	{
		GameObject blackBackgroundPrefab = (GameObject)Resources.Load("PFBlackBackground");
		GameObject blackBackground = Instantiate(blackBackgroundPrefab, transform);
		blackBackground.GetComponent<PFBlackBackground>().CG.alpha = 0f;
		LeanTween.alphaCanvas(blackBackground.GetComponent<PFBlackBackground>().CG, 1f, 0.25f);
	}

	/// <summary>
	/// Fades out each child that carries a black background and destroys it once the fade ends.
	/// </summary>
	private void RemoveBlackOverlay(Notification n)
	{
		foreach (Transform child in transform)
		{
			if (child.gameObject.GetComponent<PFBlackBackground>() != null)
			{
				LeanTween.alphaCanvas(child.gameObject.GetComponent<PFBlackBackground>().CG, 0f, 0.25f).setOnComplete(() => { Destroy(child.gameObject); });
			}
		}
	}

	/// <summary>
	/// Applying a filter clears the search text and leaves search mode, so the reload goes to the
	/// filtered listing from page 0.
	/// </summary>
	private void CommunityFilterHandler(CommunityListCriteria criteria)
	{
		_criteria = criteria;
		inputText.text = string.Empty;
		_inSearchMode = false;
		LoadDataByPage(0);
	}

	/// <summary>
	/// Linear scan that compares profiles by Id.
	/// </summary>
	private bool IsProfileFoundIn(List<MProfile> list, MProfile profile)
	{
		foreach (MProfile cProfile in list)
		{
			if (cProfile.Id == profile.Id)
				return true;
		}
		return false;
	}

	private void HandleResult(JArray data)
	{
		// Uses Unity's destroyed-object check, because the response can arrive after the view is
		// destroyed.
		if (this == null || gameObject == null)
			return;

		List<MProfile> rawData = GetRawData();

		if (data != null && data.Count > 0)
		{
			List<MProfile> profiles = new List<MProfile>();
			// Duplicates are removed by Id only within this response, not against profiles already
			// loaded.
			foreach (JObject o in data)
			{
				MProfile profile = new MProfile(o);
				if (!IsProfileFoundIn(profiles, profile))
				{
					profiles.Add(profile);
				}
			}
			if ((!_inSearchMode && _criteria.PageIndex > 0) || (_inSearchMode && _searchPageIndex > 0))
			{
				rawData.AddRange(profiles);
			}
			else
			{
				rawData.Clear();
				rawData.AddRange(profiles);
			}
		}
		else if (data != null && data.Count == 0)
		{
			rawData.Clear();
		}

		 _hasMorePages = data != null && data.Count == _PAGE_COUNT;

		SetDataSource();

		_scrollRect.movementType = ScrollRect.MovementType.Elastic;
		_scrollRect.vertical = true;
		tableView.ReloadData();
		// A first-page load scrolls back to the top.
		if ((!_inSearchMode && _criteria.PageIndex == 0) || (_inSearchMode && _searchPageIndex == 0))
		{
			_scrollRect.verticalNormalizedPosition = 1f;
		}

		// The one-second delay keeps the spinner visible briefly. Refresh is only allowed once at
		// least two rows exist.
		LeanTween.delayedCall(1f, () =>
		{
			if (this == null || gameObject == null)
				return;
			activityIndicator.SetActive(false);
			_canRefresh = _dataSource.Count >= 2;
		});
	}

	private void HandleResultError(string error)
	{
		if (this == null || gameObject == null)
			return;

		// An error changes no data, and only restores scrolling and the delayed spinner reset.
		_scrollRect.movementType = ScrollRect.MovementType.Elastic;
		_scrollRect.vertical = true;
		LeanTween.delayedCall(1f, () =>
		{
			if (this == null || gameObject == null)
				return;
			activityIndicator.SetActive(false);
			_canRefresh = _dataSource.Count >= 2;
		});
	}

	private void LoadDataByPage(int page)
	{
		activityIndicator.SetActive(true);
		// Scrolling is frozen during a request and is re-enabled by either result handler.
		_scrollRect.movementType = ScrollRect.MovementType.Clamped;
		_scrollRect.vertical = false;
		if (!_inSearchMode)
		{
			_criteria.PageIndex = page;
			HTTPAPI.instance.GetCommunity(_criteria, HandleResult, HandleResultError);
		}
		else
		{
			_searchPageIndex = page;
			HTTPAPI.instance.SearchCommunity(GetSearchKey(), _searchPageIndex, HandleResult, HandleResultError);
		}
	}

	/// <summary>
	/// Advances whichever page counter is active and loads that page.
	/// </summary>
	private void LoadNextPageData()
	{
		if (!_inSearchMode)
		{
			_criteria.PageIndex++;
		}
		else
		{
			_searchPageIndex++;
		}
		LoadDataByPage(_inSearchMode ? _searchPageIndex : _criteria.PageIndex);
	}

	private string GetSearchKey()
	{
		return inputText.text.Trim();
	}

	private List<MProfile> GetRawData()
	{
		return _inSearchMode ? _rawSearchData : _rawData;
	}

	/// <summary>
	/// Groups the active list into rows of four. The step i += 3 plus the loop's i++ moves ahead
	/// four profiles each time, so 10 profiles give rows of 4, 4 and 2.
	/// </summary>
	private void SetDataSource()
	{
		List<MProfile> rawData = GetRawData();
		_dataSource = new List<List<MProfile>>();
		for (int i = 0; i < rawData.Count; i++)
		{
			List<MProfile> row = new List<MProfile>();
			for (int j = 0; j < 4; j++)
			{
				if (i + j < rawData.Count)
				{
					row.Add(rawData[i + j]);
				}
			}
			i += 3;
			if (row.Count > 0)
			{
				_dataSource.Add(row);
			}
		}
	}

	/// <summary>
	/// Submitting non-empty text starts a search at page 0; empty text reloads the filtered listing
	/// from page 0.
	/// </summary>
	public void OnEndEditing()
	{
		string key = GetSearchKey();
		activityIndicator.SetActive(true);
		if (!string.IsNullOrEmpty(key))
		{
			_searchPageIndex = 0;
			HTTPAPI.instance.SearchCommunity(key, _searchPageIndex, HandleResult, HandleResultError);
		}
		else
		{
			_criteria.PageIndex = 0;
			HTTPAPI.instance.GetCommunity(_criteria, HandleResult, HandleResultError);
		}
	}

	public void ShowFilter()
	{
		filterPanel.Show();
		filterPanel.SetCriteria(_criteria);
	}

	public void SlideOut()
	{
		// Unregisters at once, then destroys the object when the slide-out tween ends.
		SceneManager.instance.RemoveFromOpenViews(gameObject.name);
		LeanTween.moveLocalX(gameObject, Screen.width * 2, .5f).setEaseInBack().setOnComplete(() =>
		{
			if (this == null || gameObject == null)
				return;
			Destroy(gameObject);
		});
	}

	#region DataSource

	public int GetNumberOfRowsForTableView(Tacticsoft.TableView tableView)
	{
		return _dataSource.Count;
	}

	public float GetHeightForRowInTableView(Tacticsoft.TableView tableView, int row)
	{
		// Every row has the same fixed height.
		return 550f;
	}

	public Tacticsoft.TableViewCell GetCellForRowInTableView(Tacticsoft.TableView tableView, int row)
	{
		// Reuses a pooled cell when one is available and creates one from the prefab otherwise.
		CommunityCell cell = tableView.GetReusableCell(cellPrefab.reuseIdentifier) as CommunityCell;
		if (cell == null)
		{
			cell = Instantiate<CommunityCell>(cellPrefab);
		}
		cell.SetData((List<MProfile>)_dataSource[row]);
		return cell;
	}

	#endregion

}
