/*
 * Groups the item tables, where each nested type's LoadData replaces its dataMaps with rows parsed
 * from JSON text. AsItem adds a language-id name and an icon name. Com and Special are such items,
 * and Effect holds reward and cost maps keyed by int.
 */
using UnityEngine;
using System.Collections.Generic;

using Utils;
using RendaLia;
namespace GameData
{
	public class Item
	{
		
		public class AsItem<T> : AsData<T> where T : AsData<T>
		{
			public int name  { get; set; }
			public string iconName   { get; set; }

			/// <summary>
			/// Resolves the name language id to text through LanguageData.
			/// </summary>
			public string Name
			{
				get {
					return LanguageData.GetContent (name);
				}
			}
		}
			
		public sealed class Com : AsItem<Com>
		{
			public static void LoadData(string textresult)
			{
				dataMaps = MIUtils.JsonParseToDic<Com> (textresult);
			}
			public int maxStack { get; set; }
			public int type{ get; set; }
			public int effectID{ get; set; }
		}

		public sealed class Effect : AsData<Effect> 
		{
			public static void LoadData(string textresult)
			{
				dataMaps = MIUtils.JsonParseToDic<Effect> (textresult);
			}
				
			public Dictionary<int, int> rewards  { get; set; }

			public Dictionary<int, int> cost  { get; set; }
		}

		public sealed class Special : AsItem<Special>
		{
		public static void LoadData(string textresult)
			{
			dataMaps = MIUtils.JsonParseToDic<Special> (textresult);
			}
		}
	}
}
