namespace GameData
{
    /// <summary>
    /// Display texts keyed by a name such as a scene name: desc is the shown name, loading the line
    /// shown while that scene loads. From xml/NameDescData.xml.
    /// </summary>
    public class NameDescData : GameData<NameDescData>
    {
        public static string fileName = "NameDescData";

        public string name { get; set; }
        public string desc { get; set; }
        public string loading { get; set; }

        static NameDescData Find(string key)
        {
            foreach (var data in dataMap.Values)
                if (string.Equals(data.name, key, System.StringComparison.OrdinalIgnoreCase))
                    return data;
            return null;
        }

        /// <summary>The display name of key, or key itself when it has no row.</summary>
        public static string GetDesc(string key)
        {
            var data = Find(key);
            return data != null && !string.IsNullOrEmpty(data.desc) ? data.desc : key;
        }

        /// <summary>The loading line for a scene, or empty.</summary>
        public static string GetLoadingDesc(string sceneName)
        {
            var data = Find(sceneName);
            return data != null && data.loading != null ? data.loading : string.Empty;
        }
    }
}
