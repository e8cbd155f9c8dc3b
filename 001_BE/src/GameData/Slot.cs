/*
 * Holds slot machine configuration: services, machines, slots, symbols, paylines, spin data and
 * symbol sets, each read from JSON by its own LoadData. A Machine gets its SlotInfo rows by
 * machineID, and each SlotInfo gets its enabled Services by slotID. Linking happens for all
 * machines at once in Machine.Init, or for one scene in GetItem(string); both cache the machine in
 * infoDic by lowercased scene name. The SlotInfo and Service tables must therefore be loaded
 * first, and GetItem(int), ServicesCount and ContentService read only slots already linked. Symbol
 * and line lookups turn a machine's id lists into rows or positions.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using RendaLia;
using KBEngine;

namespace GameData
{
	public class Slot
	{
		public sealed class Service : Services<Service> 
		{
			public static void LoadData(string textresult)
			{
				dataMaps = MIUtils.JsonParseToDic<Service> (textresult);
			}

			public int slotID { get; set; }
			public long jackpotInit { get; set; }
			public int spinID { get; set; }
			public List<int> itemList  { get; set; }
			public List<int> noticePage  { get; set; }
			public int noticeBoard{ get; set; }
			public Dictionary<int,int> itemReward { get; set; }

			/// <summary>
			/// Returns the itemList entry that comes earliest in itemList among the item ids held
			/// in itemBags; the counts in itemBags are ignored. For example, itemList [7,9,4] with
			/// bags {4,9} gives 9. The start value 1000 stands for no match, and it gives 0 only
			/// while itemList has at most 1000 entries.
			/// </summary>
			public int GetNextItemID(Dictionary<int,int> itemBags)
			{
				if (itemBags.Count == 0)
					return 0;
				
				int index = 1000;
				foreach (KeyValuePair<int,int> item in itemBags) 
				{
					int idx = itemList.FindIndex(x => x == item.Key);
					if (idx > -1 && idx < index) 
					{
						index  = idx;
					}
				}
				if (itemList.Count > index)
					return itemList [index];
				return 0;
			}
			/// <summary>
			/// True when page is one of noticePage. isBoard compares against the single noticeBoard
			/// value.
			/// </summary>
			public bool IsPage(int page)
			{
				foreach (var p in noticePage) 
				{
					if (p == page)
						return true;
				}
				return false;
			}
			public bool isBoard(int page)
			{
				return noticeBoard == page;
			}
		}
 
	// dat theo slot id
		public sealed class Machine : AsData<Machine>
		{
			/// <summary>
			/// Empty after LoadData. Init or GetItem(string) fills it from the SlotInfo table.
			/// </summary>
			public List<SlotInfo> Slots = new List<SlotInfo>();
			public static void LoadData(string textresult)
			{
				dataMaps = MIUtils.JsonParseToDic<Machine> (textresult);
			}

			public string name { get; set; }
			public string sceneName { get; set; }
			//1: normal 2 mini poker
			public int machineType  { get; set; }
			public List<int> lines  { get; set; }
			public List<int> symbols   { get; set; }
			public List<int> view { get; set; }
			//dem tat ca dich vu cua moi man choi
			public int ServicesCount
			{
				get
				{
					int count = 0;
					foreach (var item in Slots) 
					{
						count += item.Services.Count;
					}
					return count;
				}
			}
			public MACHINETYPE MachineType
			{
				get {
					return (MACHINETYPE)machineType;
				}
			}

			public enum MACHINETYPE
			{
				NONE = 0,
				NORMAL = 1,
				MINIPOKER = 2,
			}
			/// <summary>
			/// True if any linked slot has a service with this id.
			/// </summary>
			public bool ContentService(int serviceId)
			{
				foreach (var slot in Slots) 
				{
					var find = slot.Services.Find (x => x.id == serviceId);
					if( find != null )
						return true;
				}
				return false;
			}

			/// <summary>
			/// Searches only Slots already linked, so before Init or GetItem(string) every slot id
			/// gives null.
			/// </summary>
			public static Machine GetItem(int slotId)
			{
				foreach (var item in dataMaps.Values) 
				{
					var find = item.Slots.Find (x => x.id == slotId);
					if (find != null)
						return item;
				}
				return null;
			}

			/// <summary>
			/// Cache from lowercased scene name to linked machine, shared by Init and
			/// GetItem(string).
			/// </summary>
			static Dictionary<string,Machine> infoDic = new Dictionary<string, Machine> ();
			/// <summary>
			/// Links each machine to its SlotInfo rows, and each slot to its enabled services,
			/// keyed by the lowercased sceneName. A scene already in infoDic is skipped so its slots are not added
			/// twice. Slots that already have services are not filled again, because SlotInfo rows
			/// are shared data.
			/// </summary>
			public static void Init()
			{
				foreach (var item in dataMaps.Values) 
				{
					if (infoDic.ContainsKey(item.sceneName.ToLower ()))
						continue;
					foreach (var slot in AsData<SlotInfo>.dataMaps) 
					{
						if (slot.Value.machineID == item.id) 
						{
							item.Slots.Add (slot.Value);

							if (slot.Value.Services.Count == 0) 
							{
								foreach (var sv in Service.dataMaps) 
								{
									if (sv.Value.slotID == slot.Value.id && sv.Value.enable == 1) 
										slot.Value.Services.Add (sv.Value);
								}
							}
						}
					}
					// The key is the lowercased sceneName, the key GetItem(string) looks up.
					infoDic.Add (item.sceneName.ToLower (), item);
				}
			}

			/// <summary>
			/// A cached machine returns at once. Otherwise the first machine whose trimmed,
			/// lowercased sceneName matches is linked as in Init and cached under the lowercased
			/// argument. A scene with no machine is not cached, so each such call scans dataMaps
			/// again and returns null.
			/// </summary>
			public static Machine GetItem(string sceneName)
			{
				sceneName = sceneName.ToLower ();
				Machine info = null;
				if (infoDic.ContainsKey(sceneName) ) 
				{
					return infoDic [sceneName];
				}

				foreach (var m in dataMaps) 
				{
					if (m.Value.sceneName.ToLower ().Trim () == sceneName.ToLower().Trim ()) 
					{
						info = m.Value;
						break;
					}
				}

				if (info != null) 
				{
					foreach (var slot in AsData<SlotInfo>.dataMaps) 
					{
						if (slot.Value.machineID == info.id) 
						{
							info.Slots.Add (slot.Value);
							
							if (slot.Value.Services.Count == 0) 
							{
								foreach (var sv in Service.dataMaps) 
								{
									if (sv.Value.slotID == slot.Value.id && sv.Value.enable == 1) 
										slot.Value.Services.Add (sv.Value);
								}
							}
						}
					}
					infoDic.Add (sceneName, info);
				}
				return info;
			}

			/// <summary>
			/// Symbol rows in the order of symbols; ids missing from the Symbol table are skipped.
			/// </summary>
			public List<Symbol> GetSymbol()
			{
				List<Symbol> list = new List<Symbol>();
				for (int i = 0; i < symbols.Count; i++) 
				{
					int id = symbols [i];
					if(AsData<Symbol>.dataMaps.ContainsKey (id))
						list.Add (AsData<Symbol>.dataMaps [id]);
				}
				return list;
			}

			/// <summary>
			/// Turns symbol ids into their positions in symbols: symbols [10,20,30] with slots
			/// [30,10] gives [2,0]. An id not in symbols adds nothing, and an id listed twice adds
			/// both positions, so the result can differ in length from slots.
			/// </summary>
			public List<int> GetSymbol(List<short> slots)
			{
				List<int> list = new List<int>();
				for (int k = 0; k < slots.Count; k++) 
				{
					for (int i = 0; i < symbols.Count; i++) 
					{
						
						if (symbols [i] == slots[k]) 
						{
							list.Add(i);
						}
					}
				}
				return list;
			}

			/// <summary>
			/// Same as the single-list form, flattened row after row, and each match is logged.
			/// Every matched id must be in the Symbol table, since its indexer throws otherwise.
			/// </summary>
			public List<int> GetSymbol(List< List<short> > slots)
			{
				List<int> list = new List<int>();
				for (int k = 0; k < slots.Count; k++) 
				{
					for (int i = 0; i < slots[k].Count; i++) 
					{
						for (int j = 0; j < symbols.Count; j++) 
						{
							int id = symbols[j];
							if (id == slots[k][i]) 
							{
								list.Add (j);

								Symbol symbol = AsData<Symbol>.dataMaps [id];
								Utils.Logger.LogDebug("index:" + j, "id: " + symbol.id, "name:" + symbol.name, "iconName: " +  symbol.iconName, "WildType : " +  symbol.WildType.ToString());
							}
						}
					}
				}
				return list;
			}

			/// <summary>
			/// Line rows in the order of lines, skipping ids absent from the Line table.
			/// </summary>
			public List<Line> GetLines()
			{
				List<Line> list = new List<Line>();
				for (int i = 0; i < lines.Count; i++) 
				{
					int id = lines [i];
					if(AsData<Line>.dataMaps.ContainsKey (id))
						list.Add (AsData<Line>.dataMaps [id]);
				}
				return list;
			}	

			public  List<Line> GetLines(List<short> _lines)
			{
				List<Line> list = new List<Line>();
				for (int i = 0; i < _lines.Count; i++) 
				{
					int _index = _lines [i];
					if (_index < 0 || _index >= lines.Count)
						continue;
					int id = lines[_index];
					if(AsData<Line>.dataMaps.ContainsKey (id))
					{
						Line line = AsData<Line>.dataMaps [id];
						list.Add (line);
						Utils.Logger.LogInfo("Line Id :" + id, line.name, "pos : " + Json.Serialize (line.pos));
					}
				}
				return list;
			}

			/// <summary>
			/// itemId to check if spin is item type, if spin then return SpinData as MiniType
			/// </summary>
			/// <returns>The game type.</returns>
			/// <param name="ItemID">Item I.</param>
			public SpinData GetGameType(int ItemID)
			{
				if (ItemID == 0)
					return null;
				
				Utils.Logger.LogDebug("slotspindata.GetGameType", "ItemID", ItemID);

				Item.Com item = Item.Com.Get (ItemID);
				if(item == null)
					return null;

				Utils.Logger.LogDebug("slotspindata.GetGameType", "item.effectID ", item.effectID);				
				
				Item.Effect effect = Item.Effect.Get (item.effectID);
				if(effect == null)
					return null;

				Utils.Logger.LogDebug("slotspindata.GetGameType", "effect.rewards ", RendaLia.MIUtils.JsonGet(effect.rewards));
				if(!effect.rewards.ContainsKey(3))
					return null;

				int slotDataId = int.Parse(effect.rewards[3].ToString());

				Utils.Logger.LogDebug("slotspindata.GetGameType", "slotDataId ", slotDataId);

				SpinData sspindata = SpinData.Get (slotDataId);
				if(sspindata == null)
					return null;
				
				Utils.Logger.LogDebug("slotspindata.GetGameType", "sspindata.MiniGameID ", sspindata.miniGameID);
				return sspindata;
			}


		}

		public sealed  class SlotInfo : AsData<SlotInfo>
		{
			/// <summary>
			/// Filled by Machine.Init or Machine.GetItem(string) with services whose slotID is this
			/// id and whose enable is 1.
			/// </summary>
			public List<Service> Services = new List<Service>();
			public static void LoadData(string textresult)
			{
				dataMaps = MIUtils.JsonParseToDic<SlotInfo> (textresult);
			}

			public int extraMachineID  { get; set; }
			public string name  { get; set; }
			public int machineID   { get; set; }
		}

		public sealed class Symbol : AsData<Symbol> 
		{
			public static void LoadData(string textresult)
			{
				dataMaps = MIUtils.JsonParseToDic<Symbol> (textresult);
			}

			public string name  { get; set; }
			public string iconName  { get; set; }
			public int wildType  { get; set; }
			public int subid { get; set; }
			public int sbtype { get; set; }

			/// <summary>
			/// sbtype 1 or 2 overrides wildType with Bonus or Scatter; otherwise wildType is cast.
			/// For example, wildType 2 with sbtype 0 gives COLUMN.
			/// </summary>
			public WILDTYPE WildType
			{
				get
				{
					if (sbtype == 1)
						return WILDTYPE.Bonus;
					if (sbtype == 2)
						return WILDTYPE.Scatter;
					return (WILDTYPE)wildType;
				}
			}

			public enum WILDTYPE
			{
				NONE = 0,
				CELL = 1,
				COLUMN = 2,
				FIXED = 3,
				Scatter = 4,
				Bonus = 5,
			}
		}

		public sealed class Line : AsData<Line>
		{
			public static void LoadData(string textresult)
			{
				dataMaps = MIUtils.JsonParseToDic<Line> (textresult);
			}

			public string name  { get; set; }
			public List<object> pos  { get; set; }
		}

		public sealed class MiniGame1 : AsData<MiniGame1>
		{
			public static void LoadData(string textresult)
			{
				dataMaps = MIUtils.JsonParseToDic<MiniGame1> (textresult);
			}
				
			public List<int> reward1  { get; set; }
			public List<int> reward2  { get; set; }
		}

		public sealed class SpinData : AsData<SpinData>
		{
			public static void LoadData(string textresult)
			{
				dataMaps = MIUtils.JsonParseToDic<SpinData> (textresult);
			}

			public int spinID { get; set; }
			public int spinState { get; set; }
			public int effectID { get; set; }
			public CARDDEF.SPIN.TYPE spinType { get; set; }
			public int miniGameID{ get; set; }
		}
		public class Set : AsData<Set>
		{
			public static void LoadData(string textresult)
			{
				dataMaps = MIUtils.JsonParseToDic<Set> (textresult);
			}
			public string name  { get; set; }
			public int allowWilds  { get; set; }
			public List<int> symbols { get; set; }
			public Dictionary<int,int> pay {get; set; }
			/// <summary>
			/// Concatenates the symbols of each set in setIds order, keeping repeats. Ids with no
			/// Set are skipped, and a null or empty list gives an empty one.
			/// </summary>
			public static List<int> GetSymbolIds(List<int> setIds)
			{
				List<int> ids = new List<int> ();
				if (setIds == null || setIds.Count == 0)
					return ids;
				foreach (var setId in setIds) 
				{
					Set set = Get (setId);
					if (set != null)
						ids.AddRange (set.symbols.Select (x => x).ToList ());
				}
				return ids;
			}
		}
	}
}
