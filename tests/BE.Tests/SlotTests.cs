// Slots: the slot machine scene, Mini Poker and the mini slot, with bonus, free spins and history (issue 7).
// The game server plays no game: each answer is pushed with the exact types AvatarProxy unboxes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BE;
using KBEngine;
using Player;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each test boots its own ServerHost and drives the client through console-style commands and
/// direct calls. It answers every request by pushing a hand-built reply, and stops the host in
/// finally so that a failed assertion still shuts it down.
/// </summary>
public class SlotTests
{
    /// <summary>
    /// Slot1 enters this service first. The bet button moves on to 403, the picker's last level to
    /// 404, and the silver button to 401, as the bet-level test asserts.
    /// </summary>
    const ushort Sid = 402;

    // ---- helpers ----

    static void Run(ServerHost host, string command) => new Commands(host, TextWriter.Null).Run(command);

    /// <summary>
    /// Waits in real time through Runner. On timeout the assertion message carries the screen text
    /// and every recorded Unity exception, so a stuck wait shows where the client stopped.
    /// </summary>
    static void Until(Func<bool> done, double seconds = 30) => Assert.True(Runner.RunUntil(done, seconds), Commands.Screen() + string.Join("\n", UnityHost.Exceptions));

    /// <summary>Fast-forwards frames of 0.1 s (the game's clock, its coroutines and timers) until done; no network waits here.</summary>
    static void Fast(Func<bool> done, double gameSeconds = 30)
    {
        // Checks done before each 0.1 s step and fails once the counted time reaches the limit, so
        // a limit of 5 allows about 50 frames.
        for (double t = 0; !done(); t += 0.1)
        {
            Assert.True(t < gameSeconds, Commands.Screen() + string.Join("\n", UnityHost.Exceptions));
            UnityHost.Step(0.1f);
            Thread.Sleep(2);
        }
    }

    /// <summary>
    /// Steps the clock with no condition, for waits that only need game time to pass; 2.1 gives
    /// about 21 frames of 0.1 s.
    /// </summary>
    static void Advance(double gameSeconds)
    {
        for (double t = 0; t < gameSeconds; t += 0.1) { UnityHost.Step(0.1f); Thread.Sleep(2); }
    }

    /// <summary>
    /// Returns the arguments of every recorded call of that method, oldest first, so an index picks
    /// the nth request and Last picks the newest.
    /// </summary>
    static List<object[]> Sent(ServerHost host, string method) =>
        host.Game.Calls.Where(c => c.method == method).Select(c => c.args).ToList();

    /// <summary>
    /// Boxes each element into a List&lt;object&gt;, the shape in which pushed messages carry their
    /// arrays.
    /// </summary>
    static List<object> L<T>(IEnumerable<T> items) => items.Select(i => (object)i).ToList();

    /// <summary>
    /// Empty while no popup is active; otherwise the title and text joined by " | ", the form the
    /// tests compare against.
    /// </summary>
    static string Popup() => MessagePopup.instance != null && MessagePopup.instance.gameObject.activeInHierarchy
        ? MessagePopup.instance.Title.text + " | " + MessagePopup.instance.Info.text : "";

    /// <summary>
    /// Builds the saved state as SSOpenUIResp carries it, with lastMoney and x2 zeroed and each
    /// spinData row turned into a list. Bag(3, 0, 1, [-1, 1, -1, -1, -1]) is restored as a bonus
    /// round with box 1 already open.
    /// </summary>
    static Dictionary<string, object> Bag(int spinType, int spinState, int minigameID, params int[][] spinData) => new Dictionary<string, object>
    {
        ["spinType"] = spinType, ["spinState"] = spinState, ["minigameID"] = minigameID,
        ["spinData"] = spinData.Select(r => (object)L(r)).ToList(), ["lastMoney"] = 0, ["x2"] = 0,
    };

    /// <summary>
    /// Builds a spin result as SSSpinResp carries it. Missing item and slot arrays become empty
    /// lists and showSet is always empty, so each call states only what its test checks.
    /// </summary>
    static Dictionary<string, object> SpinData(int spinType, int spinState, short[] showLine, int[] moneyWin, int option = 0,
        int[] itemID = null, int[] itemHeld = null, short[][] slot = null) => new Dictionary<string, object>
    {
        ["spinType"] = spinType, ["spinState"] = spinState,
        ["itemID"] = L(itemID ?? new int[0]), ["itemHeld"] = L(itemHeld ?? new int[0]),
        ["slot"] = (slot ?? new short[0][]).Select(r => (object)L(r)).ToList(),
        ["showLine"] = L(showLine), ["showSet"] = new List<object>(), ["moneyWin"] = L(moneyWin), ["option"] = option,
    };

    /// <summary>
    /// Five reels of three symbol ids. After a spin each reel's cells hold the id minus one, so the
    /// first reel 2, 3, 1 ends as 1, 2, 0.
    /// </summary>
    static readonly short[][] Reels = { new short[] { 2, 3, 1 }, new short[] { 2, 2, 2 }, new short[] { 3, 2, 1 }, new short[] { 1, 2, 3 }, new short[] { 3, 2, 2 } };

    /// <summary>Logs in, opens slot1 from the lobby and answers the enter and the saved state (a plain NORMAL bag).</summary>
    static SceneSlotGame EnterSlot(ServerHost host, Dictionary<string, object> bag = null, int[] itemID = null, int[] itemHeld = null)
    {
        Game.Login(host);
        Run(host, "call GameButtonItem[btn_slot1].OpenGame");
        // Both conditions are needed: the scene must exist before its manager is read, and its
        // enter request is what gets answered next.
        Until(() => SceneSlotGame.Instance != null && Sent(host, "EnterServiceReq").Count > 0);
        var mgr = SceneSlotGame.Instance;
        // Result code 0 accepts the enter; only after that does the client ask for the saved
        // state.
        host.Game.Push("EnterServiceResp", Sid, (ushort)0);
        Until(() => Sent(host, "SSOpenUIReq").Count > 0);
        // The item id and held lists are empty unless the caller passes them.
        host.Game.Push("SSOpenUIResp", Sid, bag ?? Bag(0, 0, 0), L(itemID ?? new int[0]), L(itemHeld ?? new int[0]), (ushort)0);
        // slotBag is set once the saved state is handled; the short run after it lets the scene
        // finish reacting before the test reads it.
        Until(() => mgr.slotBag != null);
        Runner.Run(0.2);
        return mgr;
    }

    /// <summary>Presses spin, answers the SSSpinReq with data, and plays the round out.</summary>
    static void Spin(ServerHost host, SlotGameMgr mgr, Dictionary<string, object> data, string component = "SceneSlotGame")
    {
        // Counting the earlier requests lets Spin be used for any round, not only the first.
        int before = Sent(host, "SSSpinReq").Count;
        Run(host, "click " + component + ".btnSpin");
        // The request is awaited only after 2.1 s of game time, the delay this helper allows
        // between pressing spin and sending.
        Advance(2.1);
        Until(() => Sent(host, "SSSpinReq").Count > before);
        var req = Sent(host, "SSSpinReq").Last();
        // The reply echoes the service id from the request's first argument and takes its spin
        // type from the data, so the same helper answers slot1 and Mini Poker.
        host.Game.Push("SSSpinResp", 77L, (ushort)req[0], 0, (int)data["spinType"], (byte)0, data);
        // A set serverResult shows the reply was taken in; Fast then plays the reels out until the
        // machine can spin again.
        Until(() => mgr.serverResult != null);
        Fast(() => mgr.Slot.Spinable());
    }

    /// <summary>Answers a bonus pick: showLine [0, rewardIndex], the box in userArg.</summary>
    static void Pick(ServerHost host, SlotGameMgr mgr, int box, int spinState, short rewardIndex, int money = 0)
    {
        int before = Sent(host, "SSSpinReq").Count;
        Run(host, "call UIBonusGame.OpenBoxManual " + box);
        Until(() => Sent(host, "SSSpinReq").Count > before);
        // A bonus pick goes out as SSSpinReq with the service id and the box as a byte, in place
        // of a line count.
        Assert.Equal(new object[] { Sid, (byte)box }, Sent(host, "SSSpinReq").Last());
        // Spin type 3 marks a bonus pick; showLine[1] names the reward slot and moneyWin holds its
        // single amount.
        host.Game.Push("SSSpinResp", 78L, Sid, box, 3, (byte)0, SpinData(3, spinState, new short[] { 0, rewardIndex }, new[] { money }));
        // Waits until the result is stored while isWaittingResponse is still true.
        Until(() => mgr.serverResult != null && mgr.isWaittingResponse);
        Runner.Run(0.1);
    }

    static MiniGameItemOpen OpenMini(ServerHost host, string name) => new MiniGameItemOpen(host, name);

    /// <summary>Opens a mini game from its lobby tile (first click downloads, the second opens).</summary>
    sealed class MiniGameItemOpen
    {
        /// <summary>
        /// Used only for its constructor, which logs in, opens the tile and answers the enter; the
        /// test then finds the mini game in the scene itself.
        /// </summary>
        public MiniGameItemOpen(ServerHost host, string name)
        {
            Game.Login(host);
            Run(host, "call GameButtonItem[btn_" + name.ToLower() + "].OpenGame");
            Runner.Run(0.2);
            // The second click opens the game; the short run before it lets the first click's
            // download step go through.
            Run(host, "call GameButtonItem[btn_" + name.ToLower() + "].OpenGame");
            Until(() => Sent(host, "EnterServiceReq").Count > 0);
            // Answers with the service id the client asked for, so the same helper serves Mini
            // Poker's 411 and the mini slot's 421.
            host.Game.Push("EnterServiceResp", (ushort)Sent(host, "EnterServiceReq")[0][0], (ushort)0);
            Until(() => Sent(host, "SSOpenUIReq").Count > 0);
        }
    }

    // ---- jobs ----

    [Fact]
    public void Entering_slot1_builds_the_reels_enters_the_cheapest_ruby_service_and_restores_a_saved_bonus()
    {
        var host = Game.Boot();
        try
        {
            // Spin type 3 with minigame 1 and box 1 set in its row restores the bonus round.
            var mgr = EnterSlot(host, Bag(3, 0, 1, new[] { -1, 1, -1, -1, -1 }));
            Assert.Equal(3, mgr.Slot.Lines.Count);
            Assert.Equal(new[] { 1, 2, 3 }, mgr.Slot.Symbols.Select(s => s.id));
            Assert.Equal(5, mgr.Slot.Reels.Count);
            // EnterServiceReq carries the service id followed by three zeros.
            Assert.Equal(new object[] { Sid, 0, 0, 0 }, Sent(host, "EnterServiceReq").Single());
            // Entering also registers a service info listener as the pair 18 and the service id;
            // leaving removes the same pair.
            Assert.Contains(Sent(host, "AddServiceInfoListenerReq"), a => a.SequenceEqual(new object[] { (ushort)18, (int)Sid }));
            Assert.Equal(new object[] { Sid }, Sent(host, "SSOpenUIReq").Single());
            Assert.Equal("100", mgr.textBet.text);
            Assert.True(mgr.btnSpin.interactable);
            // The saved bonus round is opened again with box 1 shown open, with its amount.
            Assert.Equal(CARDDEF.SPIN.TYPE.MINIGAME, mgr.currentSpinType);
            Assert.True(mgr.uIBonusgame.gameObject.activeInHierarchy);
            Assert.True(mgr.uIBonusgame.show_game1[1].activeSelf);
            // 150 is the minimum bet of 100 times box 1's 150 percent reward.
            Assert.Equal("150", mgr.uIBonusgame.money_bonusgame1[1].text);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void A_saved_bonus_of_the_next_bet_level_reopens_after_a_spin()
    {
        var host = Game.Boot();
        try
        {
            var mgr = EnterSlot(host);
            // A plain winning spin, after which the bet button becomes usable again for the next
            // level.
            Spin(host, mgr, SpinData(0, 0, new short[] { 0 }, new[] { 500 }, option: 1, slot: Reels));
            Fast(() => mgr.btnBet.interactable);
            Run(host, "click SceneSlotGame.btnBet");
            Until(() => Sent(host, "EnterServiceReq").Count == 2);
            host.Game.Push("EnterServiceResp", (ushort)403, (ushort)0);
            Until(() => Sent(host, "SSOpenUIReq").Count == 2);
            // The saved bonus now belongs to service 403, whose bet is 1,000.
            host.Game.Push("SSOpenUIResp", (ushort)403, Bag(3, 0, 1, new[] { -1, 1, -1, -1, -1 }), L(new int[0]), L(new int[0]), (ushort)0);
            Until(() => mgr.uIBonusgame.gameObject.activeInHierarchy);
            Runner.Run(0.2);
            // Box 1 holds 1.5 times the bet of 1,000.
            Assert.Equal("1500", mgr.uIBonusgame.money_bonusgame1[1].text);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void A_saved_free_round_reopens_with_the_spins_left()
    {
        var host = Game.Boot();
        try
        {
            // Spin type 1 restores a free round. spinState 2 is shown as the spins left, and the
            // spin button stays off.
            var mgr = EnterSlot(host, Bag(1, 2, 0));
            Assert.Equal(CARDDEF.SPIN.TYPE.FREE, mgr.currentSpinType);
            Assert.True(mgr.ShowFree.activeInHierarchy);
            Assert.Equal("2", mgr.FreeText.text);
            Assert.False(mgr.btnSpin.interactable);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void An_unknown_enter_error_shows_the_service_error_popup_and_opens_nothing()
    {
        var host = Game.Boot();
        try
        {
            Game.Login(host);
            bool? entered = null;
            // Calls the enter directly to watch its callback, which reports true once the request
            // is sent and before any reply.
            UIGameMgr.Instance.SlotEnter("slot1", result => entered = result);
            Until(() => Sent(host, "EnterServiceReq").Count == 1 && entered == true);
            // The client has no entry for code 65535, so the popup names the service, the request
            // and the raw code.
            host.Game.Push("EnterServiceResp", Sid, (ushort)65535);
            Until(() => Popup() != "");
            Assert.Equal("Thông báo | Dịch vụ 402 (EnterService) lỗi 65535.", Popup());
            Run(host, "call MessagePopup.OnButtonOk");
            Runner.Run(0.3);
            // Every code the client does not know is NOTDEF: the same popup, with the code, and no retry.
            host.Game.Push("EnterServiceResp", Sid, (ushort)7);
            Until(() => Popup() != "");
            Assert.Equal("Thông báo | Dịch vụ 402 (EnterService) lỗi 7.", Popup());
            Advance(3);
            Runner.Run(0.5);
            // Neither error triggers a retry: there is still one enter request and no saved-state
            // request after more than 3 s.
            Assert.Single(Sent(host, "EnterServiceReq"));
            Assert.Empty(Sent(host, "SSOpenUIReq"));
            // The scene exists, but spin stays off because nothing was entered.
            Assert.False(SceneSlotGame.Instance.btnSpin.interactable);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Mini_poker_opens_from_its_tile_and_enters_its_cheapest_service()
    {
        var host = Game.Boot();
        try
        {
            OpenMini(host, "MiniPoker");
            var mp = UnityEngine.Object.FindObjectOfType<MiniPoker>();
            // Mini Poker's cheapest service is 411, and the request carries three zeros after it.
            Assert.Equal(new object[] { (ushort)411, 0, 0, 0 }, Sent(host, "EnterServiceReq").Single());
            Assert.Equal("1.000", mp.icon1k.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text);
            // Mini Poker shows one card per reel.
            Assert.Equal(1, mp.Slot.Reels[0].Cells.Count);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Bet_level_and_currency_leave_the_old_service_and_enter_the_new_one()
    {
        var host = Game.Boot();
        try
        {
            var mgr = EnterSlot(host);
            // One press of the bet button moves from 402 to 403: it leaves the old service, drops
            // its listener and enters the next.
            Run(host, "click SceneSlotGame.btnBet");
            Until(() => Sent(host, "EnterServiceReq").Count == 2);
            Assert.Equal(new object[] { Sid }, Sent(host, "LeaveServiceReq").Single());
            Assert.Contains(Sent(host, "RemoveServiceInfoListenerReq"), a => a.SequenceEqual(new object[] { (ushort)18, (int)Sid }));
            Assert.Equal((ushort)403, Sent(host, "EnterServiceReq")[1][0]);
            Assert.Equal("1,000", mgr.textBet.text);

            // The picker lists the three ruby levels; picking the last one enters 404.
            Run(host, "call SceneSlotGame.OpenChoncuoc");
            Runner.Run(0.1);
            var picks = mgr.choncuoc.GetComponentsInChildren<SelectBetSlot>();
            // The picker lists 100, 1000 and 100000; the third button enters 404 and closes the
            // panel before the reply.
            Assert.Equal(new[] { "100", "1000", "100000" }, picks.Select(p => p.MoneyText.text));
            picks[2].SelectBetSlotButton.onClick.Invoke();
            Until(() => Sent(host, "EnterServiceReq").Count == 3);
            Assert.Equal((ushort)404, Sent(host, "EnterServiceReq")[2][0]);
            Assert.False(mgr.BangCuoc.activeSelf);
            host.Game.Push("EnterServiceResp", (ushort)404, (ushort)0);
            // The silver button becomes usable only after 404 answers.
            Until(() => mgr.btnchoibac.interactable);

            // Bac: the only silver service, 401, and the gold balance.
            Run(host, "click SceneSlotGame.btnchoibac");
            Until(() => Sent(host, "EnterServiceReq").Count == 4);
            Assert.Equal((ushort)401, Sent(host, "EnterServiceReq")[3][0]);
            // After the switch to silver, the balance text becomes 1,000,000 within 5 s of game
            // time.
            Fast(() => mgr.textGold.text == "1,000,000", 5);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Currency_checks_refuse_a_missing_currency_and_a_running_spin()
    {
        var host = Game.Boot();
        try
        {
            OpenMini(host, "MiniPoker");
            var mp = UnityEngine.Object.FindObjectOfType<MiniPoker>();
            // Turning the silver toggle on asks for a currency with no service here, so a popup
            // shows and no second enter is sent.
            Run(host, "set MiniPoker.btnBac true");
            Until(() => Popup() != "");
            Assert.Equal("Thông báo | Trò chơi MiniPoker hoặc loại tiền đã chọn hiện không khả dụng.", Popup());
            Assert.Single(Sent(host, "EnterServiceReq"));
            Run(host, "call MessagePopup.OnButtonOk");
            Runner.Run(0.3);

            // Mini Poker's middle button is its second-cheapest service.
            Run(host, "click MiniPoker.icon10k");
            Until(() => Sent(host, "EnterServiceReq").Count == 2);
            Assert.Equal((ushort)412, Sent(host, "EnterServiceReq")[1][0]);

            // With a spin forced in progress, the toggle is turned off and on again to repeat the
            // currency switch, which is now refused.
            mp.Slot.InSpin = true;
            Run(host, "set MiniPoker.btnBac false");
            Run(host, "set MiniPoker.btnBac true");
            Until(() => Popup() != "");
            Assert.Equal("Thông báo | Vui lòng chờ lượt quay kết thúc.", Popup());
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Mini_slot_currency_button_switches_to_bac_with_its_own_levels()
    {
        var host = Game.Boot();
        try
        {
            OpenMini(host, "MiniSlots");
            var msv = UnityEngine.Object.FindObjectOfType<MiniSlotViet>();
            // The mini slot starts on 421. Its ruby button enters 424, after which the ruby button
            // hides, the silver one shows and the amount buttons change.
            Assert.Equal((ushort)421, Sent(host, "EnterServiceReq")[0][0]);
            Assert.True(msv.icon10k.gameObject.activeSelf);
            Run(host, "click MiniSlotViet.btnRuby");
            Until(() => Sent(host, "EnterServiceReq").Count == 2);
            Assert.Equal((ushort)424, Sent(host, "EnterServiceReq")[1][0]);
            Assert.Equal((false, true), (msv.btnRuby.gameObject.activeSelf, msv.btnBac.gameObject.activeSelf));
            Assert.Equal((true, false), (msv.icon1k.gameObject.activeSelf, msv.icon5k.gameObject.activeSelf));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Lines_step_up_wrap_and_max_with_the_total_bet()
    {
        var host = Game.Boot();
        try
        {
            var mgr = EnterSlot(host);
            // Lines step from 1 to 2 to 3 and wrap back to 1. The total bet is lines times 100, so
            // 2 lines show 200 and max line's 3 show 300.
            Run(host, "click SceneSlotGame.btnLines");
            Assert.Equal(("2", "200"), (mgr.textLine.text, mgr.textTotalBet.text));
            Run(host, "click SceneSlotGame.btnLines");
            Run(host, "click SceneSlotGame.btnLines");
            Assert.Equal(("1", "100"), (mgr.textLine.text, mgr.textTotalBet.text));
            Run(host, "click SceneSlotGame.btnMaxLine");
            Assert.Equal(("3", "300"), (mgr.textLine.text, mgr.textTotalBet.text));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Spin_sends_the_lines_and_stops_the_reels_on_the_servers_symbols()
    {
        var host = Game.Boot();
        try
        {
            var mgr = EnterSlot(host);
            Run(host, "click SceneSlotGame.btnMaxLine");
            // The server's cash is set so that the gold text after the spin can be checked against
            // 50,200.
            host.Game.SetProperty("cash", 50200L);
            Spin(host, mgr, SpinData(0, 0, new short[] { 0 }, new[] { 500 }, option: 1, slot: Reels));
            // The request carries the service id and the three lines chosen by max line.
            Assert.Equal(new object[] { Sid, (byte)3 }, Sent(host, "SSSpinReq").Single());
            Assert.Equal(Reels.Select(r => r.Select(id => (int)id - 1)), mgr.Slot.Reels.Select(r => r.Cells));
            Assert.Equal("500", mgr.textTotalWin.text);
            Assert.Equal("Thắng 1 dòng", mgr.textInfo.text);
            Assert.Equal("50,200", mgr.textGold.text);
            // Win option 1 turns the normal effect on and leaves the huge one off; both effects
            // are private and are read through Get.
            Assert.True(Get("NormalEffect", mgr).gameObject.activeSelf);
            Assert.False(Get("HugeEffect", mgr).gameObject.activeSelf);
            Assert.True(mgr.btnSpin.interactable || mgr.textInfo.text != "");
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    /// <summary>
    /// Reads a private instance Transform field by name; a misspelt name gives a null from GetField
    /// and so a NullReferenceException.
    /// </summary>
    static Transform Get(string field, SlotGameMgr mgr) =>
        (Transform)typeof(SlotGameMgr).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(mgr);

    [Fact]
    public void Spin_checks_refuse_without_a_request_and_failures_stop_the_reels()
    {
        var host = Game.Boot();
        try
        {
            var mgr = EnterSlot(host);
            // Not enough money: 404 bets 100000 of 50000; the popup shows and no request follows.
            Run(host, "call SceneSlotGame.SetBetServceId 404");
            // The enter for 404 is answered so that the spin check runs against that service's
            // bet.
            host.Game.Push("EnterServiceResp", (ushort)404, (ushort)0);
            Runner.Run(0.3);
            Run(host, "call SceneSlotGame.OnButtonSpin");
            Until(() => Popup() != "");
            Assert.Equal("Thông báo | Bạn không đủ tiền để quay.", Popup());
            // The reels never started, and no request follows even after game time and real time
            // pass.
            Assert.False(mgr.Slot.InSpin);
            Advance(3);
            Runner.Run(0.5);
            Assert.Empty(Sent(host, "SSSpinReq"));
            Run(host, "call MessagePopup.OnButtonOk");
            Runner.Run(0.3);

            // Already spinning, then too soon after the last spin.
            Run(host, "call SceneSlotGame.SetBetServceId 402");
            // NextRoundTime 0 removes the gap between spins, so the second press is refused only
            // because the first spin is still running.
            mgr.NextRoundTime = 0;
            Run(host, "call SceneSlotGame.OnButtonSpin");
            Run(host, "call SceneSlotGame.OnButtonSpin");
            Until(() => Popup() != "");
            Assert.Equal("Thông báo | Vui lòng chờ lượt quay kết thúc.", Popup());
            Run(host, "call MessagePopup.OnButtonOk");

            // An action failure for this service stops the reels without a result.
            Advance(2.1);
            Until(() => Sent(host, "SSSpinReq").Count == 1);
            // An action failure naming this service stops the spin, and serverResult stays null.
            host.Game.Push("OnActionFaild", Sid, (ushort)1, (ushort)3);
            Until(() => !mgr.Slot.InSpin);
            Assert.Null(mgr.serverResult);
            // The stopped spin's watchdog is gone: the next spin, answered after its time, shows its win.
            Until(() => mgr.Slot.Spinable());
            Spin(host, mgr, SpinData(0, 0, new short[] { 0 }, new[] { 900 }, option: 1, slot: Reels));
            Assert.Equal("900", mgr.textTotalWin.text);

            // With a 6 s gap the first press spins, and the second, too soon after it, gets the
            // wait popup.
            mgr.NextRoundTime = 6;
            Runner.Run(0.3);
            Run(host, "call SceneSlotGame.OnButtonSpin");
            Run(host, "call SceneSlotGame.OnButtonSpin");
            Until(() => Popup().Contains("Vui lòng chờ giây lát"));

            // No answer at all: the watchdog stops the reels after NextRoundTime + 4 s.
            mgr.NextRoundTime = 0;
            Runner.Run(0.2);
            Run(host, "call SceneSlotGame.OnButtonSpin");
            Assert.True(mgr.Slot.InSpin);
            // The stop must come within 6 s of game time, against the 4 s the watchdog has when
            // NextRoundTime is 0.
            Fast(() => !mgr.Slot.InSpin, 6);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Auto_spin_keeps_spinning_each_round_until_turned_off()
    {
        var host = Game.Boot();
        try
        {
            var mgr = EnterSlot(host);
            // With no gap, each auto round starts as soon as the last one is played out.
            mgr.NextRoundTime = 0;
            Run(host, "set SceneSlotGame.toggleAutoSpin true");
            for (int round = 1; round <= 2; round++)
            {
                Until(() => Sent(host, "SSSpinReq").Count == round, 10);
                // Each round is answered with no lines and no win.
                host.Game.Push("SSSpinResp", 77L, Sid, 0, 0, (byte)0, SpinData(0, 0, new short[0], new[] { 0 }, slot: Reels));
                Until(() => mgr.serverResult != null);
                Fast(() => mgr.Slot.Spinable());
            }
            Run(host, "set SceneSlotGame.toggleAutoSpin false");
            // Three seconds after auto spin is turned off, no third request has gone out and
            // manual spin works again.
            Runner.Run(3);
            Assert.Equal(2, Sent(host, "SSSpinReq").Count);
            Assert.True(mgr.btnSpin.interactable);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Free_rounds_from_an_item_lock_the_spin_count_down_and_return_to_normal()
    {
        var host = Game.Boot();
        try
        {
            var mgr = EnterSlot(host);
            mgr.NextRoundTime = 0;
            // Item 2 held once starts a free round of three spins and locks auto spin.
            Spin(host, mgr, SpinData(0, 0, new short[0], new[] { 0 }, itemID: new[] { 2 }, itemHeld: new[] { 1 }, slot: Reels));
            Assert.Equal(CARDDEF.SPIN.TYPE.FREE, mgr.currentSpinType);
            Assert.True(mgr.ShowFree.activeInHierarchy);
            Assert.Equal("3", mgr.FreeText.text);
            Assert.False(mgr.toggleAutoSpin.interactable);

            Runner.Run(0.1);
            // Spin type 1 with state 2 leaves two spins; the following state 0 returns to normal
            // spins and unlocks auto spin.
            Spin(host, mgr, SpinData(1, 2, new short[0], new[] { 0 }, slot: Reels));
            Assert.Equal("2", mgr.FreeText.text);
            Assert.Equal(CARDDEF.SPIN.TYPE.FREE, mgr.currentSpinType);
            Runner.Run(0.1);
            Spin(host, mgr, SpinData(1, 0, new short[0], new[] { 0 }, slot: Reels));
            Assert.Equal(CARDDEF.SPIN.TYPE.NORMAL, mgr.currentSpinType);
            Assert.False(mgr.ShowFree.activeInHierarchy);
            Assert.True(mgr.toggleAutoSpin.interactable);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Extra_rounds_play_the_extra_machine_add_up_their_wins_and_return_to_normal()
    {
        var host = Game.Boot();
        try
        {
            var mgr = EnterSlot(host);
            mgr.NextRoundTime = 0;
            // Item 3 starts an extra round on machine 4.
            Spin(host, mgr, SpinData(0, 0, new short[0], new[] { 0 }, itemID: new[] { 3 }, itemHeld: new[] { 1 }, slot: Reels));
            Assert.Equal(CARDDEF.SPIN.TYPE.EXTRA, mgr.currentSpinType);
            Assert.Equal("Vòng quay thêm bắt đầu!", mgr.textInfo.text);
            Assert.Equal("Tích lũy", mgr.TichluyText.text);
            Assert.Equal(4, mgr.extraMachine.id);

            Runner.Run(0.1);
            // Extra rounds add up moneyWin[1]: 300 plus 200 shows 500, and state 1 is shown as one
            // extra spin left.
            Spin(host, mgr, SpinData(2, 2, new short[0], new[] { 0, 300 }, slot: Reels));
            Runner.Run(0.1);
            Spin(host, mgr, SpinData(2, 1, new short[0], new[] { 0, 200 }, slot: Reels));
            Assert.Equal("500", mgr.textWinExtra.text);
            Assert.Equal("Còn 1 lượt quay thêm", mgr.textInfo.text);
            Runner.Run(0.1);
            // State 0 ends the extra round and resets the accumulated win to 0.
            Spin(host, mgr, SpinData(2, 0, new short[0], new[] { 0, 100 }, slot: Reels));
            Assert.Equal(CARDDEF.SPIN.TYPE.NORMAL, mgr.currentSpinType);
            Assert.Equal("Hết vòng quay thêm", mgr.TichluyText.text);
            Assert.Equal("0", mgr.textWinExtra.text);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Bonus_game_pays_its_picks_from_its_own_table_and_closes_back_to_the_machine()
    {
        var host = Game.Boot();
        try
        {
            var mgr = EnterSlot(host);
            mgr.NextRoundTime = 0;
            var bonus = mgr.uIBonusgame;
            // Item 4 opens the bonus game.
            Spin(host, mgr, SpinData(0, 0, new short[0], new[] { 0 }, itemID: new[] { 4 }, itemHeld: new[] { 1 }, slot: Reels));
            Assert.Equal(CARDDEF.SPIN.TYPE.MINIGAME, mgr.currentSpinType);
            Assert.True(bonus.gameObject.activeInHierarchy);
            Runner.Run(0.1);

            // Stage one: minBet 100 x 150%. An auto pick (after 30 s) draws a -1, which ends it: stage two opens 3 s later.
            Pick(host, mgr, 1, 0, 1);
            Assert.Equal("150", bonus.money_bonusgame1[1].text);
            int before = Sent(host, "SSSpinReq").Count;
            // AutoPlay picks a box after 30 s, and the picked box is not box 1, which is already
            // open.
            bonus.AutoPlay = true;
            Advance(30.1);
            Until(() => Sent(host, "SSSpinReq").Count > before);
            int box = (byte)Sent(host, "SSSpinReq").Last()[1];
            Assert.NotEqual(1, box);
            // Reward slot 2 draws the -1 that ends stage one.
            host.Game.Push("SSSpinResp", 78L, Sid, box, 3, (byte)0, SpinData(3, 0, new short[] { 0, 2 }, new[] { 0 }));
            Until(() => mgr.serverResult != null && mgr.isWaittingResponse);
            Runner.Run(0.1);
            Assert.True(bonus.end_game1[box].activeSelf);
            // An auto tick in the 3 s before stage two shows picks nothing.
            bonus.OpenBoxAuto();
            Fast(() => bonus.Bonusgame2.activeSelf, 5);
            Assert.DoesNotContain(bonus.show_game2, g => g.activeSelf);
            // Stage two: the multiplier, then the payout panel with moneyWin[0].
            Pick(host, mgr, 0, 3, 1, 900);
            Assert.Equal("X3", bonus.money_bonusgame2[0].text);
            Fast(() => bonus.PanelResultMiniGame.activeSelf, 5);
            Assert.Equal("900", bonus.Money_RECEIVE.text);

            // Closing goes back to the machine; a later item opens mini game 2, whose picks use its own table.
            bonus.ClosePrefab(null);
            Runner.Run(0.2);
            Assert.Equal(CARDDEF.SPIN.TYPE.NORMAL, mgr.currentSpinType);
            Assert.False(bonus.gameObject.activeInHierarchy);
            // Item 5 opens mini game 2 with its boxes cleared; the same reward slot pays 500
            // there, against 150 in mini game 1.
            Spin(host, mgr, SpinData(0, 0, new short[0], new[] { 0 }, itemID: new[] { 5 }, itemHeld: new[] { 1 }, slot: Reels));
            Assert.Equal(2, mgr.curSpinData.miniGameID);
            Assert.True(bonus.gameObject.activeInHierarchy);
            Assert.Equal("", bonus.money_bonusgame1[1].text);
            Pick(host, mgr, 0, 0, 1);
            Assert.Equal("500", bonus.money_bonusgame1[0].text);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Jackpot_info_shows_this_services_jackpot()
    {
        var host = Game.Boot();
        try
        {
            var mgr = EnterSlot(host);
            // Jackpots arrive as parallel lists of service ids and amounts. Only this service's
            // entry, 250000, is shown, with thousands separators.
            host.Game.Push("OnGetJackpotInfo", L(new ushort[] { 401, Sid }), L(new[] { 1000, 250000 }));
            Until(() => mgr.textJackPot.text == "250,000", 10);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void History_shows_the_rows_and_its_page_buttons_request_their_page()
    {
        var host = Game.Boot();
        try
        {
            var mgr = EnterSlot(host);
            Run(host, "call SceneSlotGame.OpenRank");
            Until(() => Sent(host, "SSGetHistoryReq").Count >= 1);
            Assert.True(mgr.HisMgr.gameObject.activeInHierarchy);
            Assert.Single(Sent(host, "SSGetHistoryReq"));
            // Opening the history asks for page 1 of this service.
            Assert.Equal(new object[] { Sid, 1 }, Sent(host, "SSGetHistoryReq")[0]);
            var row = new Dictionary<string, object> { ["avatar_name"] = "player01", ["time"] = 1700000000u, ["moneyBet"] = 100L, ["moneyWin"] = 2500L, ["desc"] = "Line 1" };
            var older = new Dictionary<string, object>(row) { ["time"] = 1600000000u, ["moneyWin"] = 0L };
            // The rows arrive oldest first, but the view lists the newer row first, so view 0
            // shows its win of 2500 as 2.500.
            host.Game.Push("SSGetHistoryResp", Sid, new List<object> { older, row }, 1, 3);
            Until(() => mgr.HisMgr.lstViews[1].gameObject.activeSelf, 5);
            Assert.Equal(("player01", "100", "2.500", "Line 1"), (mgr.HisMgr.lstViews[0].taikhoan.text, mgr.HisMgr.lstViews[0].mucdat.text,
                mgr.HisMgr.lstViews[0].thang.text, mgr.HisMgr.lstViews[0].motaText.text));
            // With only two rows the third view stays hidden, and the fourth page button stays
            // hidden too.
            Assert.False(mgr.HisMgr.lstViews[2].gameObject.activeSelf);
            Assert.False(mgr.HisMgr.lstPage[3].gameObject.activeSelf);

            // Page 3, then previous from 3 to 2, then next back to 3, gives requests for pages 1,
            // 3, 2 and 3.
            Run(host, "call PageNumberItem[Page3].ButtonClick");
            Run(host, "call UIHistory.PrePage");
            Run(host, "call UIHistory.NextPage");
            Until(() => Sent(host, "SSGetHistoryReq").Count == 4);
            Assert.Equal(new[] { 1, 3, 2, 3 }, Sent(host, "SSGetHistoryReq").Select(a => (int)a[1]));
            Run(host, "call UIHistory.CloseRank");
            Until(() => !mgr.HisMgr.gameObject.activeInHierarchy && mgr.gameObject.activeInHierarchy);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Leaving_asks_first_is_refused_while_spinning_and_leaves_the_service_for_the_lobby()
    {
        var host = Game.Boot();
        try
        {
            var mgr = EnterSlot(host);
            // Leaving is refused while a spin runs.
            mgr.Slot.InSpin = true;
            Run(host, "click SceneSlotGame.btnMenu");
            Until(() => Popup() != "");
            Assert.Equal("Thông báo | Vui lòng chờ lượt quay kết thúc.", Popup());
            mgr.Slot.InSpin = false;
            Runner.Run(0.3);

            Run(host, "click SceneSlotGame.btnMenu");
            // Once idle, the menu asks for confirmation; confirming leaves 402 and loads MainMenu.
            Until(() => Popup().StartsWith("Đăng xuất"));
            Run(host, "call MessagePopup.OnButtonOk");
            Until(() => SceneManager.GetActiveScene().name == "MainMenu");
            Assert.Equal(new object[] { Sid }, Sent(host, "LeaveServiceReq").Single());
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void A_mini_game_closes_through_MiniGameMgr_leaving_its_service_and_its_listeners()
    {
        var host = Game.Boot();
        try
        {
            OpenMini(host, "MiniPoker");
            var mp = UnityEngine.Object.FindObjectOfType<MiniPoker>();
            // Closing through the mini game's close button leaves 411 and removes its listener,
            // with the main menu scene still active.
            Run(host, "click MiniGameButtons.btnClose");
            Until(() => !mp.gameObject.activeInHierarchy && Sent(host, "LeaveServiceReq").Count > 0);
            Assert.Equal(new object[] { (ushort)411 }, Sent(host, "LeaveServiceReq").Single());
            Assert.Contains(Sent(host, "RemoveServiceInfoListenerReq"), a => a.SequenceEqual(new object[] { (ushort)18, 411 }));
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            // Nothing of the closed mini game stays registered for the mini game close event.
            var table = (System.Collections.IDictionary)typeof(KBEngine.Event).GetField("eventsOut",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            var listeners = ((System.Collections.IEnumerable)table[MiniGameMgr.OnMiniGameClose]).Cast<object>();
            Assert.DoesNotContain(listeners, p => ReferenceEquals(p.GetType().GetField("obj").GetValue(p), mp));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Mini_poker_names_the_winning_hand_or_shows_the_jackpot_banner()
    {
        var host = Game.Boot();
        try
        {
            OpenMini(host, "MiniPoker");
            var mp = UnityEngine.Object.FindObjectOfType<MiniPoker>();
            // Machines linked by Init are found again by their scene name, whatever its case, and not linked twice.
            GameData.Slot.Machine.Init();
            Assert.Single(GameData.Slot.Machine.GetItem("MiniSlots").Slots);
            // Answers the enter so that spins run on 411.
            host.Game.Push("EnterServiceResp", (ushort)411, (ushort)0);
            Runner.Run(0.3);
            mp.NextRoundTime = 0;
            var cards = new[] { new short[] { 1 }, new short[] { 2 }, new short[] { 2 }, new short[] { 3 }, new short[] { 1 } };
            Spin(host, mp, SpinData(0, 0, new short[] { 0 }, new[] { 2000 }, option: 1, slot: cards), "MiniPoker");
            Assert.Equal("Đôi", mp.textInfo.text);
            Runner.Run(0.1);
            // showLine 7 with option 3 shows the jackpot banner in place of a hand name.
            Spin(host, mp, SpinData(0, 0, new short[] { 7 }, new[] { 1000000 }, option: 3, slot: cards), "MiniPoker");
            Assert.True(mp.nohu.gameObject.activeSelf);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }
}
