/*
 * Loads a flat JSON object of key-to-text pairs from a Resources text asset into a dictionary and
 * answers lookups from it, giving a fixed placeholder text for unknown keys. Either lookup method
 * loads lng_eng first when nothing has been loaded yet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BaseClasses;
using Newtonsoft.Json;
using Managers;
using System.Linq;
using Wizcorp.Utils.Logger;

public class LocalizationManager : Singleton<LocalizationManager>
{
    private Dictionary<string, string> localizedText;
    private bool isReady;

    private string missingTextString = "Localized text not found";

    private LocalizationManager()
    {
    }

    private void Awake()
    {
        base.Awake();
    }


    public void LoadLocalizedText(string fileName)
    {
        // A fresh dictionary is made on each call, so loading another file drops every key from
        // the previous one.
        localizedText = new Dictionary<string, string>();
        string json = Resources.Load<TextAsset>(fileName).text;
        
        var localizations = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
        foreach (KeyValuePair<string, string> pair in localizations)
        {
            localizedText.Add(pair.Key, pair.Value);
        }

        // Set only after parsing and copying have both finished.
        isReady = true;
    }
    

    public string GetLocalizedValue(string key)
    {
        if (localizedText == null)
        {       
            this.LoadLocalizedText("lng_eng");
        }
        string result = missingTextString;
        if (localizedText.ContainsKey(key))
        {
            result = localizedText[key];
        }

        return result;
    }
    
    public string GetLocalizedValue(string key, params object[] list)
    {
        if (localizedText == null)
        {
            this.LoadLocalizedText("lng_eng");
        }

        string result;
        
        if (localizedText.ContainsKey(key))
        {
            result = localizedText[key];
            for (int i = 0; i < list.Count(); i++)      
            {
                // Each {i} is replaced by the i-th argument, e.g. "Score {0}/{1}" with 3 and 5
                // gives "Score 3/5"; placeholders past the argument count stay as written.
                result = result.Replace("{" + i + "}", list[i].ToString());
            }   
        }
        else
        {
            result = missingTextString;
        }

        return result;
    }
    

    public bool GetIsReady()
    {
        return isReady;
    }
}
