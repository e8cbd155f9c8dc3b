/*
 * Holds configuration tables as static id-keyed dictionaries, one per record type. Each type's
 * LoadData fills its table from a JSON string, and Get reads from it. GameInfos turns a service id
 * into its game record or a display name by searching the room, mini, slot and roulette service
 * tables in turn. Services<T> carries the bet range, game id, enable flag and money unit shared by
 * room and mini services, which add their own listing and lookup helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RendaLia;
using KBEngine;

namespace GameData {
    /// <summary>
    /// Base for a static lookup table keyed by id. dataMaps is a static field of a generic class,
    /// so each closed type such as AsData&lt;RoomServices&gt; has its own dictionary and tables
    /// never share entries.
    /// </summary>
    public abstract class AsData<T> {
        protected AsData() {
        }

        /// <summary>
        /// Each LoadData call replaces this reference rather than merging into it, so code still
        /// holding the old dictionary keeps the old table.
        /// </summary>
        public static Dictionary<int, T> dataMaps = new Dictionary<int, T>();

        public int id { get; set; }

        /// <summary>
        /// Returns default(T), which is null for the class types used here, when the id is absent.
        /// </summary>
        public static T Get(int id) {
            if (dataMaps.ContainsKey(id)) {
                return dataMaps[id];
            }
            else {
                return default(T);
            }
        }
    }

    #region config
    public class GameInfos : AsData<GameInfos> {
        /// <summary>
        /// Called by reflection from DownLoadControler.Init with the decoded table text, so the
        /// public static name and signature must stay as they are.
        /// </summary>
        public static void LoadData(string textresult) {
            dataMaps = MIUtils.JsonParseToDic<GameInfos>(textresult);
        }

        public GameInfos() {

        }

        public byte type { get; set; }
        public byte enable { get; set; }
        public string name { get; set; }
        public byte chatEnable { get; set; }
        public byte infoEnable { get; set; }
        public int fixMoney { get; set; }

        public int minXMoney { get; set; }

        public int maxXMoney { get; set; }

        /// <summary>
        /// Searches the tables in a fixed order (room, mini, slot, roulette) and takes the game id
        /// from the first one that holds ServiceId. A game id of 0 yields null, and so does an id
        /// found in no table. A non-zero id missing from GameInfos also yields null, through Get.
        /// </summary>
        public static GameInfos GetFromService(int ServiceId) {
            int gameId = 0;
            if (RoomServices.dataMaps.ContainsKey(ServiceId)) {
                gameId = RoomServices.dataMaps[ServiceId].gameid;
            }
            else if (MiniServices.dataMaps.ContainsKey(ServiceId)) {
                gameId = MiniServices.dataMaps[ServiceId].gameid;
            }
            else if (Slot.Service.dataMaps.ContainsKey(ServiceId)) {
                gameId = Slot.Service.dataMaps[ServiceId].gameid;
            }
            else if (Roulette.Service.dataMaps.ContainsKey(ServiceId)) {
                gameId = Roulette.Service.dataMaps[ServiceId].gameid;
            }

            if (gameId == 0) {
                return null;
            }
            return Get(gameId);
        }

        /// <summary>
        /// Builds "&lt;game name&gt; &lt;service label&gt;". Room and mini services use their bet
        /// label, slots use the machine's scene description or fall back to the slot name, and
        /// roulette uses the wheel's name. An id found in no table gives an empty string.
        /// </summary>
        public static string ServiceName(int ServiceId) {
            if (RoomServices.dataMaps.ContainsKey(ServiceId)) {
                RoomServices value = RoomServices.dataMaps[ServiceId];
                GameInfos gameinfo = GameInfos.Get(value.gameid);
                return string.Format("{0} {1}", gameinfo.name, value.Name);
            }

            if (MiniServices.dataMaps.ContainsKey(ServiceId)) {
                MiniServices value = MiniServices.dataMaps[ServiceId];
                GameInfos gameinfo = GameInfos.Get(value.gameid);
                return string.Format("{0} {1}", gameinfo.name, value.Name);
            }

            if (Slot.Service.dataMaps.ContainsKey(ServiceId)) {
                Slot.Service value = Slot.Service.dataMaps[ServiceId];
                Slot.SlotInfo slotInfo = Slot.SlotInfo.Get(value.slotID);
                string sceneName = NameDescData.GetDesc(Slot.Machine.Get(slotInfo.machineID).sceneName);
                if (string.IsNullOrEmpty(sceneName)) {
                    sceneName = slotInfo.name;
                }
                GameInfos gameinfo = GameInfos.Get(value.gameid);
                return string.Format("{0} {1}", gameinfo.name, sceneName);
            }

            if (Roulette.Service.dataMaps.ContainsKey(ServiceId)) {
                Roulette.Service service = Roulette.Service.dataMaps[ServiceId];
                GameInfos gameinfo = GameInfos.Get(service.gameid);
                return string.Format("{0} {1}", gameinfo.name, Roulette.Get(service.roule_id).name);
            }

            return string.Empty;
        }
    }

    public class Services<T> : AsData<T> {

        public int minBet { get; set; }
        public int gameid { get; set; }
        public byte enable { get; set; }
        public int maxBet { get; set; }

        public CARDDEF.MONEY unit { get; set; }

        public CARDDEF.MONEY moneyType {
            get {
                return this.unit;
            }
        }

        /// <summary>
        /// Narrows id to 16 bits with Convert.ToUInt16, which throws OverflowException for ids
        /// below 0 or above 65535.
        /// </summary>
        public ushort ServiceId {
            get {
                return System.Convert.ToUInt16(this.id);
            }
        }

    }

    public sealed class RoomServices : Services<RoomServices> {
        public static void LoadData(string textresult) {
            dataMaps = MIUtils.JsonParseToDic<RoomServices>(textresult);
        }

        public GameType type {
            get {
                return (GameType)this.gameid;
            }
        }

        /// <summary>
        /// Bet label from minBet: values below 1000 are printed as is, values from one million are
        /// shown in millions to one decimal, and the rest in thousands with no decimals. For
        /// example, 500 gives "500", 25000 gives "25 K" and 2000000 gives "2 M".
        /// </summary>
        public string Name {
            get {
                double content = minBet;
                if (content < 1000) {
                    return content.ToString();
                } else if (content / 1000000 >= 1) {
                    return Math.Round(content / 1000000, 1).ToString() + " M";
                } else {
                    return Math.Round(content / 1000, 0).ToString() + " K";
                }
            }

        }

        /// <summary>
        /// Gathers enabled room services whose gameid, cast to GameType, and money unit both match.
        /// When nothing matches, the result is an empty list, not null.
        /// </summary>
        public static List<RoomServices> GetList(GameType gameType, CARDDEF.MONEY moneyType = CARDDEF.MONEY.Gold_Xu_Bac) {
            List<RoomServices> lstservice = new List<RoomServices>();
            foreach (var item in RoomServices.dataMaps) {
                if (item.Value.type == gameType && item.Value.moneyType == moneyType && item.Value.enable != 0) {
                    lstservice.Add(item.Value);
                }
            }
            return lstservice;
        }
    }

    public sealed class MiniServices : Services<MiniServices> {
        public static void LoadData(string textresult) {
            dataMaps = MIUtils.JsonParseToDic<MiniServices>(textresult);
        }

        /// <summary>
        /// Returns the ServiceId of the first mini service with the given money unit, without
        /// checking enable, or 0 if none matches. With several matches, the result depends on
        /// dictionary enumeration order.
        /// </summary>
        public static ushort GetServiceId(CARDDEF.MONEY moneyType) {
            foreach (var item in MiniServices.dataMaps) {
                if (item.Value.moneyType == moneyType) {
                    return item.Value.ServiceId;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same label rules as RoomServices.Name.
        /// </summary>
        public string Name {

            get {
                double content = minBet;
                if (content < 1000) {
                    return content.ToString();
                }
                else if (content / 1000000 >= 1) {
                    return Math.Round(content / 1000000, 1).ToString() + " M";
                }
                else {
                    return Math.Round(content / 1000, 0).ToString() + " K";
                }
            }

        }

    }
    #endregion
}
