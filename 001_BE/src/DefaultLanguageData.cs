/*
 * Loads one language's default texts from the XML resource "xml/DefaultLanguage_" plus the
 * language into the static dataMap, where GetContent looks them up by id and formats them. Init
 * must run before GetContent, which returns empty strings for ids not loaded.
 */
using System.Collections.Generic;
using System.Security;
using RendaLia;
using UnityEngine;


public class DefaultLanguageData {
	public DefaultLanguageData() {
		content = string.Empty;
	}

	public int id { get; set; }
	public string content { get; set; }

    /// <summary>
    /// Filled only by Init. Ids must be unique and Init must run once, since Dictionary.Add throws
    /// on a key already present.
    /// </summary>
    public static Dictionary<int, DefaultLanguageData> dataMap = new Dictionary<int, DefaultLanguageData>();

    public static void Init(string language)
    {
        TextAsset textAsset = (Resources.Load("xml/DefaultLanguage_" + language)) as TextAsset;
        if (textAsset)
        {

            SecurityElement xmlDoc = XMLParser.LoadXML(textAsset.text);
            if (xmlDoc != null)
            {
                Dictionary<int, Dictionary<string, string>> cfgData = XMLParser.LoadIntMap(xmlDoc, "DefaultLanguage");

                foreach (KeyValuePair<int, Dictionary<string, string>> row in cfgData)
                {
                    DefaultLanguageData newdata = new DefaultLanguageData();
                    newdata.id = row.Key;
                    newdata.content = row.Value["content"];
                    dataMap.Add(row.Key, newdata);
                }
            }
        }

    }

    /// <summary>
    /// Unknown ids give an empty string. args fill placeholders: content "Lv {0}" with args {5}
    /// gives "Lv 5".
    /// </summary>
    public static string GetContent(int langId, object[] args = null)
    {
        string content = string.Empty;
        if (dataMap.ContainsKey(langId))
        {
            content = dataMap[langId].content;
            if (args != null)
                content = string.Format(content, args);
        }
        return content;
    }
}
