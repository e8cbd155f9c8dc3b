using System;
using System.Text.RegularExpressions;

namespace GameData
{
    /// <summary>
    /// The game's texts by id for the current language, from xml/LanguageData_&lt;lang&gt;.xml.
    /// </summary>
    public class LanguageData : GameData<LanguageData>
    {
        public static class FixMessID
        {
            /// <summary>The "Notice" title of message popups.</summary>
            public const int ThongBaoId = 1999;
            /// <summary>First of the mini poker hand names, one id per hand rank.</summary>
            public const int MiniPocker = 20100;
            /// <summary>Currency names: this id plus the money unit (0 silver, 1 ruby).</summary>
            public const int MoneyName = 2100;
        }

        public static class ClientString
        {
            public const int id_20002 = 20002;
            public const int id_20003 = 20003;
            public const int id_20004 = 20004;
            public const int id_20005 = 20005;
            public const int id_20006 = 20006;
            public const int id_20007 = 20007;
            public const int id_20009 = 20009;
            public const int id_20010 = 20010;
            public const int id_20025 = 20025;
            public const int id_30000 = 30000;
            public const int id_33017 = 33017;
            public const int id_33018 = 33018;
            public const int id_33019 = 33019;
            public const int id_33020 = 33020;
            public const int id_33021 = 33021;
            public const int id_65535 = 65535;
        }

        static string language = "vn";

        public static string fileName
        {
            get { return "LanguageData_" + language; }
        }

        public string content { get; set; }

        /// <summary>The language the next GameDataControler.Init loads.</summary>
        public static string Language
        {
            get { return language; }
            set { language = string.IsNullOrEmpty(value) ? "vn" : value; }
        }

        /// <summary>Loads the texts of lang now; on failure the current language and texts stay.</summary>
        public static void SetLanguage(string lang, Action<bool> callback)
        {
            bool ok = LoadXml("LanguageData_" + lang);
            if (ok)
                language = lang;
            if (callback != null)
                callback(ok);
        }

        /// <summary>The text of langId, formatted with args when given; empty when the id is unknown.</summary>
        public static string GetContent(int langId, params object[] args)
        {
            LanguageData data;
            if (!dataMap.TryGetValue(langId, out data) || data.content == null)
                return string.Empty;
            if (args == null || args.Length == 0)
                return data.content;
            try
            {
                return string.Format(data.content, args);
            }
            catch (FormatException)
            {
                return data.content;
            }
        }

        /// <summary>The currency name for a money unit.</summary>
        public static string GetMoney(byte unit)
        {
            return GetContent(FixMessID.MoneyName + unit);
        }

        /// <summary>Turns [RRGGBB]text[-] colour marks into rich-text colour tags.</summary>
        public static string FormatColor(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            text = Regex.Replace(text, "\\[([0-9A-Fa-f]{6})\\]", "<color=#$1>");
            return text.Replace("[-]", "</color>");
        }
    }
}
