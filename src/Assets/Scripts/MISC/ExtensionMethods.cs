/*
 * Adds helper extension methods for UI code. They cover a serialization-based deep copy, URL
 * escaping, and casing and number formatting that switch to Turkish rules when the device language
 * is Turkish. They also build relative-time text from Unix-second timestamps shifted by
 * SettingsManager.timestampDelta, plus RectTransform size and Image alpha helpers on GameObjects.
 * The size setters read the other dimension back through GetWidth or GetHeight, so setting one
 * keeps the other.
 */
using System;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using Managers;

using Object = UnityEngine.Object;

public static class ExtensionMethods
{
    /// <summary>
    /// Copies by serializing obj into memory with BinaryFormatter and reading it back, so every
    /// object reachable from obj must also be serializable. It throws if T isn't marked
    /// serializable or obj is null.
    /// </summary>
    public static T DeepCopy<T>(T obj)
    {
        if (typeof(T).IsSerializable == false)
        {
            throw new Exception("The source object must be serializable");
        }
        
        if (ReferenceEquals(obj, null))
        {
            throw new Exception("The source object must not be null");
        }
        
        T result = default(T);
        using (var memoryStream = new MemoryStream())
        {
            var binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(memoryStream, obj);
            // Rewinds the stream so Deserialize reads what was just written.
            memoryStream.Seek(0, SeekOrigin.Begin);
            result = (T)binaryFormatter.Deserialize(memoryStream);
            memoryStream.Close();
        }
        
        return result;
   }


    public static string EscapeURL(this string text){
        return WWW.EscapeURL(text).Replace("+", "%20");
    }

    public static string ToUpperTR(this string text){

        string systemLanguage = "en-US";
        if(Application.systemLanguage == SystemLanguage.Turkish){
            systemLanguage = "tr-TR";
        }
        // The culture matters for i: under tr-TR, "i".ToUpper gives the dotted capital İ, while
        // en-US gives I.
        CultureInfo ci = new CultureInfo(systemLanguage);
        return text.ToUpper(ci);
    }
	public static string ToLowerTR(this string text){
		
		string systemLanguage = "en-US";
		if(Application.systemLanguage == SystemLanguage.Turkish){
			systemLanguage = "tr-TR";
		}
		CultureInfo ci = new CultureInfo(systemLanguage);
		return text.ToLower(ci);
	}

    /// <summary>
    /// With the default of 12, a 15-character text becomes its first 12 characters plus "...", 15
    /// in all. A text of exactly 12 comes back unchanged.
    /// </summary>
    public static string Truncate(this string text, int charCount = 12)
    {
        if (text.Length > charCount)
        {
            text = text.Substring(0,charCount);
            text += "...";
        }
        return text;
    }

    public static Color ToColor(this string hexString){
        Color color;
        // Accepts HTML color strings such as "#FF0000" or "red". Anything unparsable yields black
        // rather than an error.
        if(ColorUtility.TryParseHtmlString(hexString, out color)){
            return color;
        }else{
            return Color.black;
        }
    }

    public static string FormatTR(this int number){
        string systemLanguage = "en-US";
        if(Application.systemLanguage == SystemLanguage.Turkish){
            systemLanguage = "tr-TR";
        }
        CultureInfo ci = new CultureInfo(systemLanguage);
        // N0 groups thousands with no decimals: 1234567 gives "1,234,567" under en-US and
        // "1.234.567" under tr-TR.
        return number.ToString("N0",ci);
    }
    public static string FormatTR(this long number){
        string systemLanguage = "en-US";
        if(Application.systemLanguage == SystemLanguage.Turkish){
            systemLanguage = "tr-TR";
        }
        CultureInfo ci = new CultureInfo(systemLanguage);
        return number.ToString("N0",ci);
    }

    public static string ElapsedTime(this long number){
        DateTime epoch = new DateTime(1970, 1, 1);
        var span = DateTime.Now - epoch;

        // number is Unix time in seconds, shifted by timestampDelta before it is compared with the
        // local clock. A timestamp ahead of now gives the kNow text.
        double elapsedSeconds = span.TotalSeconds - (number + SettingsManager.instance.timestampDelta);

        if (elapsedSeconds < 0) {
            return LocalizationManager.instance.GetLocalizedValue("kNow");
        }
        var ts = TimeSpan.FromSeconds(elapsedSeconds);

        string returnString = string.Empty; 
        int elapsedBlocks = 0;

        // Past 30 days, whole 30-day months are reported: 45 days gives kAMonthAgo, and 75 days
        // gives kMonthsAgo with 2. Exactly 30 days falls through to the kDaysAgo branch.
        if (ts.Days > 30) {
            int month = ts.Days / 30;
            returnString += month > 1 ? LocalizationManager.instance.GetLocalizedValue("kMonthsAgo", month) : LocalizationManager.instance.GetLocalizedValue("kAMonthAgo");
            return returnString;
        } else if (ts.Days > 0) {

            // From 3 to 30 days only the day count is returned. One or two days continue so hours
            // can be appended.
            if (ts.Days > 2) {
                returnString +=LocalizationManager.instance.GetLocalizedValue("kDaysAgo",ts.Days);
                return returnString;
            }

			elapsedBlocks++;
            returnString += LocalizationManager.instance.GetLocalizedValue(ts.Days == 1 ? "kADay":"kDays", ts.Days) + " ";
      	}
        if (ts.Hours > 0)
        {
			elapsedBlocks++;
            returnString += LocalizationManager.instance.GetLocalizedValue(ts.Hours == 1 ? "kHour" : "kHours",ts.Hours) + " ";
       	}

        // The text ends here once two parts are shown or hours exceed one. For example, 90000 s is
        // 1 day 1 hour and gives kADay, kHour and kAgo with the minutes dropped.
        if (ts.Hours > 1 || elapsedBlocks > 1) {
            returnString += " " + LocalizationManager.instance.GetLocalizedValue( "kAgo");
            return returnString;
         }

        if (ts.Minutes > 0)
        {
			elapsedBlocks++;
            returnString += LocalizationManager.instance.GetLocalizedValue(ts.Minutes == 1 ? "kMinute" : "kMinutes", ts.Minutes) + " ";
        }

        if (elapsedBlocks > 1) {
            returnString += " " + LocalizationManager.instance.GetLocalizedValue( "kAgo");
            return returnString;
        }

        // A single part of several minutes ends here, e.g. 45 minutes gives kMinutes and kAgo.
        // With one minute, the seconds are still added.
        if (ts.Minutes > 1) {
            returnString += " " + LocalizationManager.instance.GetLocalizedValue( "kAgo");
            return returnString;
        }

        if (ts.Seconds > 0)
		{
			elapsedBlocks++;
            returnString += LocalizationManager.instance.GetLocalizedValue(ts.Seconds == 1 ? "kSecond" : "kSeconds",ts.Seconds) + " ";
		}

        if (elapsedBlocks > 1) {
            returnString += " " + LocalizationManager.instance.GetLocalizedValue( "kAgo");
            return returnString;
        }
        
		// Reached only with at most one part shown, e.g. 40 seconds. With zero elapsed time, kAgo
		// follows an empty string.
		returnString += " " + LocalizationManager.instance.GetLocalizedValue( "kAgo");
        
        return returnString;
    }

    public static string ShortElapsedTime(this long number){
        DateTime epoch = new DateTime(1970, 1, 1);
        var span = DateTime.Now - epoch;
        // userTime is the shifted timestamp as a DateTime and is used only for the clock and date
        // forms below.
        DateTime userTime = epoch.AddSeconds(number + SettingsManager.instance.timestampDelta);
        double elapsedSeconds = span.TotalSeconds - (number + SettingsManager.instance.timestampDelta);
        if (elapsedSeconds < 0) {
            return "Şimdi";
        }
        var ts = TimeSpan.FromSeconds(elapsedSeconds);
        // These strings are fixed Turkish text, not looked up through LocalizationManager. Under
        // one minute gives the "now" form, under 60 minutes the floored minute count, and 60 to
        // 119 minutes the one-hour form.
        if (ts.TotalHours < 2) {
            if (ts.TotalMinutes < 1) {
                return "Şimdi";
            }
            if (ts.TotalMinutes < 60) {
                return Math.Floor(ts.TotalMinutes) + " dakika önce";
            }
            return "1 saat önce";
        }
        // From two hours up to a day, the clock time HH:mm is shown. A day or more shows the day
        // and abbreviated month under tr-TR.
        if (ts.Days == 0) {
            return userTime.ToString("HH:mm" , new CultureInfo("tr-TR"));
        }
        

        return userTime.ToString("dd.MMM" , new CultureInfo("tr-TR"));
    }

    public static void SetAlpha(this GameObject go, float alpha)
    {
        // Only a UI Image is affected, and objects without one are left as they are.
        var image = go.GetComponent<UnityEngine.UI.Image>();
        if (image != null)
        {
            var color = image.color;
            color.a = alpha;
            image.color = color;
        }

    }
    public static float GetWidth(this GameObject go)
    {
        float width = 0;
        // sizeDelta.x equals the width only when the anchors don't stretch horizontally. The
        // result is 0 when there is no RectTransform.
        var rectTransform = go.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            width = rectTransform.sizeDelta.x;
            
        }
        return width;
    }

    public static float GetHeight(this GameObject go)
    {
        float height = 10;
        var rectTransform = go.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            height = rectTransform.sizeDelta.y;
            
        }
        return height;
    }
    

    public static void SetWidth(this GameObject go, float width)
    {
        var rectTransform = go.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            // The height is read back with GetHeight so that only the width changes.
            rectTransform.sizeDelta = new Vector2(width, go.GetHeight());
        }
    }
    public static void SetHeight(this GameObject go, float height)
    {
        var rectTransform = go.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            rectTransform.sizeDelta = new Vector2(go.GetWidth(), height);
        }
    }

    public static void SetSize(this GameObject go, float width, float height)
    {
        // The width is set first, then the height. Each step reads the other dimension live, so
        // the result is width by height.
        go.SetWidth(width);
        go.SetHeight(height);
    }
}
