using System.Collections.Generic;
using GameData;
using KBEngine;

namespace ObraNor
{
    /// <summary>
    /// The lucky spin: keeps the player's spins per roulette pool (the bag the server sends, plus
    /// spins granted by mail), spins a pool on request and shows what the server picked.
    /// </summary>
    public class RouletteMgr
    {
        static RouletteMgr _instance;
        public static RouletteMgr Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RouletteMgr();
                }
                return _instance;
            }
        }

        /// <summary>Popup title, and the texts: no spins left; reward "{0} x{1}"; the empty slot.</summary>
        public const int TitleTextId = 20008;
        public const int NoSpinTextId = 20030;
        public const int RewardTextId = 20031;
        public const int NoRewardTextId = 20032;

        /// <summary>Duration given to spins granted by mail: they do not expire.</summary>
        const int NoExpiry = int.MaxValue;

        readonly Dictionary<int, ROULETTE_BAGDATA> bags = new Dictionary<int, ROULETTE_BAGDATA>();

        /// <summary>Pools whose spin request is on its way, by roulette service id.</summary>
        readonly Dictionary<ushort, int> spinning = new Dictionary<ushort, int>();

        RouletteMgr()
        {
            KBEngine.Event.registerOut(EventName.UI.ROULETTE.GetEventRouletteSpinBagResp, this, "GetEventRouletteSpinBagResp");
            KBEngine.Event.registerOut(EventName.UI.ROULETTE.RouletteSpinResp, this, "RouletteSpinResp");
        }

        /// <summary>Spins left in a pool (0 once a daily pool's time ran out).</summary>
        public int GetCount(int pool_id)
        {
            ROULETTE_BAGDATA bag;
            return bags.TryGetValue(pool_id, out bag) ? bag.count : 0;
        }

        /// <summary>Asks the server for the spin bag of a roulette service (0: all of them).</summary>
        public void GetEventRouletteSpinBagReq(int serviceId)
        {
            ClientApp.Ins.CallToServer("GetEventRouletteSpinBagReq", (ushort)serviceId);
        }

        /// <summary>Adds spins to a pool, e.g. from a claimed mail attachment.</summary>
        public void AddCount(int pool_id, int count)
        {
            ROULETTE_BAGDATA bag;
            if (!bags.TryGetValue(pool_id, out bag) || bag.count <= 0)
            {
                bag = new ROULETTE_BAGDATA { pool_id = pool_id, duration = NoExpiry, count = 0 };
                bags[pool_id] = bag;
            }
            bag.count = bag.count + count;
        }

        /// <summary>
        /// The pool a plain free-spin button opens: the daily pool (the first one that has spins
        /// when there are several); 0 when the game data has none.
        /// </summary>
        public int DefaultPool()
        {
            int daily = 0;
            foreach (Roulette.SpinData.Pool pool in AsData<Roulette.SpinData.Pool>.dataMaps.Values)
            {
                if (pool.pool_type != CARDDEF.ROULETTE_POOLTYPE.POOLTYPE_DAILY)
                {
                    continue;
                }
                if (GetCount(pool.id) > 0)
                {
                    return pool.id;
                }
                if (daily == 0)
                {
                    daily = pool.id;
                }
            }
            return daily;
        }

        public void OpenPoolDefault()
        {
            OpenPool(DefaultPool());
        }

        /// <summary>
        /// Spins the pool when it has spins: sends the spin request of the pool's roulette service
        /// and takes one spin off. Without spins (or without a roulette for the pool) it says so.
        /// </summary>
        public void OpenPool(int pool_id)
        {
            Roulette roulette = Roulette.GetByPool(pool_id);
            Roulette.Service service = roulette != null ? roulette.service : null;
            if (GetCount(pool_id) <= 0 || service == null)
            {
                MessageMgr.ShowPopup(TitleTextId, NoSpinTextId, null, MessageMgr.MsgType.Ok, null);
                return;
            }
            ushort serviceId = service.ServiceId;
            if (spinning.ContainsKey(serviceId))
            {
                return;
            }
            spinning[serviceId] = pool_id;
            bags[pool_id].count = bags[pool_id].count - 1;
            ClientApp.Ins.CallToServer("RouletteSpinReq", serviceId);
        }

        #region server replies
        public void GetEventRouletteSpinBagResp(ushort serviceId, List<ROULETTE_BAGDATA> datas, ushort errorCode)
        {
            if (errorCode != 0)
            {
                Utils.Logger.LogInfo("GetEventRouletteSpinBagResp error", serviceId, errorCode);
                return;
            }
            // The full bag (service 0, asked on entering the game) replaces what is held.
            if (serviceId == 0)
            {
                bags.Clear();
            }
            foreach (ROULETTE_BAGDATA bag in datas)
            {
                bag.SetTimeOut();
                bags[bag.pool_id] = bag;
            }
        }

        /// <summary>
        /// Shows the rewards the server picked in one popup (item 0 is the empty slot); a refused
        /// spin gives the spin back and shows the error.
        /// </summary>
        public void RouletteSpinResp(ushort serviceId, List<ROULETTE_SPINDATA> datas, ushort errorCode)
        {
            int pool_id;
            if (!spinning.TryGetValue(serviceId, out pool_id))
            {
                return;
            }
            spinning.Remove(serviceId);
            if (errorCode != 0)
            {
                bags[pool_id].count = bags[pool_id].count + 1;
                MessageMgr.ShowPopupError(ErrorMaps.GetDesc("roulettespin", errorCode));
                return;
            }
            List<string> rewards = new List<string>();
            foreach (ROULETTE_SPINDATA spin in datas)
            {
                if (spin.itemID != 0)
                {
                    rewards.Add(LanguageData.GetContent(RewardTextId, ItemName(spin.itemID), spin.itemHeld));
                }
            }
            string content = rewards.Count > 0 ? string.Join("\n", rewards.ToArray()) : LanguageData.GetContent(NoRewardTextId);
            MessageMgr.ShowPopup(LanguageData.GetContent(TitleTextId), content, MessageMgr.MsgType.Ok, null);
        }
        #endregion

        static string ItemName(int itemID)
        {
            Item.Com com = Item.Com.Get(itemID);
            if (com != null)
            {
                return com.Name;
            }
            Item.Special special = Item.Special.Get(itemID);
            return special != null ? special.Name : itemID.ToString();
        }
    }
}
