// Tai Xiu and the small tables (issue 5): Tai Xiu, soi cau, round detail, High-Low, Bau Cua, Chan Le.
// The Player's typed commands, after logging in (wait 5 / call LoginPanelMgr.SocialLogin / wait 3 /
// call CreateCharacterPanelMgr.CreateCharacter "taixiu01"):
//   call GameButtonItem[mini_taixiu].OpenGame
//   push AddTXInfoListenerResp 13u16 1u8 {"matchID": 1001i64, "state": 1u8, "duration": 40u32, "bet": [1500000i64, 2300000i64], "team": [12i32, 17i32]} {"dices": [1u8, 2u8, 3u8]} 20000i64 0i64
//   push GetTXHistoryResp [{"matchID": 999i64, "dices": [6u8, 5u8, 4u8]}, {"matchID": 998i64, "dices": [1u8, 2u8, 3u8]}]
//   call UITaiXiuManager.openBetTai / addMoneyToBetting1 5 / multiplyBy1k / addMoneyToBetting2 10000 / addMoneyToBeted
//   push EnterServiceResp 302u16 7u16
//   push OnGetTXResult 1u8 {"matchID": 1001i64, "state": 2u8, "duration": 5u32, "bet": [0i64, 0i64], "team": [0i32, 0i32]} {"dices": [6u8, 5u8, 4u8]}
//   push LeaveServiceResp 302u16 29400i32 1u8 0u16
//   call UITaiXiuManager.OnPressOpenSoiCau / call SoicauMgr.ShowNodes1 false / call SoicauMgr.CloseSoiCau
//   click NoteLuotUIView[Note1].btnChiTiet, then push GetTXMatchInfoResp / GetTXMatchDetailResp
//   call UITaiXiuManager.SetPlayXu / OnPressOpenXephang / OnPressOpenHDSD / OnPressOpenInfo / CloseMiniGame
//   call GameButtonItem[mini_highlow].OpenGame / call UIHighLowManager.OnPressPlay / OnPressUpButton / ShowCard 260u16
//   call GameButtonItem[mini_baucua].OpenGame / call UIBauCuaMgr.CloseMiniGame
//   call GameButtonItem[btn_chanle].OpenGame / call UIGameMgr.EnterService 601 / push EnterServiceResp 601u16 0u16 /
//   push EnterRoomResp 601u16 1u16 0i32 [{"playerId": 100001i32, "name": "taixiu01", "slot": 0i32, "money": 50000i64, "profile_avatar": 1i32}]
//   click UIChanLeManager.chipCuocSelected10k / click UIChanLeManager.slotButtonChan / click UIChanLeManager.exitGameTypeButton /
//   push LeaveServiceResp 601u16 0i32 0u8 0u16
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KBEngine;
using Player;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TaiXiuTests
{
    /// <summary>
    /// Values of the round's "state" field as Info builds it. The tests use them as the table's
    /// phases: players wait for a round, then bet, then the result is shown.
    /// </summary>
    const byte Wait = 0, Bet = 1, Score = 2;

    /// <summary>
    /// Builds a fresh command interpreter for every line and discards its output. A line therefore
    /// runs exactly as the typed command would, and the assertions read the game state directly
    /// instead of the printed text.
    /// </summary>
    static void Run(ServerHost host, string line) => new Commands(host, TextWriter.Null).Run(line);

    /// <summary>
    /// Boots and logs in a game, then opens Tai Xiu from its menu tile. It waits up to 10 s for the
    /// round-detail panel, the soi cau panel and the Tai Xiu panel to exist, and for the Tai Xiu
    /// panel to be active. Later steps read all three through their Instance properties, so all
    /// three must be ready first.
    /// </summary>
    static ServerHost OpenTaiXiu()
    {
        var host = Game.Boot();
        Game.Login(host);
        Run(host, "call GameButtonItem[mini_taixiu].OpenGame");
        Assert.True(Runner.RunUntil(() => SoicauMgr.Instance != null && ChiTietPhienMgr.Instance != null
            && UITaiXiuManager.Instance != null && UITaiXiuManager.Instance.isActiveAndEnabled, 10), Commands.Screen());
        return host;
    }

    static UITaiXiuManager TX => UITaiXiuManager.Instance;

    /// <summary>
    /// The first entry of "bet" and of "team" is Xiu and the second is Tai. For example, Betting
    /// passes 12 and 17 players, and the table then shows 12 in txtXiuCCU and 17 in txtTaiCCU.
    /// </summary>
    static Dictionary<string, object> Info(long match, byte state, uint duration, long xiu = 0, long tai = 0, int xiuPlayers = 0, int taiPlayers = 0) =>
        new Dictionary<string, object> { ["matchID"] = match, ["state"] = state, ["duration"] = duration,
            ["bet"] = new List<object> { xiu, tai }, ["team"] = new List<object> { xiuPlayers, taiPlayers } };

    static Dictionary<string, object> Dices(byte a, byte b, byte c) => new Dictionary<string, object> { ["dices"] = new List<object> { a, b, c } };

    static Dictionary<string, object> Round(long match, byte a, byte b, byte c) =>
        new Dictionary<string, object> { ["matchID"] = match, ["dices"] = new List<object> { a, b, c } };

    /// <summary>
    /// Asserts that the host accepted the message name. A misspelled method fails here, with the
    /// name as the message, instead of timing out later.
    /// </summary>
    static void Push(ServerHost host, string method, params object[] args) => Assert.True(host.Game.Push(method, args), method);

    /// <summary>
    /// Runs frames until the condition holds or the time runs out. On failure, the current screen
    /// dump becomes the assertion message.
    /// </summary>
    static void Until(Func<bool> done, double seconds = 10) => Assert.True(Runner.RunUntil(done, seconds), Commands.Screen());

    /// <summary>Runs frames that move the clock on by the given seconds in steps of 0.1 s (a coroutine goes one wait per frame).</summary>
    static void Forward(double seconds)
    {
        for (double t = 0; t < seconds; t += 0.1) UnityHost.Step(0.1f);
    }

    /// <summary>
    /// Stops stepping as soon as the condition holds, so it never runs past the moment being
    /// checked. The final check still fails, with the screen dump, if the time limit came first.
    /// </summary>
    static void ForwardUntil(Func<bool> done, double seconds)
    {
        for (double t = 0; t < seconds && !done(); t += 0.1) UnityHost.Step(0.1f);
        Assert.True(done(), Commands.Screen());
    }

    /// <summary>
    /// An argument matches only by object.Equals on the boxed values, so the type must match as
    /// well as the number. A recorded (ushort)13 does not match an int 13, which is why the callers
    /// cast every argument to the type the client sends.
    /// </summary>
    static bool Called(ServerHost host, string method, params object[] args) =>
        host.Game.Calls.Any(c => c.method == method && c.args.Length == args.Length && c.args.Zip(args, (a, b) => Equals(a, b)).All(x => x));

    static int CallCount(ServerHost host, string method) => host.Game.Calls.Count(c => c.method == method);

    /// <summary>A Ruby table in BET, as the listener answer brings it.</summary>
    static void Betting(ServerHost host, long match = 1001, uint duration = 40)
    {
        // The two trailing longs are the player's own stakes, Xiu first: 20000 on Xiu shows as
        // "20.000" and 0 on Tai shows as "0".
        Push(host, "AddTXInfoListenerResp", (ushort)13, (byte)1, Info(match, Bet, duration, 1500000, 2300000, 12, 17), Dices(1, 2, 3), 20000L, 0L);
        // Waiting for the Tai player count is the sign that this message has been applied.
        Until(() => TX.txtTaiCCU.text == "17");
    }

    static void History(ServerHost host, params Dictionary<string, object>[] rounds)
    {
        Push(host, "GetTXHistoryResp", rounds.Cast<object>().ToList());
        // Waits until the result list holds exactly as many rounds as were sent. Callers use it
        // only when the list starts empty.
        Until(() => TX.listResult.Count == rounds.Length);
    }

    [Fact]
    public void Opening_Tai_Xiu_subscribes_for_Ruby_and_the_answers_fill_the_table()
    {
        var host = OpenTaiXiu();
        try
        {
            // Opening asks for Ruby (currency 1) on service 13 and requests its history.
            Until(() => Called(host, "AddServiceInfoListenerReq", (ushort)13, 1));
            Assert.True(Called(host, "GetTXHistoryReq", (byte)1));
            // Opening also sends a remove for currency NONE. This accounts for the second removal
            // counted when the panel closes.
            Assert.True(Called(host, "RemoveServiceInfoListenerReq", (ushort)13, (int)CARDDEF.MONEY.NONE));

            Betting(host);
            Assert.Equal("12", TX.txtXiuCCU.text);
            Assert.Equal("1.500.000", TX.txtXiuTotalBeted.text);
            Assert.Equal("2.300.000", TX.txtTaiTotalBeted.text);
            Assert.Equal("20.000", TX.txtXiuBeted.text);
            Assert.Equal("0", TX.txtTaiBeted.text);
            Assert.Equal("00:40", TX.timerTextBetting.text);
            Assert.Equal(GameData.LanguageData.GetContent(121), TX.timerTextBetting_Status.text);

            // A message for the other currency or another game is dropped.
            Push(host, "AddTXInfoListenerResp", (ushort)13, (byte)0, Info(7, Bet, 40, 1, 1, 99, 99), Dices(1, 2, 3), 0L, 0L);
            Push(host, "AddTXInfoListenerResp", (ushort)18, (byte)1, Info(7, Bet, 40, 1, 1, 98, 98), Dices(1, 2, 3), 0L, 0L);
            History(host, Round(999, 6, 5, 4), Round(998, 1, 2, 3), Round(1000, 2, 2, 3));
            Assert.Equal("17", TX.txtTaiCCU.text);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Switching_to_Xu_moves_the_subscription_and_bets_go_to_the_Xu_service_as_gold()
    {
        var host = OpenTaiXiu();
        try
        {
            Run(host, "call UITaiXiuManager.SetPlayXu");
            Until(() => Called(host, "AddServiceInfoListenerReq", (ushort)13, 0));
            Assert.True(Called(host, "RemoveServiceInfoListenerReq", (ushort)13, 1));
            Assert.True(Called(host, "GetTXHistoryReq", (byte)0));
            // In Xu mode the Tai total is drawn in yellow.
            Assert.Equal(Color.yellow, TX.txtTaiTotalBeted.color);

            Push(host, "AddTXInfoListenerResp", (ushort)13, (byte)1, Info(5, Bet, 40, 1, 1, 3, 3), Dices(1, 2, 3), 0L, 0L);
            // Only this currency-0 message carries 5 Tai players, so waiting for "5" confirms that
            // the Xu message was applied.
            Push(host, "AddTXInfoListenerResp", (ushort)13, (byte)0, Info(5, Bet, 40, 700, 800, 4, 5), Dices(1, 2, 3), 0L, 0L);
            Until(() => TX.txtTaiCCU.text == "5");
            Run(host, "call UITaiXiuManager.openBetXiu");
            Run(host, "call UITaiXiuManager.addMoneyToBetting2 5000");
            Run(host, "call UITaiXiuManager.addMoneyToBeted");
            // The Xu stake travels in the first long, on service 301. Compare the Ruby bets below,
            // which use service 302 and the second long. The last int is the side: 0 for Xiu and 1
            // for Tai.
            Until(() => Called(host, "EnterServiceReq", (ushort)301, 5000L, 0L, 0));
            Assert.Equal(1, CallCount(host, "EnterServiceReq"));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Keypad_bet_sends_the_typed_amount_and_a_refused_bet_shows_the_error_popup()
    {
        var host = OpenTaiXiu();
        try
        {
            Betting(host);
            // The expected 25.000 comes from digits being appended and removed: 1, then 12, back
            // to 1 by the subtraction, then 15, then ×1000 gives 15.000, and adding 10.000 gives
            // 25.000.
            foreach (var line in new[] { "openBetTai", "addMoneyToBetting1 1", "addMoneyToBetting1 2", "subMoneyFromBetting",
                                         "addMoneyToBetting1 5", "multiplyBy1k", "addMoneyToBetting2 10000" })
                Run(host, "call UITaiXiuManager." + line);
            Assert.Equal("25.000", TX.txtTaiBetInput.text);
            Assert.Equal("0", TX.txtXiuBetInput.text);
            Run(host, "call UITaiXiuManager.addMoneyToBeted");
            Until(() => Called(host, "EnterServiceReq", (ushort)302, 0L, 25000L, 1));
            // A sent bet clears the input and closes the bet table.
            Assert.Equal("0", TX.txtTaiBetInput.text);
            Assert.False(TX.betTable.activeSelf);

            // Cancel sends nothing.
            Run(host, "call UITaiXiuManager.openBetXiu");
            Run(host, "call UITaiXiuManager.addMoneyToBetting2 5000");
            Run(host, "call UITaiXiuManager.closeTable");

            // Error 7 for service 302 appears as a popup naming the service and the code.
            Push(host, "EnterServiceResp", (ushort)302, (ushort)7);
            Until(() => Commands.Screen().Contains("Dịch vụ 302 (EnterService) lỗi 7."));
            // The bet info for Ruby carries Xiu 0 and Tai 25000, which is why the Tai figure is
            // updated.
            Push(host, "OnGetTXBetInfo", (byte)1, 0L, 25000L);
            Until(() => TX.txtTaiBeted.text == "25.000");
            Assert.Equal(1, CallCount(host, "EnterServiceReq"));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Bets_go_out_only_in_BET_and_keep_amounts_beyond_32_bits()
    {
        var host = OpenTaiXiu();
        try
        {
            Betting(host);
            foreach (var line in new[] { "openBetXiu", "addMoneyToBetting1 5", "multiplyBy1k", "multiplyBy1k", "multiplyBy1k", "addMoneyToBeted" })
                Run(host, "call UITaiXiuManager." + line);
            Until(() => Called(host, "EnterServiceReq", (ushort)302, 0L, 5000000000L, 0));

            // Once SCORE arrives, the table must refuse bets. Half a second later it is still
            // closed and no second request has gone out.
            Push(host, "OnGetTXInfo", (byte)1, Info(1001, Score, 5));
            Until(() => TX.timerTextBetting_Status.text == GameData.LanguageData.GetContent(122));
            foreach (var line in new[] { "openBetTai", "addMoneyToBetting2 1000", "addMoneyToBeted" })
                Run(host, "call UITaiXiuManager." + line);
            Runner.Run(0.5);
            Assert.False(TX.betTable.activeSelf);
            Assert.Equal(1, CallCount(host, "EnterServiceReq"));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void A_round_goes_wait_bet_score_with_its_countdowns_and_repeats_redraw_nothing()
    {
        var host = OpenTaiXiu();
        try
        {
            // The first WAIT after opening draws the score countdown; a repeated WAIT does not restart it.
            Push(host, "OnGetTXInfo", (byte)1, Info(1000, Wait, 15));
            Until(() => TX.timerTextScoring.text == "00:15");
            Assert.Equal(GameData.LanguageData.GetContent(123), TX.timerTextBetting_Status.text);
            Forward(2);
            // After 2 s the timer has moved on. A second WAIT for the same round must not put it
            // back to 00:15.
            Push(host, "OnGetTXInfo", (byte)1, Info(1000, Wait, 15));
            Runner.Run(0.5);
            Assert.NotEqual("00:15", TX.timerTextScoring.text);
            // Betting is refused during WAIT, so the table does not open.
            Run(host, "call UITaiXiuManager.openBetTai");
            Assert.False(TX.betTable.activeSelf);

            // BET opens the table and starts the betting countdown once; later BET messages only refresh the totals.
            Push(host, "OnGetTXInfo", (byte)1, Info(1001, Bet, 30, 100, 200, 1, 2));
            Until(() => TX.timerTextBetting.text == "00:30");
            Assert.Equal(GameData.LanguageData.GetContent(121), TX.timerTextBetting_Status.text);
            Forward(2);
            // Only the totals change here. The Tai player count 4 signals that the message was
            // handled, and the timer must not restart.
            Push(host, "OnGetTXInfo", (byte)1, Info(1001, Bet, 30, 300, 400, 3, 4));
            Until(() => TX.txtTaiCCU.text == "4");
            Assert.NotEqual("00:30", TX.timerTextBetting.text);
            Run(host, "call UITaiXiuManager.openBetTai");
            Assert.True(TX.betTable.activeSelf);

            // SCORE: result status, then after its duration the 20 s wait countdown.
            Push(host, "OnGetTXInfo", (byte)1, Info(1001, Score, 5));
            Until(() => TX.timerTextBetting_Status.text == GameData.LanguageData.GetContent(122));
            // SCORE lasts 5 s. Within 8 s the status should switch to the waiting text, with a
            // fresh 20 s countdown.
            ForwardUntil(() => TX.timerTextBetting_Status.text == GameData.LanguageData.GetContent(123), 8);
            Assert.Equal("00:20", TX.timerTextScoring.text);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void The_result_throws_the_dice_shows_sum_and_side_and_winnings_float_up()
    {
        var host = OpenTaiXiu();
        try
        {
            Betting(host);
            History(host, Round(999, 1, 2, 3), Round(1000, 6, 6, 6));
            // The sum 6 + 5 + 4 = 15 is more than 10, so the result is Tai, and the scoring timer
            // text shows the sum.
            Push(host, "OnGetTXResult", (byte)1, Info(1001, Score, 5), Dices(6, 5, 4));
            Until(() => TX.timerTextScoring.text == "15");
            Assert.Equal(new[] { 6, 5, 4 }, DiceMgr.Instance.GetComponentsInChildren<DiceMaster.Dice>().Select(d => d.face));
            Assert.True(Scenes.Get<GameObject>(TX, "taiTransform").activeSelf);
            Assert.False(Scenes.Get<GameObject>(TX, "xiuTransform").activeSelf);
            Assert.Equal(GameData.LanguageData.GetContent(122), TX.timerTextBetting_Status.text);
            // The result is appended after the two history rounds, as round 1001.
            Assert.Equal(1001, TX.listResult.Last().matchID);
            // With three results, the newest sits in note 2, and note 3 carries the border for the
            // round now in play.
            Assert.True(TX.lstNotes[2].LuotTai.activeSelf);
            Assert.True(TX.lstNotes[3].border.activeSelf);

            // The won amount 29400 floats up as "+29,400" and is hidden again within 3.5 s.
            Push(host, "LeaveServiceResp", (ushort)302, 29400, (byte)1, (ushort)0);
            var win = Scenes.Get<Text>(TX, "textWin");
            Until(() => win.text == "+29,400" && win.gameObject.activeInHierarchy);
            Forward(3.5);
            Assert.False(win.gameObject.activeSelf);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Xiu_is_a_sum_of_10_or_less()
    {
        var host = OpenTaiXiu();
        try
        {
            Betting(host);
            var tai = Scenes.Get<GameObject>(TX, "taiTransform");
            var xiu = Scenes.Get<GameObject>(TX, "xiuTransform");
            // The sum 4 + 3 + 3 = 10 is the largest Xiu sum.
            Push(host, "OnGetTXResult", (byte)1, Info(1001, Score, 5), Dices(4, 3, 3));
            Until(() => TX.timerTextScoring.text == "10");
            Assert.True(xiu.activeSelf && !tai.activeSelf);
            Assert.False(TX.listResult.Last().isTai);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void History_is_kept_oldest_first_and_the_strip_shows_the_newest_before_the_current_round()
    {
        var host = OpenTaiXiu();
        try
        {
            // Ten rounds (as many as the strip's slots), sent newest first; 1009 is the only Tai.
            var rounds = Enumerable.Range(0, 10).Select(i => Round(1009 - i, (byte)(i == 0 ? 6 : 1), (byte)(i == 0 ? 6 : 1), 1)).ToArray();
            History(host, rounds);
            // The rounds arrive newest first but are stored in ascending order, 1000 through 1009.
            Assert.Equal(Enumerable.Range(1000, 10).Select(i => (long)i), TX.listResult.Select(r => r.matchID));
            // With ten results, the newest (1009, the only Tai) is in note 8, and the border is in
            // note 9.
            Assert.True(TX.lstNotes[8].LuotTai.activeSelf);
            Assert.True(TX.lstNotes[9].border.activeSelf);
            // GetMatchId gives the id of the round after the given one, and 0 for the newest
            // round.
            Assert.Equal(1001, TX.GetMatchId(1000));
            Assert.Equal(0, TX.GetMatchId(1009));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Soi_cau_draws_the_charts_from_the_results_and_its_toggles_hide_them()
    {
        var host = OpenTaiXiu();
        try
        {
            // This produces 26 rounds: 100 to 124, whose first die cycles through 1 to 6, followed
            // by round 200 rolling 6, 5, 4.
            var rounds = Enumerable.Range(0, 25).Select(i => Round(100 + i, (byte)(1 + i % 6), 2, 3)).ToList();
            rounds.Add(Round(200, 6, 5, 4));
            History(host, rounds.ToArray());
            Run(host, "call UITaiXiuManager.OnPressOpenSoiCau");
            var sc = SoicauMgr.Instance;
            Assert.True(sc.isActiveAndEnabled);
            Assert.Equal("Tài  15  (6 - 5 - 4)", Scenes.Get<Text>(sc, "textResultRecent").text);
            // The sum chart and the die-1 chart each hold only the last 20 rounds, while GridFour
            // has one cell for each of the 26.
            Assert.Equal(20, Scenes.Get<Transform>(sc, "SumNodes").childCount);
            Assert.Equal(26, Scenes.Get<Transform>(sc, "GridFour").childCount);
            var nodes1 = Scenes.Get<Transform>(sc, "Nodes1");
            Assert.Equal(20, nodes1.Cast<Transform>().Count(t => t.gameObject.activeSelf));
            // The newest round's die 1 (6) sits on the row of value 6.
            Assert.Equal(240f, nodes1.GetChild(19).localPosition.y);
            Run(host, "call SoicauMgr.ShowNodes1 false");
            Run(host, "call SoicauMgr.ShowSum false");
            Assert.False(nodes1.gameObject.activeSelf);
            Assert.False(Scenes.Get<Transform>(sc, "SumNodes").gameObject.activeSelf);
            Run(host, "call SoicauMgr.CloseSoiCau");
            Assert.False(sc.gameObject.activeSelf);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Soi_cau_streak_board_starts_a_column_on_each_change_and_after_six()
    {
        var host = OpenTaiXiu();
        try
        {
            // Tai Tai | Xiu Xiu Xiu | seven Tai: the seventh starts a new column.
            var sums = new byte[] { 6, 6, 1, 1, 1, 6, 6, 6, 6, 6, 6, 6 };
            History(host, sums.Select((d, i) => Round(300 + i, d, 3, 3)).ToArray());
            Run(host, "call UITaiXiuManager.OnPressOpenSoiCau");
            var board = Scenes.Get<Transform>(SoicauMgr.Instance, "GridThree");
            // Converts each cell's local position back into a column index and a row index,
            // rounding away small offsets.
            var cells = board.Cast<Transform>().Select(t => (col: Mathf.Round((t.localPosition.x + 382f) / 40.38f), row: Mathf.Round((96f - t.localPosition.y) / 38.5f))).ToList();
            // The expected cells are: a column of two Tai, then a column of three Xiu, then six
            // Tai filling column 2. The seventh Tai spills into column 3, row 0.
            var expected = new[] { (0, 0), (0, 1), (1, 0), (1, 1), (1, 2), (2, 0), (2, 1), (2, 2), (2, 3), (2, 4), (2, 5), (3, 0) };
            Assert.Equal(expected.Select(e => ((float)e.Item1, (float)e.Item2)), cells);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void A_history_item_opens_the_round_detail_with_tabs_rounds_and_pages()
    {
        var host = OpenTaiXiu();
        try
        {
            History(host, Round(998, 1, 2, 3), Round(999, 6, 5, 4), Round(1000, 2, 2, 3));
            Run(host, "click NoteLuotUIView[Note1].btnChiTiet");
            // Clicking note 1 asks for round 999: the detail for currency 1 at page 1, and its
            // info.
            Until(() => Called(host, "GetTXMatchDetailReq", (byte)1, 999L, 1));
            Assert.True(Called(host, "GetTXMatchInfoReq", (byte)1, 999L));
            Push(host, "GetTXMatchInfoResp", (ushort)302, (byte)1, new Dictionary<string, object> {
                ["matchID"] = 999L, ["dices"] = new List<object> { (byte)6, (byte)5, (byte)4 }, ["matchTime"] = 1765600000u,
                ["totalLowCashBet"] = 300000L, ["totalLowCashRet"] = 0L, ["totalHiCashBet"] = 450000L, ["totalHiCashRet"] = 882000L,
                ["totalLowGoldBet"] = 7000000L, ["totalLowGoldRet"] = 0L, ["totalHiGoldBet"] = 9000000L, ["totalHiGoldRet"] = 17640000L });
            var row = new Func<string, long, long, object>((name, bet, ret) => new Dictionary<string, object> {
                ["name"] = name, ["timeBet"] = 1765599990u, ["moneyBet"] = bet, ["moneyRet"] = ret });
            // The detail answer carries the Xiu rows, then the Tai rows, then the current page and
            // the page count: page 1 of 3.
            Push(host, "GetTXMatchDetailResp", (ushort)302, 999L, new List<object> { row("an", 300000, 0) },
                new List<object> { row("binh", 450000, 882000), row("chi", 1000, 1960) }, 1, 3);
            var ct = ChiTietPhienMgr.Instance;
            var tai = Scenes.Get<ChietTietPhienListUIView[]>(ct, "lstTai");
            // Both answers must be in: the totals come with the info, the rows with the detail.
            Until(() => Scenes.Get<Text>(ct, "TongDatTai").text == "450.000" && Scenes.Get<Text>(tai[1], "TenNguoiDat").text == "chi");
            Assert.Equal("999", Scenes.Get<Text>(ct, "txtPhien").text);
            Assert.Equal("15", Scenes.Get<Text>(ct, "txtScore").text);
            Assert.Equal("dice6", Scenes.Get<Image>(ct, "imgdice1").sprite.name);
            // Tai totals come from the "Hi" fields and Xiu totals from the "Low" fields. Cash is
            // used here because the view is in Ruby.
            Assert.Equal("882.000", Scenes.Get<Text>(ct, "TongHoanTai").text);
            Assert.Equal("300.000", Scenes.Get<Text>(ct, "TongDatXiu").text);
            // Two Tai rows arrived, so only the first two Tai slots are shown.
            Assert.Equal(new[] { true, true, false }, tai.Take(3).Select(r => r.gameObject.activeSelf));
            Assert.Equal(3, ct.pages.Count(p => p.gameObject.activeSelf));
            Assert.True(ct.pages[0].Actived.gameObject.activeSelf);

            // Switching to gold asks again from page 1 with currency 0. NextPage then asks for
            // page 2.
            Run(host, "call ChiTietPhienMgr.OpenGoldHistory");
            Until(() => Called(host, "GetTXMatchDetailReq", (byte)0, 999L, 1));
            Run(host, "call ChiTietPhienMgr.NextPage");
            Until(() => Called(host, "GetTXMatchDetailReq", (byte)0, 999L, 2));
            Push(host, "GetTXMatchDetailResp", (ushort)301, 999L, new List<object>(), new List<object>(), 2, 3);
            Until(() => ct.pages[1].Actived.gameObject.activeSelf);
            // After switching to gold, the Tai total reads totalHiGoldBet from the info already
            // received.
            Assert.Equal("9.000.000", Scenes.Get<Text>(ct, "TongDatTai").text);
            Run(host, "call ChiTietPhienMgr.OpenPage 3");
            Until(() => Called(host, "GetTXMatchDetailReq", (byte)0, 999L, 3));
            Run(host, "call ChiTietPhienMgr.OpenPhien true");
            // OpenPhien true moves on to round 1000. It asks for that round's info with currency 1
            // and its detail with currency 0 at page 1.
            Until(() => Called(host, "GetTXMatchInfoReq", (byte)1, 1000L) && Called(host, "GetTXMatchDetailReq", (byte)0, 1000L, 1));
            Run(host, "call ChiTietPhienMgr.ClosePopup");
            Assert.False(ct.gameObject.activeSelf);
            // A note given its round id reports it when its button (the prefab's own) is clicked.
            long clicked = 0;
            // Replaces the note's click handler so the reported id can be captured.
            TX.lstNotes[3].onClick = id => clicked = id;
            Run(host, "call NoteLuotUIView[Note3].SetMatchId 1001i64");
            Run(host, "click NoteLuotUIView[Note3].btnChiTiet");
            Assert.Equal(1001, clicked);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Ranking_help_and_info_open_and_close_and_closing_Tai_Xiu_unsubscribes()
    {
        var host = OpenTaiXiu();
        try
        {
            // Each popup is opened and then closed. Its title must appear on a screen line under
            // PopupCanvas/TaiXiu while it is open and be gone after closing.
            foreach (var (open, close, title) in new[] {
                ("OnPressOpenXephang", "XepHangTaiXiuMgr.ClosePopup", "Xếp hạng"),
                ("OnPressOpenHDSD", "ClosePopup[TaiXiuHuongDan(Clone)].OnPressClosePopup", "Hướng dẫn"),
                ("OnPressOpenInfo", "ClosePopup[TaiXiuInfo(Clone)].OnPressClosePopup", "Thông tin") })
            {
                Run(host, "call UITaiXiuManager." + open);
                Assert.Contains("PopupCanvas/TaiXiu", Commands.Screen().Split('\n').First(l => l.EndsWith(": " + title)));
                Run(host, "call " + close);
                Assert.DoesNotContain(": " + title, Commands.Screen());
            }
            Run(host, "call UITaiXiuManager.CloseMiniGame");
            // Closing makes the second removal: the first was the NONE removal sent on opening,
            // and this one is for Ruby on service 13.
            Until(() => !TX.gameObject.activeSelf && CallCount(host, "RemoveServiceInfoListenerReq") == 2);
            Assert.True(Called(host, "RemoveServiceInfoListenerReq", (ushort)13, 1));
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    /// <summary>
    /// Reads the High-Low manager's "history" field, which holds the cards dealt in the current
    /// game.
    /// </summary>
    static List<CardInfo> Cards(UIHighLowManager hl) => Scenes.Get<List<CardInfo>>(hl, "history");

    static ServerHost OpenHighLow()
    {
        var host = Game.Boot();
        Game.Login(host);
        Run(host, "call GameButtonItem[mini_highlow].OpenGame");
        Until(() => UIHighLowManager.Instance != null && UIHighLowManager.Instance.isActiveAndEnabled);
        return host;
    }

    [Fact]
    public void High_Low_plays_keeps_the_last_eight_cards_counts_aces_and_restarts_when_idle()
    {
        var host = OpenHighLow();
        try
        {
            var hl = UIHighLowManager.Instance;
            var message = Scenes.Get<Text>(hl, "messageText");
            Assert.Equal("Click Play để chọn lá bài đầu tiên", message.text);
            Run(host, "call UIHighLowManager.OnPressPlay");
            Forward(3.5);
            // Dealing the first card takes up to 3.5 s, after which the history holds exactly one
            // card.
            Assert.Single(Cards(hl));
            Assert.False(Scenes.Get<GameObject>(hl, "buttonPlay").activeSelf);
            // Waiting for a guess: the idle timer counts down from 02:00.
            Assert.Equal("01:59", Scenes.Get<Text>(hl, "timeText").text);

            // A guess "up", then four aces and five more shown directly: three ace markers, the last eight cards.
            Run(host, "set UIHighLowManager.isUp true");
            foreach (var card in new ushort[] { 260, 257, 258, 259, 260, 260, 260, 260, 260 })
            {
                Run(host, "call UIHighLowManager.ShowCard " + card + "u16");
                Forward(3.5);
            }
            Assert.Equal("Nổ hũ, Giàu to", message.text);
            Assert.All(Scenes.Get<GameObject[]>(hl, "A_ObjectFront"), a => Assert.True(a.activeSelf));
            var shown = Scenes.Get<Transform>(hl, "historyTrans").Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
            // Only the last eight cards stay visible in the strip, and every card after the first
            // of those eight must read "A".
            Assert.Equal(8, shown.Count);
            Assert.All(shown.Skip(1), t => Assert.Equal("A", t.GetComponent<Text>().text));
            // Once the guesses end here, the up button is no longer interactable.
            Assert.False(Scenes.Get<Button>(hl, "upButton").interactable);
            Assert.Empty(UnityHost.Exceptions);

            // Left idle, the game restarts when the timer runs out.
            Forward(100);
            Assert.Equal("Click Play để chọn lá bài đầu tiên", message.text);
            Assert.Empty(Cards(hl));
            Assert.True(Scenes.Get<GameObject>(hl, "buttonPlay").activeSelf);

            Run(host, "call UIHighLowManager.CloseMiniGame");
            Until(() => !hl.gameObject.activeSelf);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void High_Low_guess_loses_only_when_the_next_card_goes_the_other_way_ace_high()
    {
        var host = OpenHighLow();
        try
        {
            var hl = UIHighLowManager.Instance;
            var message = Scenes.Get<Text>(hl, "messageText");
            bool lost = false, won = false;
            // Tries seeds until at least one loss and one real win have been seen, up to seed 59.
            for (int seed = 1; seed < 60 && !(lost && won); seed++)
            {
                UnityEngine.Random.InitState(seed);
                Run(host, "call UIHighLowManager.OnPressPlay");
                Forward(3.5);
                var first = Cards(hl)[0];
                // An ace counts as 14, so nothing can beat it going up; in that case the guess is
                // down instead.
                bool up = first.cardnumber != 1;
                Run(host, "call UIHighLowManager." + (up ? "OnPressUpButton" : "OnPRessDownButton"));
                Forward(3.5);
                var next = Cards(hl)[1];
                int a = first.cardnumber == 1 ? 14 : first.cardnumber, b = next.cardnumber == 1 ? 14 : next.cardnumber;
                // A guess loses only when the next card moves against it. Equal cards never lose.
                bool loses = up ? b < a : b > a;
                Assert.Equal(loses, message.text == "Bạn đã thua.Chúc bạn may mắn lần sau");
                lost |= loses;
                // A tie is not counted as a win, so that both outcomes are really covered.
                won |= !loses && a != b;
                // After a loss the game resets on its own within 4.5 s. After a win, Restart is
                // called. Either way the history must be empty before the next seed.
                Forward(loses ? 4.5 : 0);
                if (!loses) Run(host, "call UIHighLowManager.Restart");
                Assert.Empty(Cards(hl));
            }
            Assert.True(lost && won);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Bau_Cua_opens_from_its_tile_and_closes()
    {
        var host = Game.Boot();
        try
        {
            Game.Login(host);
            Run(host, "call GameButtonItem[mini_baucua].OpenGame");
            Until(() => Commands.Screen().Contains("MiniGameCanvas/BauCua(Clone)/Title: Bầu Cua"));
            Run(host, "call UIBauCuaMgr.CloseMiniGame");
            Until(() => !Commands.Screen().Contains("BauCua(Clone)"));
            Assert.False(BSingleton<MiniGameMgr>.Instance.isMiniGameOpen);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void The_Ba_Cay_bet_slider_snaps_to_steps_counted_from_the_room_minimum()
    {
        var host = Game.Boot();
        try
        {
            Game.Login(host);
            Run(host, "call GameButtonItem[btn_bacay].OpenGame");
            Run(host, "call UIGameMgr.EnterService 201");
            Push(host, "EnterServiceResp", (ushort)201, (ushort)0);
            Push(host, "EnterRoomResp", (ushort)201, (ushort)1, 0, new List<object> { Seat(ClientApp.thePlayer.playerId, "me", 0, 50000) });
            Until(() => BSingleton<betSliderManager>.Instance != null && BSingleton<betSliderManager>.Instance.slider.maxValue > 0, 20);
            var bet = BSingleton<betSliderManager>.Instance;
            // Step is a tenth of the slider's range, truncated to an integer. For example, with
            // min 1000 and max 11000, step is 1000.
            float min = bet.slider.minValue, step = (int)((bet.slider.maxValue - min) / 10);
            Assert.True(min > 0);
            // The value is written with the invariant culture so that the decimal point parses. In
            // the example above, 1400 snaps to 1000 and 3600 snaps to 4000, the nearest whole step
            // counted from min.
            Run(host, "set betSliderManager.slider " + (min + 0.4f * step).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(min, bet.currentValue);
            Run(host, "set betSliderManager.slider " + (min + 2.6f * step).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(min + 3 * step, bet.currentValue);
        }
        finally { Game.Stop(host); }
    }

    /// <summary>
    /// Builds one seat entry in the shape the room messages carry.
    /// </summary>
    static Dictionary<string, object> Seat(int id, string name, int slot, long money) => new Dictionary<string, object> {
        ["playerId"] = id, ["name"] = name, ["slot"] = slot, ["money"] = money, ["profile_avatar"] = 1 };

    [Fact]
    public void Chan_Le_table_gets_its_room_events_runs_rounds_takes_bets_and_leaves_to_the_menu()
    {
        var host = Game.Boot();
        try
        {
            Game.Login(host);
            int me = ClientApp.thePlayer.playerId;
            Run(host, "call GameButtonItem[btn_chanle].OpenGame");
            Run(host, "call UIGameMgr.EnterService 601");
            Until(() => Called(host, "EnterServiceReq", (ushort)601, 0L, 0L, 0));
            Push(host, "EnterServiceResp", (ushort)601, (ushort)0);
            // Lan is in slot 0 and the local player in slot 2. The room list deliberately does not
            // start with the local player.
            Push(host, "EnterRoomResp", (ushort)601, (ushort)1, 0, new List<object> { Seat(me + 1, "lan", 0, 80000), Seat(me, "me", 2, 50000) });
            Until(() => SceneManager.GetActiveScene().name == "ChanLeScene" && UIChanLeManager.Instance != null
                && UIChanLeManager.Instance.PlayerChanLeManagerList.Count == 2, 20);
            var table = UIChanLeManager.Instance;
            // Seats are counted from the local player's slot: slot 0 is two seats on (of four).
            var pos = Scenes.Get<Transform[]>(table, "playerPos");
            // Seat positions are taken relative to the local slot, modulo 4. The local player, at
            // slot 2, is in pos 0; lan at slot 0 is (0 − 2) mod 4 = 2; minh, arriving later at
            // slot 3, is in pos 1.
            Assert.Equal("me", pos[0].GetComponentInChildren<PlayerChanLeManager>().nameText.text);
            Assert.Equal("lan", pos[2].GetComponentInChildren<PlayerChanLeManager>().nameText.text);

            // The round: wait message, betting at 52 s, the result with four discs at 40 s.
            var text = Scenes.Get<Text>(BSingleton<MessageMgr>.Instance, "textMessage");
            var timer = Scenes.Get<Text>(table, "timerText");
            // Waits up to 60 s for the betting countdown to reach 52 s, with the opening animation
            // played.
            ForwardUntil(() => timer.text == "00:52", 60);
            Assert.Equal("ĐẶC CƯỢC", text.text);
            Assert.Equal("Xocdia", table.animXocDia.lastPlayed);
            Run(host, "click UIChanLeManager.chipCuocSelected10k");
            Run(host, "click UIChanLeManager.slotButtonChan");
            // The bet comes off the own seat, not the room list's first one.
            Assert.Equal("40.000", pos[0].GetComponentInChildren<PlayerChanLeManager>().totalMoneyText.text);
            Assert.Equal("80.000", pos[2].GetComponentInChildren<PlayerChanLeManager>().totalMoneyText.text);

            Push(host, "OnPlayerEnterRoom", (ushort)601, (ushort)1, Seat(me + 2, "minh", 3, 70000));
            Until(() => table.PlayerChanLeManagerList.Count == 3);
            Assert.Equal("minh", pos[1].GetComponentInChildren<PlayerChanLeManager>().nameText.text);
            Push(host, "OnLeaveRoom", (ushort)601, (ushort)1, me + 1);
            Until(() => table.PlayerChanLeManagerList.Count == 2);
            // After lan leaves, that seat position holds no player object.
            Assert.Null(pos[2].GetComponentInChildren<PlayerChanLeManager>());
            Push(host, "OnGetMatchData", (ushort)601, new Dictionary<string, object> { ["serviceID"] = (ushort)601, ["hands"] = new List<object> {
                new Dictionary<string, object> { ["playerId"] = me, ["phase"] = (byte)0, ["duration"] = 10u, ["hand_len"] = 0, ["summon"] = new List<object>() } } });
            // A hand for the local player in the match data counts one player in battle.
            Until(() => Scenes.Get<int>(table, "playsInBattle") == 1);
            Push(host, "OnBattlePrepared", (ushort)601, (ushort)1);
            Until(() => Scenes.Get<bool>(table, "isPlay"));
            Push(host, "OnBattleStop", (ushort)601, (ushort)1);
            Until(() => !Scenes.Get<bool>(table, "isPlay"));

            // Within 15 s the countdown reaches 40 s. The result text shows, the reveal animation
            // plays, and every disc shows one of the table's disc sprites.
            ForwardUntil(() => timer.text == "00:40", 15);
            Assert.Equal("KẾT QUẢ", text.text);
            Assert.Equal("Mobat", table.animMobat.lastPlayed);
            Assert.All(table.DiaImageList, d => Assert.Contains(d.sprite, table.spriteDia));

            Run(host, "click UIChanLeManager.exitGameTypeButton");
            Until(() => Called(host, "LeaveServiceReq", (ushort)601));
            // Only the answer to the leave request takes the game back to the main menu scene.
            Push(host, "LeaveServiceResp", (ushort)601, 0, (byte)0, (ushort)0);
            Until(() => SceneManager.GetActiveScene().name == "MainMenu" && UIManager.Instance != null, 20);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }
}
