/*
 * Finds by reflection every non-abstract class in this assembly whose direct base is GameData<>.
 * Each table's XML is loaded through the closed generic type's static LoadXml. Progress is
 * reported after every type, including types with no file.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameData
{
    /// <summary>Loads every GameData&lt;T&gt; table from its XML file (the static fileName of T).</summary>
    public static class GameDataControler
    {
        /// <summary>progress(done, total) after each table, then done().</summary>
        public static void Init(Action<int, int> progress, Action done)
        {
            List<Type> tables = new List<Type>();
            foreach (Type type in typeof(GameDataControler).Assembly.GetTypes())
            {
                // Only direct subclasses count. A class deriving from another table class is
                // skipped, because its base is not generic.
                if (type.IsAbstract || type.BaseType == null || !type.BaseType.IsGenericType)
                    continue;
                if (type.BaseType.GetGenericTypeDefinition() == typeof(GameData<>))
                    tables.Add(type);
            }

            for (int i = 0; i < tables.Count; i++)
            {
                Type type = tables[i];
                string file = FileName(type);
                if (!string.IsNullOrEmpty(file))
                    typeof(GameData<>).MakeGenericType(type).GetMethod("LoadXml").Invoke(null, new object[] { file });
                // With three tables this reports 1/3, 2/3, then 3/3.
                if (progress != null)
                    progress(i + 1, tables.Count);
            }

            if (done != null)
                done();
        }

        static string FileName(Type type)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            FieldInfo field = type.GetField("fileName", flags);
            if (field != null)
                return field.GetValue(null) as string;
            PropertyInfo property = type.GetProperty("fileName", flags);
            // A static fileName field, public or not, wins over a property, and with neither the
            // class name is used. LanguageData's property gives LanguageData_vn by default. A null
            // or empty name skips loading.
            return property != null ? property.GetValue(null, null) as string : type.Name;
        }
    }
}
