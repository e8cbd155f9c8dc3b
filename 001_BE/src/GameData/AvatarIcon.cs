/*
 * Maps avatar ids from the AvatarIconData table to icon names, falling back to "ava0".
 */
using System.Collections.Generic;

namespace GameData
{
    public class AvatarIcon : GameData<AvatarIcon>
    {
        public static string fileName = "AvatarIconData";

        void hineMe()
        {
            Dictionary<int, AvatarIcon> newData = new Dictionary<int, AvatarIcon>();
        }
        public string name { get; set; }

        public int VipLevel { get; set; }

        /// <summary>
        /// Returns the row's name only if its VipLevel is at least vip. For example, VipLevel 2
        /// with vip 3 gives "ava0".
        /// </summary>
        public static string Get(int id, int vip = 0)
        {
            if (dataMap.ContainsKey(id) && dataMap[id].VipLevel >= vip)
                return dataMap[id].name;
            return "ava0";
        }
    }
}
