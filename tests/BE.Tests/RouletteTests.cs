// Lucky spin: the roulette manager and what calls it (issue 9).
// The Player's typed commands after entering the game:
//   push GetEventRouletteSpinBagResp 0u16 [{"pool_id": 1i32, "count": 2i32, "duration": 3600i32}] 0u16
//   call FreeSpinButton.OnFreeSpin       (the lobby's free-spin button)
//   push RouletteSpinResp 501u16 [{"roule_id": 1i32, "rew_idx": 1i32, "itemID": 1i32, "itemHeld": 1i32}] 0u16
// A mail attachment with item 5 (its held count is a spin data id) adds spins; the popup's OK spins that pool.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameData;
using Newtonsoft.Json.Linq;
using ObraNor;
using Player;
using Servers;
using UnityEngine;
using Xunit;
using static Game;

public class RouletteTests
{
    static Dictionary<string, object> Bag(int pool, int count) =>
        new Dictionary<string, object> { ["pool_id"] = pool, ["count"] = count, ["duration"] = 3600 };

    static Dictionary<string, object> Reward(int itemID, int held) =>
        new Dictionary<string, object> { ["roule_id"] = 1, ["rew_idx"] = 1, ["itemID"] = itemID, ["itemHeld"] = held };

    /// <summary>Enters the game and answers the spin bag request with the given bags.</summary>
    static void EnterWithBag(ServerHost host, params Dictionary<string, object>[] bags)
    {
        // No event banner: opening by itself 5 s after login, it would close the account popup.
        host.Web.GameConfig["Events"] = new JArray();
        Game.Login(host);
        Assert.True(Runner.RunUntil(() => Calls(host, "GetEventRouletteSpinBagReq").Count == 1, 10));
        Assert.Equal(new object[] { (ushort)0 }, Calls(host, "GetEventRouletteSpinBagReq")[0].args);
        PushBag(host, bags);
    }

    static int marker = 100;

    /// <summary>
    /// Pushes the spin bag answer, then a jackpot for the lobby's slot tile: the game handles pushes in order, so once
    /// the tile shows that jackpot the bag is in.
    /// </summary>
    static void PushBag(ServerHost host, params Dictionary<string, object>[] bags)
    {
        host.Game.Push("GetEventRouletteSpinBagResp", (ushort)0, bags.Cast<object>().ToList(), (ushort)0);
        int jackpot = ++marker;
        host.Game.Push("OnGetJackpotInfo", new List<object> { (ushort)401 }, new List<object> { jackpot });
        Assert.True(Runner.RunUntil(() => Commands.Screen().Contains("textinfo1: " + jackpot), 10), Commands.Screen());
    }

    [Fact]
    public void The_next_account_entering_gets_only_its_own_bag()
    {
        var host = Game.Boot();
        try
        {
            EnterWithBag(host, Bag(1, 2));
            var run = new Commands(host, TextWriter.Null);
            SwitchAccount(host, run, "player02");
            Assert.True(Runner.RunUntil(() => Calls(host, "GetEventRouletteSpinBagReq").Count == 2, 10));
            PushBag(host);
            run.Run("call FreeSpinButton.OnFreeSpin");
            Shows(Lang(20030));
            Assert.Empty(Calls(host, "RouletteSpinReq"));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Free_spin_spins_the_daily_pool_shows_the_reward_and_says_when_no_spin_is_left()
    {
        var host = Game.Boot();
        try
        {
            EnterWithBag(host, Bag(1, 2));
            var run = new Commands(host, TextWriter.Null);
            run.Run("call FreeSpinButton.OnFreeSpin");
            Assert.True(Runner.RunUntil(() => Calls(host, "RouletteSpinReq").Count == 1, 10));
            Assert.Equal(new object[] { (ushort)501 }, Calls(host, "RouletteSpinReq")[0].args);
            host.Game.Push("RouletteSpinResp", (ushort)501, new List<object> { Reward(1, 3) }, (ushort)0);
            Shows(Lang(20031, Lang(2421), 3));
            Ok(run);

            run.Run("call FreeSpinButton.OnFreeSpin");
            Assert.True(Runner.RunUntil(() => Calls(host, "RouletteSpinReq").Count == 2, 10));
            host.Game.Push("RouletteSpinResp", (ushort)501, new List<object> { Reward(0, 0) }, (ushort)0);
            Shows(Lang(20032));
            Ok(run);

            run.Run("call FreeSpinButton.OnFreeSpin");
            Shows(Lang(20030));
            Assert.Equal(2, Calls(host, "RouletteSpinReq").Count);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Claimed_mail_spins_add_to_their_pool_and_the_popup_spins_it()
    {
        var host = Game.Boot();
        try
        {
            EnterWithBag(host);
            var run = new Commands(host, TextWriter.Null);
            run.Run("call PopupTabButton[InboxButton].OnButtonClick");
            Assert.True(Runner.RunUntil(() => Calls(host, "MailGetInfoReq").Count > 0, 10));
            host.Game.Push("OnGetMailInfo", new List<object> { new Dictionary<string, object> { ["mail_id"] = 2L, ["from"] = "GM", ["title"] = "Qua",
                ["state"] = 2u, ["type"] = (byte)1, ["time"] = 3000u } }, 1, 1);
            Assert.True(Runner.RunUntil(() => UnityEngine.Object.FindObjectOfType<MailItemUI>() != null, 10));
            run.Run("call MailItemUI.OpenDetail");
            Assert.True(Runner.RunUntil(() => Calls(host, "MailReadReq").Count > 0, 10));
            host.Game.Push("MailReadResp", new Dictionary<string, object> { ["mail_id"] = 2L, ["from"] = "GM", ["title"] = "Qua", ["state"] = 2u,
                ["type"] = (byte)1, ["time"] = 3000u, ["name"] = "GM", ["text"] = "Tang ban luot quay", ["timeout"] = 0u,
                ["attachment"] = new List<object> { 5u } }, (ushort)0);
            Assert.True(Runner.RunUntil(() => Calls(host, "MailGetAttachInfoReq").Count > 0, 10));
            // Item 5 held 1: spin data 1, one spin of pool 1.
            host.Game.Push("MailGetAttachInfoResp", 2L, new Dictionary<string, object> { ["id"] = new List<object> { 5u }, ["held"] = new List<object> { 1u } }, 77L, (ushort)0);
            // The captcha picture clears the input when it comes, so the code is typed after it.
            Assert.True(Runner.RunUntil(() => HopthuTab.Instance.captchaMgr.imageSmall.overrideSprite != null, 10));
            run.Run("set CaptchaMgr.inputCapcha \"1234\"");
            run.Run("click HopthuTab.btnNhan");
            Assert.True(Runner.RunUntil(() => Calls(host, "MailRecvAttachReq").Count > 0, 10));
            host.Game.Push("MailRecvAttachResp", 2L, (ushort)0);
            Shows(Lang(20020));

            Ok(run);
            Assert.True(Runner.RunUntil(() => Calls(host, "RouletteSpinReq").Count == 1, 10));
            Assert.Equal(new object[] { (ushort)501 }, Calls(host, "RouletteSpinReq")[0].args);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Default_pool_is_the_daily_pool_with_spins_and_a_refused_spin_gives_its_spin_back()
    {
        var host = Game.Boot();
        try
        {
            // A second daily pool with its own roulette (service 502), and a pool of another type before it.
            host.Web.GameData["d_roulettespindata.pool"]["2"] = JObject.Parse("{\"id\": 2, \"pool_type\": 0}");
            host.Web.GameData["d_roulette.roulette"]["2"] = JObject.Parse("{\"id\": 2, \"name\": \"Vong 2\", \"machine\": [1], \"pool_id\": 2}");
            host.Web.GameData["d_serviceconfig.roulette"]["502"] = JObject.Parse("{\"id\": 502, \"minBet\": 0, \"gameid\": 5, \"enable\": 1, \"maxBet\": 0, \"unit\": 0, \"roule_id\": 2}");
            EnterWithBag(host, Bag(1, 0), Bag(2, 2));
            var run = new Commands(host, TextWriter.Null);
            run.Run("call FreeSpinButton.OnFreeSpin");
            // A second tap while the answer is on its way sends nothing.
            run.Run("call FreeSpinButton.OnFreeSpin");
            Assert.True(Runner.RunUntil(() => Calls(host, "RouletteSpinReq").Count == 1, 10));
            Runner.Run(0.3);
            Assert.Single(Calls(host, "RouletteSpinReq"));
            Assert.Equal((ushort)502, Calls(host, "RouletteSpinReq")[0].args[0]);

            host.Game.Push("RouletteSpinResp", (ushort)502, new List<object>(), (ushort)5);
            Shows(ErrorMaps.GetDesc("roulettespin", 5));
            Ok(run);
            // An answer for a spin not asked for shows nothing.
            host.Game.Push("RouletteSpinResp", (ushort)502, new List<object> { Reward(1, 1) }, (ushort)0);
            Runner.Run(0.3);
            Assert.DoesNotContain(Lang(20031, Lang(2421), 1), Commands.Screen());
            // The refused spin was given back: pool 2 still has both.
            run.Run("call FreeSpinButton.OnFreeSpin");
            Assert.True(Runner.RunUntil(() => Calls(host, "RouletteSpinReq").Count == 2, 10));
            Assert.Equal((ushort)502, Calls(host, "RouletteSpinReq")[1].args[0]);

            // Without spins anywhere the default is the first daily pool, which says it has none.
            PushBag(host, Bag(2, 0));
            run.Run("call FreeSpinButton.OnFreeSpin");
            Shows(Lang(20030));
            Assert.Equal(2, Calls(host, "RouletteSpinReq").Count);
        }
        finally { Game.Stop(host); }
    }
}
