/*
 * Holds the game buttons shown on menu pages, read from the GameButtonData table, and turns their
 * stored ints into the page, game, button and status enums. GetList(pages) filters by several
 * pages, skips disabled games and games whose type is in SystemConfig.Ins.lstGameTypeOff, and
 * keeps table order. GetList(page) keeps every button of one page regardless of status and sorts
 * the result with GameButtonOrder.
 */
using System.Collections.Generic;

namespace GameData
{
    public class GameButtonData : GameData<GameButtonData>
    {
        public enum PageType
        {
            MainMenu = 0,
            MainRoom = 1,
            MainMiniGame = 2,
            MainSlot = 3,
            Minigame = 4,
            MarketButton = 5,
            NONE = 99
        }
        public enum GameType
        {
            Room = 0,
            Slot = 1,
            MiniGame = 2,
            MiniSlot = 3
        }
        public enum ButtonType
        {
            Cell = 0,
            Collumn = 1,
            Row = 2,
            Mini = 3
        }

        public enum GameStatus
        {
            Disable = 0,
            CommingSoon = 1,
            Enable = 2
        }

        public static string fileName = "GameButtonData";

        void hineMe()
        {
            Dictionary<int, GameButtonData> newData = new Dictionary<int, GameButtonData>();
        }

        public ushort gameId { get; set; }
        public int name { get; set; }
        public int desc { get; set; }
        public string ImageUrl { get; set; }
        public string objectName { get; set; }
        public int color { get; set; }
        public int gameType { get; set; }
        public int showPage { get; set; }
        public int IconType { get; set; }
        public int order { get; set; }
        public int status { get; set; }
        /// <summary>
        /// name and desc are language ids, and the text comes from LanguageData.
        /// </summary>
        public string Name
        {
            get
            {
                return LanguageData.GetContent(name);
            }
        }

        public string Desc
        {
            get
            {
                return LanguageData.GetContent(desc);
            }
        }

        /// <summary>
        /// These casts do not check range. A stored int with no enum member gives an unnamed enum
        /// value that matches no named case.
        /// </summary>
        public PageType typeOfPage
        {
            get
            {
                return (PageType)showPage;
            }
        }

        public GameType typeOfGame
        {
            get
            {
                return (GameType)gameType;
            }
        }

        public ButtonType typeOfButton
        {
            get
            {
                return (ButtonType)IconType;
            }
        }

        public GameStatus statusOfGame
        {
            get
            {
                return (GameStatus)status;
            }
        }

        public static List<GameButtonData> GetList(List<PageType> pages)
        {
            List<GameButtonData> result = new List<GameButtonData>();

            // A null dataMap gives an empty list.
            if (dataMap == null)
                return result;

            foreach (var m in dataMap.Values)
            {
                if(pages.Contains(m.typeOfPage)&& !SystemConfig.Ins.lstGameTypeOff.Contains(m.typeOfGame) && m.statusOfGame != GameStatus.Disable)
                {
                    result.Add(m);
                }
            }

            return result;
        }

        public static List<GameButtonData> GetList(PageType page)
        {
            List<GameButtonData> result = new List<GameButtonData>();

            if (dataMap == null)
                return result;

            foreach (var m in dataMap.Values)
            {
                if (m.typeOfPage == page)
                {
                    result.Add(m);
                }
            }
            result.Sort(GameButtonOrder);
            return result;
        }

        /// <summary>
        /// Compares by showPage, then gameType, then order, all ascending. After GetList(page)
        /// every item shares showPage, so (gameType 1, order 0) sorts after (gameType 0, order 5).
        /// List.Sort is not stable, so rows equal in all three keys may come out in any order.
        /// </summary>
        private static int GameButtonOrder(GameButtonData a, GameButtonData b)
        {
            if (a.showPage > b.showPage) return 1;
            if (a.showPage < b.showPage) return -1;

            if (a.gameType > b.gameType) return 1;
            if (a.gameType < b.gameType) return -1;

            if (a.order > b.order) return 1;
            if (a.order < b.order) return -1;

            return 0;
        }
    }
}
