/*
 * Avatar entries with a name and URL, and a list wrapper read from the data key.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

public class MAvatar {

	#region Constructor

    public MAvatar() {
		
	}
	public MAvatar (JToken data) {
		this.name = data.Value<string>("name");
		this.url = data.Value<string>("url");
	}

	#endregion 

	#region Properties

	public string name { get; set; }

	public string url { get; set; }

	#endregion

}
public class MAvatarData 
{
	#region Public Variables
	public List<MAvatar> data { get; set; }
	#endregion

	#region Constructors
	public MAvatarData()
	{
	}

	public MAvatarData (JToken _data) {
		
		JArray _dataJT = _data.Value<JArray>("data");
		// When data is missing the list stays null rather than empty, so callers must check for
		// null.
		if(_dataJT != null)
		{
			data = new List<MAvatar>();
			for (int i = 0; i < _dataJT.Count; i++) {
				data.Add (new MAvatar(_dataJT[i]));
			}
		}
	}
	#endregion
}
