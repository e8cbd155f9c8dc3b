/*
 * Runs a two-stage bonus pick game on top of a SlotGameMgr. A click or the auto-play timer reaches
 * OpenRewards, which reveals the box and asks slotMgr to spin the mini game. Update then waits for
 * slotMgr.isWaittingResponse while a pick is pending and calls ShowReward, which turns the
 * returned reward index into a money or multiplier label. A -1 table entry ends stage one and, 3 s
 * later, switches to stage two, whose one pick leads 3 s later to the result panel. gameState and
 * listIndexOpens carry the progress, and OnEnable rebuilds them from slotMgr.slotBag when a bonus
 * resumes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Utils;
using RendaLia;
using System;

namespace BE
{
    public class UIBonusGame : BSingleton<UIBonusGame>
    {
        public SlotGameMgr slotMgr;
        public Button[] buttons_game1;
        public Button[] button_game2;
        [SerializeField]
        public GameObject[] show_game1;
        [SerializeField]
        public GameObject[] disable_game1;
        [SerializeField]
        public GameObject[] end_game1;
        [SerializeField]
        public GameObject[] show_game2;
        [SerializeField]
        public GameObject[] disable_game2;
        [SerializeField]
        public GameObject[] end_game2;
        public GameObject PanelResultMiniGame;
        public Text[] money_bonusgame1;
        public Text[] money_bonusgame2;
        public Text Money_RECEIVE;
        float currCountdownValue;
        [SerializeField]
        public GameObject Bonusgame1;
        [SerializeField]
        public GameObject Bonusgame2;
        /// <summary>
        /// Indices of boxes already opened in the current stage. RandRomIndex skips them, and
        /// OnGameOver empties the list so stage two starts fresh.
        /// </summary>
        List<int> listIndexOpens;

        bool isInSpin = false;
        bool isReward = false;
        /// <summary>
        /// Reward table cached by getPercent; null means it is loaded again on next use.
        /// </summary>
        GameData.Slot.MiniGame1 rewardObj;
        int minigameID = 0;
        /// <summary>
        /// 0 while stage one is played, 1 once a -1 reward has ended it, 2 after stage two's pick.
        /// OpenRewards uses any value above 0 to pick stage two's objects, and OpenBoxAuto closes
        /// the bonus at 2.
        /// </summary>
        int gameState = 0;

        /// <summary>
        /// TimerHeap id of the auto-open timer; 0 means none is registered, which DeleteAutoTimer
        /// relies on.
        /// </summary>
        uint AutoOpenTimerId = 0;
        [SerializeField]
        int AutoPlaySec = 30;

        bool _AutoPlay = false;
        [HideInInspector]
        public bool AutoPlay
        {
            get
            {
                return _AutoPlay;
            }
            set
            {
                _AutoPlay = value;
                if (_AutoPlay)
                {
                    // AutoPlaySec * 1000 goes into both arguments, so 30000 with the default.
                    // Setting false does not remove the timer; OpenBoxManual calls DeleteAutoTimer
                    // itself.
                    AutoOpenTimerId = TimerHeap.AddTimer((uint)(AutoPlaySec * 1000), (AutoPlaySec * 1000), OpenBoxAuto);
                }
            }
        }
        void DeleteAutoTimer()
        {
            if (AutoOpenTimerId > 0) TimerHeap.DelTimer(AutoOpenTimerId);
            AutoOpenTimerId = 0;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        // Use this for initialization
        void Start()
        {
            for (int n = 0; n < buttons_game1.Length; n++)
            {
                // A copy of n, so each lambda captures its own index rather than the loop
                // variable. RemoveAllListeners drops other listeners, so a click only calls
                // OpenBoxManual.
                int indexbutton = n;
                buttons_game1[indexbutton].onClick.RemoveAllListeners();
                buttons_game1[indexbutton].onClick.AddListener(() => OpenBoxManual(indexbutton));
            }

            // Stage-two buttons route to the same OpenBoxManual; OpenRewards tells the stages
            // apart by gameState, not by which array the button came from.
            for (int n = 0; n < button_game2.Length; n++)
            {
                int indexbutton = n;
                button_game2[indexbutton].onClick.RemoveAllListeners();
                button_game2[indexbutton].onClick.AddListener(() => OpenBoxManual(indexbutton));
            }
        }
        private void OnEnable()
        {
            listIndexOpens = new List<int>();
            // A live spin result takes priority: the mini game id and state come from the current
            // spin.
            if (slotMgr.serverResult != null)
            {
                minigameID = slotMgr.curSpinData.miniGameID;
                gameState = slotMgr.curSpinData.spinState;
            }
            else if (slotMgr.slotBag != null && slotMgr.slotBag.minigameID > 0)
            {
                //Restore status 
                minigameID = slotMgr.slotBag.minigameID;
                gameState = slotMgr.slotBag.spinState;
                // Each entry of sp belongs to the box at the same index. A value above -1 is the
                // reward index that box revealed, and values of -1 or less leave the box closed.
                List<int> sp = slotMgr.slotBag.spinData[slotMgr.slotBag.spinState];

                // State 1 means stage one already ended, so the view switches to stage two before
                // that state's opened boxes are redrawn. OnGameOver also empties listIndexOpens,
                // which the loop below refills.
                if (slotMgr.slotBag.spinState == 1) OnGameOver();


                for (int i = 0; i < sp.Count; i++)
                {
                    if (sp[i] > -1)
                    {
                        // Example: with minBet 1000 and a table entry of 150 in state 0, the
                        // restored box shows 1500.
                        int percents = getPercent(sp[i], slotMgr.slotBag.spinState);

                        if (slotMgr.slotBag.spinState == 0)
                        {
                            OpenItemReward(show_game1[i]);
                            RewardText(money_bonusgame1[i], slotMgr.GetSlotService.minBet, percents);
                        }
                        else
                        {
                            OpenItemReward(show_game2[i]);
                            Money_Bonusgame2_Show(money_bonusgame2[i], percents);
                        }

                        listIndexOpens.Add(i);
                    }
                }
            }
            else
            {
                // With no bonus to show or resume, any pending auto-open timer is dropped.
                DeleteAutoTimer();
            }

        }

        void OnDisable()
        {
            DeleteAutoTimer();
        }

        /// <summary>
        /// The prefab argument is not read; OpenBoxAuto passes null.
        /// </summary>
        public void ClosePrefab(GameObject prefab)
        {
            ClearMiniGame();
            slotMgr.CloseBonus();
        }

        /// <summary>
        /// Returns both stages to unopened. Buttons are clickable, open and end markers hidden,
        /// covers shown, texts empty, and stage one visible. gameState and listIndexOpens are not
        /// reset here; the reward table is, so the next bonus loads its own mini game's table.
        /// </summary>
        public void ClearMiniGame()
        {
            rewardObj = null;
            for (int i = 0; i < buttons_game1.Length; i++)
            {
                buttons_game1[i].interactable = true;
            }

            for (int i = 0; i < button_game2.Length; i++)
            {
                button_game2[i].interactable = true;
            }


            if (PanelResultMiniGame != null)
            {
                PanelResultMiniGame.SetActive(false);
            }

            if (show_game1.Length > 0)
            {
                for (int i = 0; i < show_game1.Length; i++)
                {
                    show_game1[i].SetActive(false);
                }
            }

            if (show_game2.Length > 0)
            {
                for (int i = 0; i < show_game2.Length; i++)
                {
                    show_game2[i].SetActive(false);
                }
            }


            if (disable_game1.Length > 0)
            {
                for (int i = 0; i < disable_game1.Length; i++)
                {
                    disable_game1[i].SetActive(true);
                }
            }


            if (disable_game2.Length > 0)
            {
                for (int i = 0; i < disable_game2.Length; i++)
                {
                    disable_game2[i].SetActive(true);
                }
            }


            if (end_game1.Length > 0)
            {
                for (int i = 0; i < end_game1.Length; i++)
                {
                    end_game1[i].SetActive(false);
                }
            }


            if (end_game2.Length > 0)
            {
                for (int i = 0; i < end_game2.Length; i++)
                {
                    end_game2[i].SetActive(false);
                }
            }


            if (money_bonusgame1.Length > 0)
            {
                for (int i = 0; i < money_bonusgame1.Length; i++)
                {
                    money_bonusgame1[i].text = string.Empty;
                }
            }


            if (money_bonusgame2.Length > 0)
            {
                for (int i = 0; i < money_bonusgame2.Length; i++)
                {
                    money_bonusgame2[i].text = string.Empty;
                }
            }


            if (Money_RECEIVE != null)
            {
                Money_RECEIVE.text = string.Empty;
            }

            Bonusgame1.SetActive(true);
            Bonusgame2.SetActive(false);

        }

        /// <summary>
        /// Both countdowns share currCountdownValue and fire on the tick that brings it to exactly
        /// 0, which with 3 is 3 s after start. A start of 0 or less, or a non-integer start, never
        /// fires.
        /// </summary>
        public IEnumerator StartCountdown_bonusgame2(float countdownValue, int money)
        {
            currCountdownValue = countdownValue;
            while (currCountdownValue > 0)
            {
                yield return new WaitForSeconds(1.0f);
                currCountdownValue--;
                if (currCountdownValue.ToString() == "0")
                {
                    OpenPanelResultMiniGame(money);
                }
            }
        }
        /// <summary>
        /// Runs OnGameOver after countdownValue seconds, moving the view from stage one to stage
        /// two.
        /// </summary>
        public IEnumerator StartCountdown_bonusgame1(float countdownValue = 3)
        {
            currCountdownValue = countdownValue;
            while (currCountdownValue > 0)
            {
                yield return new WaitForSeconds(1.0f);
                currCountdownValue--;
                if (currCountdownValue.ToString() == "0")
                {
                    OnGameOver();
                }
            }
        }

        /// <summary>
        /// isWaittingResponse and serverResult are cleared before the request, so Update does not
        /// take the previous answer as this pick's result. Convert.ToByte throws OverflowException
        /// for an index above 255.
        /// </summary>
        IEnumerator ServerMinigameSpin(int boxIndex)
        {
            slotMgr.isWaittingResponse = false;
            yield return new WaitForSeconds(0.0f);
            slotMgr.serverResult = null;
            slotMgr.SpinMiniGame(System.Convert.ToByte(boxIndex));
        }

        void Update()
        {
            // With isInSpin reset here, ShowReward runs on the first frame where slotMgr reports
            // isWaittingResponse and a pick is pending. ShowReward clears isReward, so it runs
            // once per pick.
            isInSpin = false;
            if (slotMgr.isWaittingResponse && !isInSpin && isReward)
            {
                ShowReward();
            }
        }

        public void ShowReward()
        {
            // showLine needs at least two entries: showLine[1] is the reward index into the table,
            // and userArg selects the box whose label and markers are updated.
            List<Int16> showLine = slotMgr.serverResult.spinData.showLine;
            Utils.Logger.LogWarning("UIBonusGame.ShowReward", "userArg: " + slotMgr.serverResult.userArg, showLine[0], showLine[1]);


            isReward = false;
            Int16 rewardIndex = showLine[1];
            int spinState = slotMgr.serverResult.spinData.spinState;
            int percents = getPercent(rewardIndex, spinState);

            int userArg = slotMgr.serverResult.userArg;

            // A -1 table entry ends stage one. The box's cover goes, its end marker shows, every
            // stage-one button locks, and 3 s later OnGameOver switches to stage two.
            if (percents == -1)
            {
                gameState = 1;
                if (disable_game1.Length > 0)
                {
                    DisableRewardDefault(disable_game1[userArg]);
                }

                StartCoroutine(StartCountdown_bonusgame1());
                EndReward(end_game1[userArg]);

                for (int i = 0; i < buttons_game1.Length; i++)
                {
                    buttons_game1[i].interactable = false;
                }
            }
            else
            {
                // States 0 and 1 show money from the bet and state 3 a multiplier. State 3 also
                // sets gameState to 2 and shows moneyWin[0] in the result panel after 3 s. Other
                // states leave the box without a label.
                if (spinState == 0)
                {
                    RewardText(money_bonusgame1[userArg], slotMgr.GetSlotService.minBet, percents);
                }
                else if (spinState == 3)
                {
                    Money_Bonusgame2_Show(money_bonusgame2[userArg], percents);
                    List<int> lstMoney = slotMgr.serverResult.spinData.moneyWin;
                    int Money_player = lstMoney[0];
                    gameState = 2;
                    StartCoroutine(StartCountdown_bonusgame2(3, Money_player));
                }
                else if (spinState == 1)
                {
                    RewardText(money_bonusgame1[userArg], slotMgr.GetSlotService.minBet, percents);
                }

            }
        }

        /// <summary>
        /// The reward table is loaded on the first call for the minigameID of that moment and
        /// reused until ClearMiniGame. States 0 and 1 read reward1 and state 3 reads reward2. Any other
        /// state returns 1, and a non-numeric entry makes int.Parse throw.
        /// </summary>
        int getPercent(int rewardIndex, int spinState)
        {
            int percents = 1;
            if (rewardObj == null) rewardObj = GameData.AsData<GameData.Slot.MiniGame1>.Get(minigameID);
            Utils.Logger.LogWarning("getPercent", rewardIndex, spinState, MIUtils.JsonGet(rewardObj.reward1), MIUtils.JsonGet(rewardObj.reward2));
            if (spinState == 0) percents = int.Parse(rewardObj.reward1[rewardIndex].ToString());
            else if (spinState == 1) percents = int.Parse(rewardObj.reward1[rewardIndex].ToString());
            else if (spinState == 3) percents = int.Parse(rewardObj.reward2[rewardIndex].ToString());
            return percents;
        }

        /// <summary>
        /// Records the box first so an auto pick cannot choose it again, then starts the server
        /// request, whose answer ShowReward handles through Update.
        /// </summary>
        public void OpenRewards(int index)
        {
            listIndexOpens.Add(index);
            StartCoroutine(ServerMinigameSpin(index));


            isReward = true;
            isInSpin = true;
            // In stage two every button locks after one pick. In stage one only the chosen box
            // locks, so more boxes can be opened until a -1 reward.
            if (gameState > 0)
            {
                OpenItemReward(show_game2[index]);
                if (disable_game2.Length > 0)
                {
                    DisableRewardDefault(disable_game2[index]);
                }
                for (int i = 0; i < button_game2.Length; i++)
                {
                    button_game2[i].interactable = false;
                }
            }
            else
            {
                OpenItemReward(show_game1[index]);
                if (disable_game1.Length > 0)
                {
                    DisableRewardDefault(disable_game1[index]);
                }
                buttons_game1[index].interactable = false;
            }
        }

        public void OpenBoxAuto()
        {
            // After stage two's pick, the next auto tick closes the bonus.
            if (gameState >= 2)
            {
                ClosePrefab(null);
                return;
            }
            // Stage one has ended but stage two's panel opens 3 s later: no box of either stage to pick yet.
            if (gameState == 1 && !Bonusgame2.activeSelf) return;
            // Max is the last valid index of the current stage's box array.
            int Max = show_game1.Length - 1;
            if (gameState > 0) Max = show_game2.Length - 1;
            var index = RandRomIndex(Max);
            OpenRewards(index);
        }
        public void OpenBoxManual(int index)
        {
            // A manual click turns auto play off and drops its timer, so the timer cannot open
            // another box afterwards.
            AutoPlay = false;
            DeleteAutoTimer();
            OpenRewards(index);
        }
        int RandRomIndex(int Max)
        {
            // Integer Random.Range excludes its upper bound, hence Max + 1: Max 8 draws from 0 to
            // 8. The loop redraws until it hits an index not in listIndexOpens.
            int index = UnityEngine.Random.Range(0, Max + 1);
            while (listIndexOpens.Contains(index)) index = UnityEngine.Random.Range(0, Max + 1);
            return index;
        }

        public void OpenPanelResultMiniGame(int money)
        {
            if (Bonusgame1 != null) Bonusgame1.SetActive(false);
            if (Bonusgame2 != null) Bonusgame2.SetActive(false);
            if (PanelResultMiniGame != null) PanelResultMiniGame.SetActive(true);
            if (Money_RECEIVE != null) Money_RECEIVE.text = money.ToString();
        }

        public void OpenItemReward(GameObject itemreward)
        {
            if (itemreward != null)
            {
                itemreward.SetActive(true);
            }
        }

        /// <summary>
        /// Locks only stage-one buttons; nothing else changes.
        /// </summary>
        public void GameOver()
        {
            for (int i = 0; i < buttons_game1.Length; i++)
            {
                buttons_game1[i].interactable = false;
            }
        }
        public void OnGameOver()
        {
            // Opened indices are kept per stage, so stage two starts with every box pickable.
            listIndexOpens = new List<int>();
            if (Bonusgame1 != null) Bonusgame1.SetActive(false);
            if (Bonusgame2 != null) Bonusgame2.SetActive(true);
        }

        public void RewardText(Text reward, int money, int money_choose)
        {

            // Integer division truncates: money 1000 with money_choose 150 gives 1500, and money 5
            // with 150 gives 7.
            int num_money = (money * money_choose) / (100);
            reward.text = num_money.ToString();
        }

        public void DisableRewardDefault(GameObject itemreward)
        {
            if (itemreward != null)
            {
                itemreward.SetActive(false);
            }
        }

        public void EndReward(GameObject endreward)
        {
            if (endreward != null)
            {
                endreward.SetActive(true);
            }
        }

        public void Money_Bonusgame2_Show(Text reward_bonusgame_2, int money)
        {
            reward_bonusgame_2.gameObject.SetActive(true);
            // Integer division drops the fraction: 250 becomes X2 and 99 becomes X0.
            var money_bonus = money / 100;
            reward_bonusgame_2.text = "X" + money_bonus.ToString();
        }
    }
}
