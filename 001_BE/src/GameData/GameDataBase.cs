/*
 * Builds one typed table per data class from an XML resource. XMLParser turns the text into rows,
 * and each row becomes a new T made through its parameterless constructor, public or not. Each
 * cell is converted and written by reflection into the member of the same name. The new map is
 * swapped in only after every row is built, so readers keep the old table until then.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace GameData
{
    /// <summary>
    /// A table of game data rows read from Resources/xml/&lt;fileName&gt;.xml (see XMLParser), one T per
    /// row, by id. Values are put into T's properties or fields of the same name.
    /// </summary>
    public abstract class GameData<T> where T : GameData<T>
    {
        public int id { get; set; }

        /// <summary>
        /// The map is static on the closed generic type, so each T has its own map. LoadXml
        /// replaces it rather than clearing it.
        /// </summary>
        public static Dictionary<int, T> dataMap = new Dictionary<int, T>();

        /// <summary>Replaces dataMap with the rows of xml/&lt;file&gt;; false (map kept) when it cannot be read.</summary>
        public static bool LoadXml(string file)
        {
            TextAsset textAsset = Resources.Load(LocalConfig.Ins.XMLDATA_FOLDER + file) as TextAsset;
            if (!textAsset)
            {
                Utils.Logger.LogError("GameData.LoadXml", file, "not found");
                return false;
            }
            var xml = XMLParser.LoadXML(textAsset.text);
            if (xml == null)
                return false;
            var map = new Dictionary<int, T>();
            foreach (var row in XMLParser.LoadIntMap(xml, file))
            {
                // Passing true allows a private or protected parameterless constructor. A T
                // without one throws here, and the exception is not caught.
                T item = (T)Activator.CreateInstance(typeof(T), true);
                item.id = row.Key;
                foreach (var cell in row.Value)
                    SetValue(item, cell.Key, cell.Value);
                map.Add(row.Key, item);
            }
            dataMap = map;
            return true;
        }

        static void SetValue(T item, string name, string text)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            PropertyInfo property = typeof(T).GetProperty(name, flags);
            // Properties are looked up first, so a field is used only when no property of that
            // name exists. Cells naming an unknown member or a read-only property are ignored.
            FieldInfo field = property == null ? typeof(T).GetField(name, flags) : null;
            Type type = property != null ? property.PropertyType : field != null ? field.FieldType : null;
            if (type == null || (property != null && !property.CanWrite))
                return;
            try
            {
                object value = Convert(text, type);
                if (property != null)
                    property.SetValue(item, value, null);
                else
                    field.SetValue(item, value);
            }
            catch (Exception ex)
            {
                // A value that cannot be converted is logged and the member keeps its default. The
                // row is still added.
                Utils.Logger.LogError("GameData", typeof(T).Name, item.id, name, text, ex.Message);
            }
        }

        static object Convert(string text, Type type)
        {
            // Strings keep their surrounding spaces. Every other type is parsed from the trimmed
            // text.
            if (type == typeof(string))
                return text;
            text = text.Trim();
            // Enum text matches a member name ignoring case. Enum.Parse also accepts a numeric
            // string.
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            // Only 1 or true, in any case, read as true. 0, yes, or an empty cell give false.
            if (type == typeof(bool))
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            // An empty cell gives the type's default, such as 0 for numbers, instead of failing in
            // ChangeType.
            if (text.Length == 0)
                return Activator.CreateInstance(type);
            // The invariant culture makes 1.5 mean one and a half whatever the device locale.
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
