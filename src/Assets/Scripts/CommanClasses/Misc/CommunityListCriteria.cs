/*
 * Builds the query parameters for a community list request. Awake fills Parameters with page and
 * five filter keys. The properties turn integer filter codes into the strings stored there and
 * back again, so they can only be used after Awake has added the keys.
 */
using UnityEngine;
using System.Collections.Generic;
using BaseClasses;
using Managers;

public class CommunityListCriteria : BaseScriptableObject {

	#region Unity Methods
	public int PageIndex;
	public string SessionKey;
	public string UserId;
	public SPConstants.CommunityCriteriaSortType SortType;
	public Dictionary<string,string> Parameters;

	void Awake () 
	{
		this.SortType = SPConstants.CommunityCriteriaSortType.Login;
		this.Parameters = new Dictionary<string, string>();
		// PageIndex is copied once here; later changes to PageIndex do not update the page entry.
		this.Parameters.Add ("page", string.Empty + this.PageIndex);
		this.Parameters.Add ("gender", null);
		this.Parameters.Add ("online", null);
		this.Parameters.Add ("vip", null);
		this.Parameters.Add ("sort", null);
		this.Parameters.Add ("order", null);
	}

	void OnDestroy()
	{
        base.OnDestroy();
	}
    #endregion

    #region Properties

    public int onlineFilter
	{
		get 
		{ 
			string onlineStr = Parameters["online"];
            if(string.IsNullOrEmpty (onlineStr)) {
                return 1;
            }
            // Any stored value other than "true", including "false", reads back as 1.
            return onlineStr == "true" ? 0 : 1;
        }
		set 
		{
			// 0 stores "true"; every other value stores "false".
			Parameters["online"] = value == 0 ? "true" : "false";
		}
	}

	public int genderFilter
	{
		get 
		{ 
			string genderStr = Parameters["gender"];
            if (string.IsNullOrEmpty (genderStr)) {
                return 2;
            }
            return genderStr == "female" ? 0 : genderStr == "male" ? 1 : 2;
			
		}
		set 
		{
			// 2 clears the filter to null, 0 stores "female", and any other value, such as 1 or 5,
			// stores "male".
			Parameters["gender"] = value == 2 ? null : value == 0 ? "female" : "male" ;
		}
	}

	public int vipFilter
	{
		get 
		{ 
			string vipStr = Parameters["vip"];
			if(string.IsNullOrEmpty (vipStr)) {
                return 1;
            }
            return vipStr == "true" ? 0 : 1;
		}
		set 
		{
			Parameters["vip"] = value == 0 ? "true": "false";
		}
	}

	public int sortBy
	{
		get 
		{ 
			string sortByStr = Parameters["sort"];
			if(string.IsNullOrEmpty (sortByStr)) {
	            return 0;
	        }

            // An unset sort reads as 0, the same as "login"; "win" and any unknown string read as
            // 3.
            return sortByStr == "login" ? 0 : sortByStr == "coin" ? 1 : sortByStr == "xp" ? 2 : 3;
		}
		set 
		{
            Parameters["sort"] = value == 0 ? "login" : value == 1 ? "coin" : value == 2 ? "xp" : "win";
		}
	}
	#endregion
}
