using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BE
{
    /// <summary>Keeps one CSV row per finished spin and writes them out when released.</summary>
    public class LogCSV : MonoBehaviour
    {
        public string fileName = "slotlog.csv";
        readonly List<string> rows = new List<string>();

        public void Add(params object[] values)
        {
            rows.Add(string.Join(",", System.Array.ConvertAll(values, v => v == null ? string.Empty : v.ToString())));
        }

        /// <summary>Appends the kept rows to the log file under persistentDataPath and clears them.</summary>
        public void Release()
        {
            if (rows.Count == 0)
            {
                return;
            }
            try
            {
                File.AppendAllLines(Path.Combine(Application.persistentDataPath, fileName), rows);
            }
            catch (IOException e)
            {
                Debug.LogWarning("LogCSV: " + e.Message);
            }
            rows.Clear();
        }
    }
}
