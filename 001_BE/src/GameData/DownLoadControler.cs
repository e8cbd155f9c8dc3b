/*
 * Downloads one bundle of game data and decodes each registered entry. Each decoded entry goes to
 * its table type's static LoadData, after which each type's optional static Init runs. The
 * constructor fixes the map from bundle key to type, and Init walks that map twice: all tables
 * load before any Init runs, so an Init method can read other tables. Progress is reported as a
 * fraction, and the caller learns success or failure through a single callback.
 */
using KBEngine;
using RendaLia;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameData {

    public sealed class DownLoadControler {
        static DownLoadControler _ins;

        public static DownLoadControler Ins {
            get {
                if (_ins == null) {
                    _ins = new DownLoadControler();
                }
                return _ins;
            }
        }

        /// <summary>
        /// Maps bundle key to table type. Dictionary.Add throws ArgumentException on a duplicate
        /// key, so each key may be registered only once.
        /// </summary>
        Dictionary<string, Type> dicDataTypes;

        public DownLoadControler() {
            dicDataTypes = new Dictionary<string, Type>();

            dicDataTypes.Add("d_serviceinfo.serviceInfo", typeof(GameInfos));
            dicDataTypes.Add("d_serviceconfig.room", typeof(RoomServices));
            dicDataTypes.Add("d_serviceconfig.mini", typeof(MiniServices));
            dicDataTypes.Add("d_items.itemCom", typeof(Item.Com));
            dicDataTypes.Add("d_itemeffect.datas", typeof(Item.Effect));
            dicDataTypes.Add("d_items.itemSpec", typeof(Item.Special));
            // Slot
            dicDataTypes.Add("d_serviceconfig.slot", typeof(Slot.Service));
            dicDataTypes.Add("d_slots.machine", typeof(Slot.Machine));
            dicDataTypes.Add("d_slots.slot", typeof(Slot.SlotInfo));
            dicDataTypes.Add("d_slots.symbol", typeof(Slot.Symbol));
            dicDataTypes.Add("d_slots.line", typeof(Slot.Line));
            dicDataTypes.Add("d_slotminigame.miniGame1", typeof(Slot.MiniGame1));
            dicDataTypes.Add("d_slotspindata.datas", typeof(Slot.SpinData));
            dicDataTypes.Add("d_slots.set", typeof(Slot.Set));
            // Roulette
            dicDataTypes.Add("d_roulette.machine", typeof(Roulette.Machine));
            dicDataTypes.Add("d_roulette.roulette", typeof(Roulette));
            dicDataTypes.Add("d_roulette.reward", typeof(Roulette.Reward));
            dicDataTypes.Add("d_serviceconfig.roulette", typeof(Roulette.Service));
            dicDataTypes.Add("d_roulettespindata.rouletteSpinData", typeof(Roulette.SpinData));
            dicDataTypes.Add("d_roulettespindata.pool", typeof(Roulette.SpinData.Pool));

        }

        public void Init(System.Action<bool, string> callback, System.Action<float> process = null) {
            // Reserves 3 steps for the download and one per table. With the 20 types registered,
            // the first report is 3/23 and the last after loading is 23/23 = 1.
            float Count = 3 + dicDataTypes.Count;
            MIUtils.DowndLoadUrl(SystemConfig.Ins.gameDataUrl, delegate (bool reslt, Dictionary<string, object> dic) {
                float process_count = 3;
                if (process != null) {
                    process.Invoke(process_count / Count);
                }
                if (reslt) {
                    foreach (var item in this.dicDataTypes) {
                        var textResult = this.LoadData(item.Key, dic);
                        var itemTypeParse = item.Value;
                        // Found by name as a public static method taking the decoded string; the
                        // null target works because it is static.
                        MethodInfo method = itemTypeParse.GetMethod("LoadData");
                        method.Invoke(null, new object[] { textResult });
                        process_count++;
                        if (process != null) {
                            process.Invoke(process_count / Count);
                        }
                    }
                    // This second pass starts only after every table has loaded. Types without a
                    // public Init are skipped.
                    foreach (var item in this.dicDataTypes) {
                        var itemTypeParse = item.Value;
                        MethodInfo method = itemTypeParse.GetMethod("Init");
                        if (method != null) {
                            method.Invoke(null, null);
                        }
                    }
                    callback.Invoke(true, string.Empty);
                }
                else {
                    callback.Invoke(false, "Download game data config error");
                }
            });
        }

        /// <summary>
        /// A key missing from the bundle yields "{}", so that type's LoadData still runs, with an
        /// empty JSON object.
        /// </summary>
        public string LoadData(String DataKey, Dictionary<string, object> dic) {
            string result = "{}";
            if (dic.ContainsKey(DataKey)) {
                string json = dic[DataKey].ToString();
                result = MIUtils.crypto.Decode(json);
            }
            return result;
        }
    }
}
