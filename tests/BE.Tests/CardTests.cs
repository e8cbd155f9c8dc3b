// Card tables: choosing a room, Ba Cay and Tien Len Mien Nam (issue 6), through the Player's typed commands.
// The Player's commands of a Ba Cay join (service 201, gold): call UIGameMgr.SetGameType 2 / click MilistonePanel.InitXu /
// call MilistonePanel.OpenBank 201 / set MilistonePanel.sliderbar 600000 / click MilistonePanel.btnOK /
// push EnterServiceResp 201u16 0u16 / push EnterRoomResp 201u16 1u16 <aid>i32 [{"playerId": <aid>i32, "name": "me",
// "slot": 2i32, "money": 600000i64, "profile_avatar": 0i32}, ...]. Tien Len (service 101) joins at once on OpenBank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KBEngine;
using Player;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Game")]
public class CardTests
{
    static int Me => ClientApp.thePlayer.playerId;

    /// <summary>A PLAYER_INFOS dictionary as the server sends it in EnterRoomResp / OnPlayerEnterRoom.</summary>
    static string Info(int id, int slot, long money = 100000) =>
        "{\"playerId\": " + id + "i32, \"name\": \"p" + id + "\", \"slot\": " + slot + "i32, \"money\": " + money + "i64, \"profile_avatar\": 0i32}";

    /// <summary>A card as the server packs it: number in the high byte, suit (1 BICH, 2 TEP, 3 RO, 4 CO) in the low one.</summary>
    static string Card(int number, int suit) => ((number << 8) | suit) + "u16";

    static void Until(Func<bool> done, string what)
    {
        Assert.True(Runner.RunUntil(done, 20), "no " + what + "\n" + Commands.Screen() + string.Join("\n", UnityHost.Exceptions));
    }

    static Func<bool> Shows(string text) => () => Commands.Screen().Contains(text);

    static (string method, object[] args) Last(ServerHost host, string method) => host.Game.Calls.LastOrDefault(c => c.method == method);

    static int Count(ServerHost host, string method) => host.Game.Calls.Count(c => c.method == method);

    /// <summary>Logs in and picks the game's room sid (a gold room by the Xu tab), without answering the join.</summary>
    static Commands Pick(ServerHost host, int game, int sid)
    {
        Game.Login(host);
        var run = new Commands(host, TextWriter.Null);
        run.Run("call UIGameMgr.SetGameType " + game);
        if (GameData.AsData<GameData.RoomServices>.Get(sid).unit == CARDDEF.MONEY.Gold_Xu_Bac) run.Run("click MilistonePanel.InitXu");
        run.Run("call MilistonePanel.OpenBank " + sid);
        if (GameData.GameInfos.Get(game).fixMoney != 1) run.Run("click MilistonePanel.btnOK");
        Until(() => Count(host, "EnterServiceReq") == 1, "EnterServiceReq");
        return run;
    }

    /// <summary>Answers the join: seated at mySlot with the others; runs until the table's scene has registered its table.</summary>
    static void Enter(Commands run, int sid, string scene, int mySlot, params string[] others)
    {
        run.Run("push EnterServiceResp " + sid + "u16 0u16");
        run.Run("push EnterRoomResp " + sid + "u16 1u16 0i32 [" + string.Join(", ", new[] { Info(Me, mySlot) }.Concat(others)) + "]");
        Until(() => SceneManager.GetActiveScene().name == scene && BSingleton<UIGameMgr>.Instance.processRunning.ContainsKey((ushort)sid), scene);
    }

    // ---------------- job 1: choosing a game and a room ----------------

    [Fact]
    public void RoomChoice_BuyInJoinsAndEarlyEventsWaitForTheSeats()
    {
        var host = Game.Boot();
        try
        {
            Game.Login(host);
            var run = new Commands(host, TextWriter.Null);
            run.Run("call UIGameMgr.SetGameType 2");
            Assert.Contains("MilestonePagePanel/RoomTypeParent/ItemMilestone(Clone)/MoneyText: 1 K", Commands.Screen());
            // The panel opens on the ruby rooms; the Xu tab lists the gold ones.
            run.Run("click MilistonePanel.InitXu");
            Assert.Contains("ItemMilestone(Clone)/MoneyText: 5 K", Commands.Screen());
            run.Run("call MilistonePanel.OpenBank 201");
            var screen = Commands.Screen();
            Assert.Contains("bankObj/MinMoney: 500.000", screen);
            Assert.Contains("bankObj/MaxMoney: 1.000.000", screen);
            run.Run("set MilistonePanel.sliderbar 640000");
            Assert.Contains("bankObj/selectMoney: 500.000", Commands.Screen());
            run.Run("set MilistonePanel.sliderbar 760000");
            run.Run("click MilistonePanel.btnOK");
            Until(() => Count(host, "EnterServiceReq") == 1, "EnterServiceReq");
            Assert.Equal(new object[] { (ushort)201, 1000000L, 0L, 0 }, Last(host, "EnterServiceReq").args);

            // An error code is shown as a popup; the table is not entered.
            run.Run("push EnterServiceResp 201u16 7u16");
            Until(Shows("Dịch vụ 201 (EnterService) lỗi 7."), "the join error popup");
            // Below ten times the minimum the balance caps the buy-in: the slider at the cap asks for the balance.
            Game.Ok(run);
            run.Run("prop gold 760000i64");
            Until(() => ClientApp.thePlayer.availableGold == 760000, "the new balance");
            run.Run("call UIGameMgr.SetGameType 2");
            run.Run("click MilistonePanel.InitXu");
            run.Run("call MilistonePanel.OpenBank 201");
            run.Run("set MilistonePanel.sliderbar 760000");
            Assert.Contains("bankObj/selectMoney: 760.000", Commands.Screen());
            run.Run("click MilistonePanel.btnOK");
            Until(() => Count(host, "EnterServiceReq") == 2, "the capped EnterServiceReq");
            Assert.Equal(760000L, Last(host, "EnterServiceReq").args[1]);

            // Events of the table that come before its scene has loaded wait in UIGameMgr until the seats exist.
            run.Run("push EnterRoomResp 201u16 1u16 0i32 [" + Info(Me, 2) + "]");
            run.Run("push OnPlayerEnterRoom 201u16 1u16 " + Info(7, 3));
            run.Run("push SMOnSyncMain 201u16 7i32");
            run.Run("push SMOnSyncPhase 201u16 " + Me + "i32 2u8 12u32");
            Until(() => SceneManager.GetActiveScene().name == "BaCayScene" && BSingleton<UIGameMgr>.Instance.processRunning.ContainsKey(201), "BaCayScene");
            // The bet phase's page stays over the scene's default page.
            Until(Shows("BetPagePanel/DatCuocButton"), "the bet page");
            screen = Commands.Screen();
            Assert.Contains("Seat0/BaCaySeat(Clone)/nameText: p" + Me, screen);
            Assert.Contains("Seat1/BaCaySeat(Clone)/nameText: p7", screen);
            Assert.Contains("Seat1/BaCaySeat(Clone)/chuongObject: Chương", screen);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void RoomChoice_RoomAboveTheBalanceAndDisabledGameDoNothing()
    {
        var host = Game.Boot();
        try
        {
            var run = Pick(host, 1, 101);
            // Tien Len has a fixed buy-in: the room joins at once with no amounts.
            Assert.Equal(new object[] { (ushort)101, 0L, 0L, 0 }, Last(host, "EnterServiceReq").args);
            // The ruby room of Tien Len needs 100.000 and the player holds 50.000: nothing is sent.
            run.Run("call UIGameMgr.SetGameType 1");
            run.Run("call MilistonePanel.OpenBank 102");
            Runner.Run(0.3);
            Assert.Equal(1, Count(host, "EnterServiceReq"));
            // A game the data does not know shows "closed".
            run.Run("call UIGameMgr.SetGameType 9");
            Until(Shows("Trò chơi đang tạm đóng."), "the closed game popup");
            Assert.Equal(KBEngine.GameType.None, BSingleton<UIGameMgr>.Instance.gameType);
        }
        finally { Game.Stop(host); }
    }

    // ---------------- Chan Le ----------------

    [Fact]
    public void ChanLe_BetsOnlyWhileBettingAndABattleStopPutsTheSeatBack()
    {
        var host = Game.Boot();
        try
        {
            Game.Login(host);
            var run = new Commands(host, TextWriter.Null);
            run.Run("call GameButtonItem[btn_chanle].OpenGame");
            run.Run("call UIGameMgr.EnterService 601");
            Until(() => Count(host, "EnterServiceReq") == 1, "EnterServiceReq");
            Enter(run, 601, "ChanLeScene", 0);
            Until(() => UIChanLeManager.Instance.PlayerChanLeManagerList.Count == 1, "the seat");
            var seat = UIChanLeManager.Instance.PlayerChanLeManagerList[0];
            var timer = Scenes.Get<UnityEngine.UI.Text>(UIChanLeManager.Instance, "timerText");
            void Betting() { for (int i = 0; i < 700 && timer.text != "00:52"; i++) UnityHost.Step(0.1f); }
            // Before betting opens a click takes nothing.
            run.Run("click UIChanLeManager.slotButtonChan");
            Assert.Equal("100.000", seat.totalMoneyText.text);
            Betting();
            run.Run("click UIChanLeManager.slotButtonChan");
            run.Run("click UIChanLeManager.slotButtonChan");
            Assert.Equal("98.000", seat.totalMoneyText.text);
            // A stop while the chip flies, one label rises and one waits: the chip and the label are put away.
            run.Run("push OnBattleStop 601u16 1u16");
            Until(Shows("timerText: 00:00"), "the stop");
            Assert.DoesNotContain("plusSubPrefab(Clone)", Commands.Screen());
            Assert.False(seat.ChipFly.gameObject.activeSelf);
            // The next round's bet shows its label at once.
            UnityHost.Step(1f);
            Betting();
            run.Run("click UIChanLeManager.slotButtonChan");
            UnityHost.Step(0.1f);
            UnityHost.Step(0.1f);
            Assert.Contains("Pos0/Seat0(Clone)/plusSubPrefab(Clone): -1.000", Commands.Screen());
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void ChanLe_PhinhShowsTheBandOfItsTotal()
    {
        var phinh = new GameObject("phinh").AddComponent<PhinhItemManager>();
        var sprites = Enumerable.Range(0, 10).Select(_ => Sprite.Create(null, default, default)).ToArray();
        Scenes.Set(phinh, "phinhSpriteList", sprites);
        UnityHost.Step();
        var image = phinh.GetComponent<UnityEngine.UI.Image>();
        phinh.setPhinh(500);
        Assert.Same(sprites[0], image.sprite);
        phinh.setPhinh(4500);
        Assert.Same(sprites[1], image.sprite);
        UnityHost.Reset();
    }

    // ---------------- job 2: Ba Cay ----------------

    [Fact]
    public void BaCay_BetsCardsScoresAndLeave()
    {
        var host = Game.Boot();
        try
        {
            var run = Pick(host, 2, 201);
            // Me at slot 2, p7 at 3, the dealer p8 at 0, p9 at 1: seats 0 (me), 1, 2, 3.
            Enter(run, 201, "BaCayScene", 2, Info(7, 3), Info(8, 0), Info(9, 1));
            run.Run("push SMOnSyncMain 201u16 8i32");
            run.Run("push OnBattlePrepared 201u16 1u16");
            run.Run("push SMOnSyncPhase 201u16 " + Me + "i32 2u8 15u32");
            Until(Shows("textMessage: Đặt cược trong 15 giây."), "the bet phase");
            var screen = Commands.Screen();
            Assert.Contains("Seat2/BaCaySeat(Clone)/chuongObject: Chương", screen);
            Assert.Contains("Seat1/BaCaySeat(Clone)/ButtonDanhBienNho/Label: 5.000", screen);
            Assert.DoesNotContain("Seat2/BaCaySeat(Clone)/ButtonDanhBienNho", screen);

            // Bet to the dealer with the slider; the pot bet's page shows only to the dealer.
            run.Run("set betSliderManager.slider 100000");
            // The bet is the slider's value snapped to its step, as the slider's text shows it.
            long stake = (long)BSingleton<betSliderManager>.Instance.currentValue;
            Assert.Contains("BetPagePanel/currentValueText: " + stake, Commands.Screen());
            run.Run("click UIBacayManager.DatCuocButton");
            Assert.Throws<ArgumentException>(() => run.Run("click UIBacayManager.gopGaButton1"));
            run.Run("push SMOnSyncMain 201u16 " + Me + "i32");
            run.Run("push SMOnSyncPhase 201u16 " + Me + "i32 2u8 15u32");
            Until(Shows("DanhGaPagePanel/gopGaButton1"), "the pot bet page");
            run.Run("click UIBacayManager.gopGaButton1");
            Until(() => Count(host, "SMBetToReq") == 2, "the bets");
            run.Run("push SMOnSyncMain 201u16 8i32");
            var bets = host.Game.Calls.Where(c => c.method == "SMBetToReq").Select(c => c.args).ToList();
            Assert.Equal(new object[] { (ushort)201, (byte)0, 8, stake }, bets[0]);
            Assert.Equal(new object[] { (ushort)201, (byte)1, 1, 5000L }, bets[1]);

            // A large side bet to p7 goes out once; p9's side bet to me is accepted with its order id.
            run.Run("click UIBacayManager.playerManagerList[1].ButtonDanhBienLon");
            Until(() => Count(host, "SMBetToReq") == 3, "the side bet");
            Runner.Run(0.2);
            Assert.Equal(3, Count(host, "SMBetToReq"));
            Assert.Equal(new object[] { (ushort)201, (byte)0, 7, 500000L }, Last(host, "SMBetToReq").args);
            run.Run("push SMOnBetTo 201u16 9i32 0u8 " + Me + "i32 12i64 5000i64 0u16");
            Until(() => Commands.Screen().Contains("Seat3/BaCaySeat(Clone)/totalMoneyText: 95.000"), "p9's side bet");
            run.Run("click UIBacayManager.playerManagerList[3].ButtonDanhBienNho");
            Until(() => Count(host, "SMBetAcceptReq") == 1, "the accept");
            Assert.Equal(new object[] { (ushort)201, 9, 12L }, Last(host, "SMBetAcceptReq").args);
            run.Run("push SMOnBetToAccept 201u16 9i32 0u8 " + Me + "i32 12i64 5000i64 0u16");
            Until(Shows("Seat3/BaCaySeat(Clone)/AcceptedBien/acceptedDanhBienText: Đã nhận biên"), "the accepted side bet");
            // A cleared bet goes back to the one who made it.
            run.Run("push SMOnBetTo 201u16 " + Me + "i32 0u8 7i32 13i64 500000i64 0u16");
            run.Run("push SMOnBetClear 201u16 " + Me + "i32 0u8 7i32 13i64 500000i64 0u16");
            run.Run("push SMOnBetDefaultTo 201u16 7i32 0u8 8i32 14i64 5000i64 0u16");
            Until(Shows("Seat1/BaCaySeat(Clone)/TextBetMoney: 5.000"), "the default bet");
            screen = Commands.Screen();
            Assert.Contains("Seat0/BaCaySeat(Clone)/totalMoneyText: 100.000", screen);
            Assert.Contains("Seat1/BaCaySeat(Clone)/totalMoneyText: 95.000", screen);

            // Cards: the own three show on the NanBai page, the reveal sends SMSummonAllReq and turns them up.
            run.Run("push SMOnDrawFUCards 201u16 " + Me + "i32 [" + Card(1, 3) + ", " + Card(9, 4) + ", " + Card(5, 2) + "]");
            Until(Shows("NanBaiPagePanel/Cards/Card0 #1ro"), "the dealt cards");
            run.Run("click UIBacayManager.latBaiButton");
            Until(() => Count(host, "SMSummonAllReq") == 1 && Commands.Screen().Contains("Seat0/BaCaySeat(Clone)/Cards/Card2 #5tep"), "the reveal");
            run.Run("push SMOnSummonPair 201u16 7i32 [" + Card(13, 1) + ", " + Card(2, 3) + ", " + Card(4, 4) + "]");
            Until(Shows("Seat1/BaCaySeat(Clone)/Cards/Card0 #13bich"), "p7's cards");

            // Scores; 10 takes the dealer's seat (AnChuong); the dealer pays p7 (Thang).
            run.Run("push OnScoreGame 201u16 {\"values\": [{\"playerId\": " + Me + "i32, \"score\": 5i32, \"srank\": 2i32, \"stype\": 0u16}, "
                + "{\"playerId\": 7i32, \"score\": 10i32, \"srank\": 1i32, \"stype\": 0u16}]}");
            Until(Shows("Seat1/BaCaySeat(Clone)/AnChuong(Clone): AnChuong"), "the scores");
            Assert.Contains("Seat0/BaCaySeat(Clone)/scoreImage/scoreText: 5", Commands.Screen());
            run.Run("push SMOnWinBet 201u16 7i32 0u8 8i32 14i64 5000i64 0u16");
            run.Run("push SMOnLoseBet 201u16 8i32 0u8 7i32 14i64 5000i64 0u16");
            Until(Shows("Seat2/BaCaySeat(Clone)/totalMoneyText: 95.000"), "the dealer's loss");
            Assert.Contains("Seat1/BaCaySeat(Clone)/totalMoneyText: 100.000", Commands.Screen());

            run.Run("push OnBattleStop 201u16 1u16");
            Until(() => !Commands.Screen().Contains("scoreText: 5"), "the stop");
            // The stop ends the floating money texts; the next one shows at once.
            Assert.DoesNotContain("PlusSub(Clone)", Commands.Screen());
            run.Run("push SMOnBetTo 201u16 7i32 0u8 8i32 16i64 5000i64 0u16");
            Runner.Run(0.3);
            Assert.Contains("Seat1/BaCaySeat(Clone)/PlusSub(Clone): -5.000", Commands.Screen());

            // Table talk reaches the server.
            run.Run("call UIBaCayProcess.Say \"xin chao\"");
            Until(() => Count(host, "say") == 1, "say");

            // Leave, cancel, leave again; the server's leave goes back to the lobby.
            run.Run("click UIBacayManager.menuButton");
            Until(() => Count(host, "LeaveServiceReq") == 1, "LeaveServiceReq");
            run.Run("push OnRegisterLeaveRoom 201u16 " + Me + "i32 0u16");
            Until(Shows("Seat0/BaCaySeat(Clone)/iconExitObject: Rời bàn"), "the registered leave");
            run.Run("click UIBacayManager.menuButton");
            Until(() => Count(host, "CancelLeaveRoomReq") == 1, "CancelLeaveRoomReq");
            run.Run("push OnCancelLeaveRoom 201u16 " + Me + "i32 0u16");
            Until(Shows("textMessage: Bạn đã hủy đăng ký rời bàn."), "the cancel");
            run.Run("push LeaveServiceResp 201u16 0i32 0u8 0u16");
            Until(() => SceneManager.GetActiveScene().name == "MainMenu", "MainMenu");
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void BaCay_BetSliderReachesAMaximumOffItsSteps()
    {
        var host = Game.Boot();
        try
        {
            var run = Pick(host, 2, 202);
            // 1.000 to 10.005: the slider's step is 900, so the maximum is none of its steps.
            GameData.AsData<GameData.RoomServices>.Get(202).maxBet = 10005;
            Enter(run, 202, "BaCayScene", 0, Info(7, 1));
            run.Run("push SMOnSyncMain 202u16 7i32");
            run.Run("push SMOnSyncPhase 202u16 " + Me + "i32 2u8 15u32");
            Until(Shows("BetPagePanel/DatCuocButton"), "the bet page");
            run.Run("set betSliderManager.slider 10005");
            Assert.Contains("AllIn/AllInText: 10.005", Commands.Screen());
            run.Run("click UIBacayManager.DatCuocButton");
            Until(() => Count(host, "SMBetToReq") == 1, "the bet");
            Assert.Equal(10005L, Last(host, "SMBetToReq").args[3]);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void BaCay_ReconnectShowsTheMatchOnceSeated()
    {
        var host = Game.Boot();
        try
        {
            var run = Pick(host, 2, 201);
            run.Run("push EnterServiceResp 201u16 0u16");
            run.Run("push EnterRoomResp 201u16 1u16 0i32 [" + Info(Me, 0) + ", " + Info(7, 1) + "]");
            run.Run("push OnGetMatchData 201u16 {\"serviceID\": 201u16, \"hands\": [{\"playerId\": 7i32, \"phase\": 5u8, \"duration\": 9u32, "
                + "\"hand_len\": 3i32, \"summon\": [[" + Card(3, 4) + ", " + Card(7, 1) + ", " + Card(12, 2) + "]]}, "
                + "{\"playerId\": " + Me + "i32, \"phase\": 5u8, \"duration\": 9u32, \"hand_len\": 3i32, \"summon\": []}]}");
            Until(Shows("Seat1/BaCaySeat(Clone)/Cards/Card2 #12tep"), "the match data");
            Assert.Contains("Seat0/BaCaySeat(Clone)/Cards/Card0 #matsau1", Commands.Screen());
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    // ---------------- job 3: Tien Len ----------------

    static readonly string[] Hand = { Card(3, 1), Card(3, 4), Card(5, 2), Card(7, 3), Card(2, 1), Card(1, 4), Card(10, 2), Card(11, 1), Card(12, 3), Card(13, 4), Card(4, 2), Card(6, 1), Card(9, 3) };

    static Commands Tlmn(ServerHost host)
    {
        var run = Pick(host, 1, 101);
        // Me at slot 1, p7 at 2, p8 at 3: seats 0, 1, 2.
        Enter(run, 101, "TLMN", 1, Info(7, 2), Info(8, 3));
        run.Run("push OnBattlePrepared 101u16 1u16");
        run.Run("push SMOnGetHandList 101u16 [" + Me + "i32, 7i32, 8i32]");
        run.Run("push SMOnGetHandData 101u16 [" + string.Join(", ", Hand) + "]");
        Until(() => Commands.Screen().Contains("Seat1/TLMNOtherPlayer(Clone)/NumberCard/textNumberCard: 13")
            && Commands.Screen().Contains("#13co"), "the deal");
        return run;
    }

    [Fact]
    public void Tlmn_DealPlayPassAndResults()
    {
        var host = Game.Boot();
        try
        {
            var run = Tlmn(host);
            var screen = Commands.Screen();
            Assert.Contains("Seat0/TLMNMyPlayer(Clone)/nameText: p" + Me, screen);
            Assert.Contains("Seat2/TLMNOtherPlayer(Clone)/NumberCard/textNumberCard: 13", screen);
            Assert.Contains("Seat0/TLMNMyPlayer(Clone)/tfParrentCard/Card(Clone) #3bich", screen);

            run.Run("push SMOnNextRound 101u16 0i32 " + Me + "i32 20u32");
            Until(() => Commands.Screen().Contains("DanhbaiPanel/btnDanhbai/Label: Đánh bài"), "the turn");
            Assert.Throws<ArgumentException>(() => run.Run("click UITLMNManager.btnDanhbai"));
            // A card sorted while raised stays raised by 20, and drops back in line when deselected.
            var first = BSingleton<UITLMNManager>.Instance.myPlayer.cards[0].transform;
            run.Run("click TLMNMyPlayer.cards[0].btnCard");
            run.Run("call UITLMNManager.OnClickXaoBai");
            Assert.Equal(20f, first.localPosition.y);
            run.Run("click TLMNMyPlayer.cards[0].btnCard");
            Assert.Equal(0f, first.localPosition.y);
            run.Run("click TLMNMyPlayer.cards[0].btnCard");
            run.Run("click TLMNMyPlayer.cards[1].btnCard");
            run.Run("click UITLMNManager.btnDanhbai");
            Until(() => Count(host, "SMSummonPairReq") == 1, "the play");
            Assert.Equal(new List<object> { (ushort)0x0301, (ushort)0x0304 }, (List<object>)Last(host, "SMSummonPairReq").args[1]);
            // Refused: the message 30000 + code and the selection cleared.
            run.Run("push OnActionFaild 101u16 0u16 11u16");
            Until(Shows("textMessage: Bài đánh không hợp lệ."), "the refusal");
            Assert.Throws<ArgumentException>(() => run.Run("click UITLMNManager.btnDanhbai"));

            run.Run("click TLMNMyPlayer.cards[0].btnCard");
            run.Run("click UITLMNManager.btnDanhbai");
            run.Run("push SMOnSummonCombine 101u16 " + Me + "i32 {\"cbtype\": 1u8, \"cards\": [" + Card(3, 1) + "]} 0u32");
            Until(Shows("midTableTrans/Card(Clone) #3bich"), "the own play on the table");
            Assert.Equal(12, BSingleton<UITLMNManager>.Instance.myPlayer.cards.Count);

            // p7's turn: the pass button is off; p7 plays; p8 passes and the turn comes back.
            run.Run("push SMOnNextTurn 101u16 " + Me + "i32 7i32 20u32");
            run.Run("push SMOnSummonCombine 101u16 7i32 {\"cbtype\": 1u8, \"cards\": [" + Card(8, 2) + "]} 0u32");
            Until(Shows("Seat1/TLMNOtherPlayer(Clone)/NumberCard/textNumberCard: 12"), "p7's play");
            Until(Shows("midTableTrans/Card(Clone) #8tep"), "p7's card face up");
            Assert.Throws<ArgumentException>(() => run.Run("click UITLMNManager.btnBoluot"));
            run.Run("push SMOnSkipTurn 101u16 8i32 " + Me + "i32 20u32");
            Until(Shows("Seat2/TLMNOtherPlayer(Clone)/objBoLuot: Bỏ lượt"), "p8's pass");
            run.Run("click UITLMNManager.btnBoluot");
            Until(() => Count(host, "SMSkipPhaseReq") == 1, "the pass");
            // A swipe to the left passes too, a swipe to the right sorts.
            run.Run("drag 600 300 100 300");
            Until(() => Count(host, "SMSkipPhaseReq") == 2, "the swipe");

            // Results after the others' hands are turned up: the winner, a loser holding a 2 ("Thui"), an instant loss
            // (high byte 3) whose four threes (option QUAD_THREE) light up.
            run.Run("push SMOnFlipHand 101u16 7i32 [" + string.Join(", ", Hand.Skip(1)) + "]");
            run.Run("push SMOnFlipHand 101u16 8i32 [" + Card(3, 1) + ", " + Card(3, 2) + ", " + Card(3, 3) + ", " + Card(3, 4) + ", "
                + string.Join(", ", Enumerable.Range(5, 9).Select(n => Card(n, 1))) + "]");
            Until(Shows("Seat2/TLMNOtherPlayer(Clone)/tfParrentCard/Card(Clone) #5bich"), "the turned-up hands");
            run.Run("push OnScoreGame 101u16 {\"values\": [{\"playerId\": " + Me + "i32, \"score\": 0i32, \"srank\": 1i32, \"stype\": 0u16}, "
                + "{\"playerId\": 7i32, \"score\": 12i32, \"srank\": 2i32, \"stype\": 0u16}, "
                + "{\"playerId\": 8i32, \"score\": 13i32, \"srank\": 3i32, \"stype\": 769u16}]}");
            Until(Shows("Seat2/TLMNOtherPlayer(Clone)/ThuaCong(Clone): ThuaCong"), "the results");
            screen = Commands.Screen();
            Assert.Contains("Seat0/TLMNMyPlayer(Clone)/Thang(Clone): Thang", screen);
            Assert.Contains("Seat1/TLMNOtherPlayer(Clone)/Thui(Clone): Thui", screen);
            var p8 = BSingleton<UITLMNManager>.Instance.players.Find(p => p.playerInfos.playerId == 8);
            Assert.Equal(new[] { Color.white, Color.white, Color.white, Color.white, Color.gray },
                p8.cards.Take(5).Select(c => c.GetComponent<UnityEngine.UI.Image>().color).ToArray());

            // Leave and cancel.
            run.Run("call UITLMNManager.LeaveRoom");
            run.Run("push OnRegisterLeaveRoom 101u16 " + Me + "i32 0u16");
            Until(Shows("Seat0/TLMNMyPlayer(Clone)/iconExitObject: Rời bàn"), "the registered leave");
            run.Run("call UITLMNManager.LeaveRoom");
            Until(() => Count(host, "CancelLeaveRoomReq") == 1 && Count(host, "LeaveServiceReq") == 1, "the cancel request");
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Tlmn_SortPutsThreesFirstAndTwosLast()
    {
        var cards = new[] { (2, 1), (13, 4), (3, 4), (1, 2), (3, 1), (10, 3) }.Select(c =>
        {
            var handle = new GameObject("card").AddComponent<TLMNCardHandle>();
            handle.cardInfo = new CardInfo((byte)c.Item1, (CARDDEF.CARDTYPE)c.Item2);
            return handle;
        }).ToList();
        Assert.Equal(new[] { "3bich", "3co", "10ro", "13co", "1tep", "2bich" }, TLMNHelper.GetCardsSort(cards).Select(c => c.ToString()));
        UnityHost.Reset();
    }

    [Fact]
    public void BaCay_TiedScoresLiftTheStrongestCardAndTheBestTenTakesTheDealer()
    {
        var host = Game.Boot();
        try
        {
            var run = Pick(host, 2, 201);
            Enter(run, 201, "BaCayScene", 0, Info(7, 1), Info(9, 2), Info(8, 3));
            run.Run("push SMOnSyncMain 201u16 8i32");
            // p7: K of BICH, 9 of CO, 8 of RO (RO is the strongest suit); p9: the ace of RO beats everything.
            run.Run("push SMOnSummonPair 201u16 7i32 [" + Card(13, 1) + ", " + Card(9, 4) + ", " + Card(8, 3) + "]");
            run.Run("push SMOnSummonPair 201u16 9i32 [" + Card(2, 1) + ", " + Card(1, 3) + ", " + Card(7, 4) + "]");
            Until(Shows("Seat2/BaCaySeat(Clone)/Cards/Card2 #7co"), "the revealed hands");
            run.Run("push OnScoreGame 201u16 {\"values\": [{\"playerId\": 7i32, \"score\": 10i32, \"srank\": 1i32, \"stype\": 0u16}, "
                + "{\"playerId\": 9i32, \"score\": 10i32, \"srank\": 1i32, \"stype\": 0u16}]}");
            Until(Shows("Seat2/BaCaySeat(Clone)/AnChuong(Clone): AnChuong"), "the dealer taken");
            Assert.DoesNotContain("Seat1/BaCaySeat(Clone)/AnChuong", Commands.Screen());
            UnityHost.Step(1f);
            UnityHost.Step();
            var seats = UnityEngine.Object.FindObjectsOfType<PlayerManager>();
            float[] Lift(int id) => seats.First(s => s.playerID == id).cardArr.Select(c => c.transform.localPosition.y).ToArray();
            Assert.Equal(new[] { 7f, 7f, 47f }, Lift(7));
            Assert.Equal(new[] { 7f, 47f, 7f }, Lift(9));
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Tlmn_PlayBeforeTheDealWaitsForTheCards()
    {
        var host = Game.Boot();
        try
        {
            var run = Pick(host, 1, 101);
            Enter(run, 101, "TLMN", 0, Info(7, 1));
            run.Run("push SMOnGetHandList 101u16 [" + Me + "i32, 7i32]");
            // p7's play comes before the hands are dealt: it waits, and shows once p7 holds cards.
            run.Run("push SMOnSummonCombine 101u16 7i32 {\"cbtype\": 1u8, \"cards\": [" + Card(9, 2) + "]} 0u32");
            Runner.Run(0.3);
            Assert.DoesNotContain("midTableTrans/Card(Clone)", Commands.Screen());
            run.Run("push SMOnGetHandData 101u16 [" + string.Join(", ", Hand) + "]");
            Until(Shows("midTableTrans/Card(Clone) #9tep"), "the waiting play");
            Assert.Contains("Seat1/TLMNOtherPlayer(Clone)/NumberCard/textNumberCard: 12", Commands.Screen());
            // The turn timer: when the player's 2 seconds run out the pass button and the cards lock.
            run.Run("push SMOnNextTurn 101u16 7i32 " + Me + "i32 2u32");
            Until(Shows("BoluotPanel/btnBoluot"), "the turn");
            run.Run("click UITLMNManager.btnBoluot");
            Until(() => Count(host, "SMSkipPhaseReq") == 1, "the pass");
            UnityHost.Step(2.5f);
            UnityHost.Step();
            Assert.Throws<ArgumentException>(() => run.Run("click UITLMNManager.btnBoluot"));
            Assert.Throws<ArgumentException>(() => run.Run("click TLMNMyPlayer.cards[0].btnCard"));
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Tlmn_ReconnectDealsBacksAndTheTable()
    {
        var host = Game.Boot();
        try
        {
            var run = Pick(host, 1, 101);
            Enter(run, 101, "TLMN", 0, Info(7, 1));
            run.Run("push OnGetMatchData 101u16 {\"serviceID\": 101u16, \"hands\": [{\"playerId\": 7i32, \"phase\": 5u8, \"duration\": 15u32, "
                + "\"hand_len\": 9i32, \"summon\": [[" + Card(4, 1) + ", " + Card(4, 3) + "]]}]}");
            Until(Shows("Seat1/TLMNOtherPlayer(Clone)/NumberCard/textNumberCard: 9"), "the reconnected hand");
            // The earlier play lies on the table face down; it is p7's turn, so the pass button is off.
            Assert.Equal(2, Commands.Screen().Split('\n').Count(l => l.Contains("midTableTrans/Card(Clone) #matsau1")));
            Assert.Throws<ArgumentException>(() => run.Run("click UITLMNManager.btnBoluot"));
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }
}
