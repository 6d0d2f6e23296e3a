/*
 * Root model type whose virtual SetData does nothing unless a subclass overrides it.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

[System.Serializable]
public class BaseModel
{
	#region Public Methods
	public virtual void SetData(JToken data)
	{
	}
	#endregion
}
