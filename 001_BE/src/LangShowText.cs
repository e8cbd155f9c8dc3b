/*
 * Puts the localized string for LanguageKey into a Text, taking the Text on the same object when
 * none is assigned, and refreshes it on each enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class LangShowText : MonoBehaviour
{
    public int LanguageKey = 0;
    public Text DescText; 

    protected void Awake()
    {
        GetTextObject();
    }

    void OnEnable()
    {
        if (Application.isPlaying)
        {
            LoadLang();
        }
    }

    void OnDisable()
    {
        if (Application.isPlaying)
        {
        }
    }
    public void SetLangKey(int Key)
    {
        LanguageKey = Key;
        LoadLang();
    }
    public void LoadLang()
    {
        
        // An unknown key, a missing Text or edit mode leaves the current text unchanged.
        if (Application.isPlaying && GameData.GameData<GameData.LanguageData>.dataMap.ContainsKey(LanguageKey) && DescText != null)
        {
            
            DescText.text = GameData.LanguageData.GetContent (LanguageKey);
        }

    }
    public void GetTextObject()
    {
        if(DescText == null)
        {
            DescText = this.gameObject.GetComponent<Text>();
        }
    }
}
