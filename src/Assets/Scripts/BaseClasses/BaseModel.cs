using UnityEngine;
using Newtonsoft.Json.Linq;
using BaseClasses.Interfaces;

[System.Serializable]
public class BaseModel
{
	#region Public Methods
	public virtual void SetData(JToken data)
	{
	}
	#endregion
}
