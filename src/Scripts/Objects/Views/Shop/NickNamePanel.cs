/*
 * Keeps a static reference to the most recently awakened panel and returns its nickname label
 * text.
 */
using UnityEngine;
using UnityEngine.UI;
using BaseClasses;

public class NickNamePanel : MonoBehaviour
{
	public static NickNamePanel instance;

	public Text NickNameText;

	void Awake()
	{
		instance = this;
	}

	public System.Object GetData()
	{
		return NickNameText.text;
	}
}
