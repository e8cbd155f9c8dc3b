/*
 * Turns a function name and error code into display text. GetLangErrorId finds the language id of
 * a matching row, and GetDesc fetches that text from LanguageData. When no row is found, GetDesc
 * fetches the entry defaultErrorcode and passes the function and code as arguments.
 */
using System.Collections.Generic;
using System.Linq;

namespace GameData
{
    public class ErrorMaps : GameData<ErrorMaps>
    {

        public static string fileName = "ErrorMaps";
        
        private static string defaultfunction = "system";
        private static int defaultErrorcode = 65534;

        void hineMe()
        {
            Dictionary<int, NameDescData> newData = new Dictionary<int, NameDescData>();
        }

        public string function { get; set; }
        public int errorcode { get; set; }

        public int gameerrorcoce { get; set; }

        public int langdesc { get; set; }

        #region static function
        public static string GetDesc(string function, int errorcode)
        {
            int langId = GetLangErrorId(function, errorcode);
            if (langId > 0)
                return LanguageData.GetContent(langId);
            
            return LanguageData.GetContent(defaultErrorcode, new object[] {function, errorcode});
        }

        /// <summary>
        /// Function names match ignoring case, and a row under "system" with the same code is the
        /// second choice. A result of 0 means no row; GetDesc treats it like any langdesc that is
        /// not above 0.
        /// </summary>
        public static int GetLangErrorId(string function, int errorcode)
        {
            var maps = dataMap.Values.FirstOrDefault(x => x.function.ToLower() == function.ToLower() && x.errorcode == errorcode);
            if (maps != null)
                return maps.langdesc;

            maps = dataMap.Values.FirstOrDefault(x => x.function.ToLower() == defaultfunction && x.errorcode == errorcode);
            if (maps != null)
                return maps.langdesc;
            return 0;
        }
        #endregion
    }
}
