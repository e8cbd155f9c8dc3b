/*
 * Describes roulette wheels and the tables around them, each filled by its own LoadData from JSON.
 * A Roulette lists machine ids and a pool id. Its service, a SpinData's roulette and
 * Machine.rewards are found by scanning the other tables on every access, with nothing cached.
 * Only Reward caches anything: the name and icon of the item it pays, taken from Item.Com or
 * Item.Special.
 */
using KBEngine;
using RendaLia;
using System.Collections.Generic;
namespace GameData
{
    public class Roulette : AsData<Roulette>
    {
        
        public static void LoadData(string textresult)
        {
            dataMaps = MIUtils.JsonParseToDic<Roulette>(textresult);
        }
        public string name { get; set; }
        public List<int> machine { get; set; }
        public int pool_id { get; set; }
       
        /// <summary>
        /// Built fresh on each read, with one Machine.Get result per id in machine, in list order
        /// and with repeats kept.
        /// </summary>
        public List<Machine> machines
        {
            get
            {
                List<Machine> machines = new List<Machine>();
                foreach (var m in machine)
                {
                    machines.Add(Machine.Get(m));
                }
                return machines;
            }
        }
        /// <summary>
        /// The first Service whose roule_id is this roulette's id, or null. When several match,
        /// which one comes first depends on dictionary order.
        /// </summary>
        public Service service
        {
            get {
                foreach (var entry in Service.dataMaps)
                {
                    if(entry.Value.roule_id == id)
                    {
                        return entry.Value;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Returns the first roulette with this pool_id, or null. SpinData.roulette repeats the
        /// same scan.
        /// </summary>
        public static Roulette GetByPool(int pool_id)
        {
            foreach (var r in dataMaps)
            {
				
                if(r.Value.pool_id == pool_id)
                {
                    return r.Value;
                }
            }
            return null;
        }
        public class Service   : Services<Service>
        {
            public static void LoadData(string textresult)
            {
                dataMaps = MIUtils.JsonParseToDic<Service>(textresult);
            }
            public int roule_id { get; set; }
        }

        public class Machine : AsData<Machine>
        {
            public static void LoadData(string textresult)
            {
                dataMaps = MIUtils.JsonParseToDic<Machine>(textresult);
            }
            public string name { get; set; }
            public string date_open { get; set; }

            public string date_end { get; set; }

            public int pool_limit { get; set; }

            /// <summary>
            /// Keyed by pos, so two rewards of one machine may not share a position: Dictionary.Add
            /// throws on the second.
            /// </summary>
            public Dictionary<int, Reward> rewards { get
                {
                    Dictionary<int, Reward> dic = new Dictionary<int, Reward>();
                    foreach (var r in Reward.dataMaps.Values)
                    {
                        if (r.machineID == id)
                            dic.Add(r.pos, r);
                    }
                    return dic;
                }
            }

            /// <summary>
            /// Position of the first reward with itemID 0. It is 0 when there is none, which is
            /// also what a reward at position 0 returns.
            /// </summary>
            public int DefaultPosReward
            {
                get {
                    foreach (var r in rewards.Values)
                    {
                        if (r.itemID == 0)
                            return r.pos;
                    }
                    return 0;
                }
            }

        }

        public class SpinData : AsData<SpinData>
        {
            public static void LoadData(string textresult)
            {
                dataMaps = MIUtils.JsonParseToDic<SpinData>(textresult);
            }
            public int count { get; set; }
            public int pool_id { get; set; }
            public Roulette roulette
            {
                get
                {
                    foreach (var r in Roulette.dataMaps)
                    {

                        if (r.Value.pool_id == pool_id)
                        {
                            return r.Value;
                        }
                    }
                    return null;
                }
            }
            public Pool pool
            {
                get
                {
                    return Pool.Get(pool_id);
                }
            }
            public class Pool : AsData<Pool>
            {
                public static void LoadData(string textresult)
                {
                    dataMaps = MIUtils.JsonParseToDic<Pool>(textresult);
                }
                public CARDDEF.ROULETTE_POOLTYPE pool_type { get; set; }
            }
        }

        public class Reward : AsData<Reward>
        {
            public static void LoadData(string textresult)
            {
                dataMaps = MIUtils.JsonParseToDic<Reward>(textresult);
            }
            public int machineID { get; set; }

            public int itemID { get; set; }
            public int itemHeld { get; set; }
            public int pos { get; set; }
            private string _iconName;
            /// <summary>
            /// -1 marks that GetItemInfo has not run yet. After it runs, the value is 0 or the
            /// item's name id.
            /// </summary>
            private int _name = -1;
            public int name {
                get
                {
                    GetItemInfo();
                    return _name;
                }
            }

            public string iconName
            {
                get
                {
                    GetItemInfo();
                    return _iconName;
                }
            }
            /// <summary>
            /// Runs its lookup once, trying Com first and then Special; an id in neither leaves
            /// name 0 and an empty icon. The result is never refreshed, so the Item tables must be
            /// loaded before name or iconName is first read.
            /// </summary>
            private void GetItemInfo()
            {
                if (_name == -1)
                {
                    _name = 0;
                    _iconName = string.Empty;
                    var com = Item.Com.Get(itemID);
                    if (com != null)
                    {
                        _name = com.name;
                        _iconName = com.iconName;
                    }
                    else
                    {
                        var special = Item.Special.Get(itemID);
                        if (special != null)
                        {
                            _name = special.name;
                            _iconName = special.iconName;
                        }
                    }
                }
            }
        }
    }
}
