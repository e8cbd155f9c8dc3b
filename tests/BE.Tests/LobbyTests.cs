// Lobby (issue 4): header, game pages and tiles, opening games, mini-game windows, jackpot board, chat, mail, history,
// account popup, event banner and the menu's helpers, driven through the MainMenu scene with the Player's typed commands
// (e.g. `call MainPageButton[PageMainRoom].ShowPage`, `call GameButtonItem[btn_tlmn].OpenGame`, `call JackpotButton.OnClick`,
// `push OnGetJackpotInfo [401u16] [5000i32]`, `call ChatButton.ChatClick`, `call PopupTabButton[InboxButton].OnButtonClick`).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameData;
using Player;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test boots its own server host, logs in, drives the menu with typed commands, waits with
/// Until and stops the host in a finally block, so a failing test still releases its host before
/// the next one boots.
/// </summary>
public class LobbyTests
{
    // Exceptions thrown by the handlers of server calls and events (the KBEngine stand-in logs them as errors).
    static readonly List<string> handlerErrors = new List<string>();

    /// <summary>
    /// A static constructor runs once for the class, so the log sink is wrapped a single time
    /// rather than once per test, which would chain a new wrapper onto the sink on every test.
    /// </summary>
    static LobbyTests()
    {
        // The previous sink is captured first so that the wrapper below can pass every message on
        // to it.
        var sink = UnityHost.LogSink;
        UnityHost.LogSink = (type, message) =>
        {
            // Only messages containing " threw " are collected; the list is shared and static, so
            // each access to it goes through a lock on the list itself.
            if (message.Contains(" threw ")) lock (handlerErrors) handlerErrors.Add(message);
            // Each message still reaches the previous sink, so normal logging is unchanged.
            sink(type, message);
        };
    }

    /// <summary>
    /// Boots a host, lets the caller change it before login, logs in and then empties the error
    /// list. The reset runs after login, so errors logged while booting or logging in are not
    /// counted by NoErrors.
    /// </summary>
    static ServerHost Enter(Action<ServerHost> before = null)
    {
        var host = Game.Boot();
        // The hook runs between Boot and Login, so config changes such as a removed game type or
        // an empty event list are in place when the menu first loads.
        before?.Invoke(host);
        Game.Login(host);
        lock (handlerErrors) handlerErrors.Clear();
        return host;
    }

    /// <summary>
    /// Fails on either kind of error: exceptions that Unity recorded, or handler messages collected
    /// by the wrapped sink since the last Enter.
    /// </summary>
    static void NoErrors()
    {
        Assert.Empty(UnityHost.Exceptions);
        lock (handlerErrors) Assert.Empty(handlerErrors);
    }

    static void Do(ServerHost host, params string[] lines)
    {
        // A fresh command runner for each call, with its output sent to TextWriter.Null; the lines
        // run in the order given.
        var run = new Commands(host, TextWriter.Null);
        foreach (var line in lines) run.Run(line);
    }

    /// <summary>
    /// Runs the frame loop until the condition holds, passing 20 to RunUntil; on failure the
    /// message names what was awaited and appends a dump of the screen.
    /// </summary>
    static void Until(Func<bool> done, string what = null) =>
        Assert.True(Runner.RunUntil(done, 20), (what ?? "condition") + "\n" + Commands.Screen());

    /// <summary>
    /// With no args, any call by that name counts. With args the match uses SequenceEqual on boxed
    /// values, so types must match exactly: (ushort)18 matches a ushort argument, but a plain 18 is
    /// an int and does not.
    /// </summary>
    static bool Called(ServerHost host, string method, params object[] args) =>
        host.Game.Calls.Any(c => c.method == method && (args.Length == 0 || c.args.SequenceEqual(args)));

    /// <summary>
    /// Reads a Text component held in the named field of the component and returns its current
    /// string.
    /// </summary>
    static string Text(Component c, string field) => Scenes.Get<Text>(c, field).text;

    /// <summary>The menu's tiles now shown, by image name.</summary>
    static List<string> Tiles()
    {
        // Only tiles under the panel's parentList count, so a tile that sits elsewhere in the
        // scene is not listed.
        var list = Scenes.Get<Transform>(GameCardMenuPanel.Instance, "parentList");
        return list.GetComponentsInChildren<GameButtonItem>().Select(t => t.name).ToList();
    }

    /// <summary>
    /// Waits for any slide in progress to finish before switching pages, then waits again so the
    /// caller sees the new page's settled tiles.
    /// </summary>
    static void Page(ServerHost host, string page)
    {
        // Switching while containers are still moving could leave tiles from both pages under
        // parentList.
        Shown();
        Do(host, "call MainPageButton[Page" + page + "].ShowPage");
        Shown();
    }

    /// <summary>Waits for the page's containers to have slid in (their moving copies are gone).</summary>
    static void Shown()
    {
        // The panel clears isShowingContainer once the slide is done; the extra 0.4 s lets the
        // last frames of the animation run.
        Until(() => !Scenes.Get<bool>(GameCardMenuPanel.Instance, "isShowingContainer"), "the page shown");
        Runner.Run(0.4);
    }

    [Fact]
    public void Header_shows_the_player_and_follows_money_changes()
    {
        // The header is checked against the login account: name player01, gold 1,000,000 and cash
        // 50,000, with digits grouped by commas.
        var host = Enter();
        try
        {
            var header = MainMenuPanel.Instance;
            Assert.Equal("player01", Text(header, "playerNameText"));
            Assert.Equal("1,000,000", Text(header, "moneyText"));
            Assert.Equal("50,000", Text(header, "cashText"));
            host.Game.SetProperty("gold", 1234567L);
            host.Game.SetProperty("cash", 777L);
            // Setting the properties on the server pushes them to the client, and the header
            // follows: 1234567 shows as 1,234,567.
            Until(() => Text(header, "moneyText") == "1,234,567" && Text(header, "cashText") == "777");

            // While a mini game is open the header waits; closing it sends UpdateMoney.
            Do(host, "call JackpotButton.OnClick");
            // The first click on JackpotButton opens the window; the second click, further down,
            // closes it.
            Until(() => MiniGameMgr.Instance.isMiniGameOpen);
            host.Game.SetProperty("gold", 5L);
            // Waiting for the player object to hold the new gold first shows that the value has
            // arrived, so the unchanged header below is held back and not just late.
            Until(() => ClientApp.thePlayer.gold == 5);
            // A further 0.3 s would be enough for the header to update if it were not waiting.
            Runner.Run(0.3);
            // The header still shows the old amount while the mini game is open.
            Assert.Equal("1,234,567", Text(header, "moneyText"));
            Do(host, "call JackpotButton.OnClick");
            // Once the window closes, the held value 5 reaches the header.
            Until(() => Text(header, "moneyText") == "5");

            // A new avatar (ChangeProfileAvatarReq → profile_avatar) reaches the header through ChangeAvatar.
            Do(host, "call ClientApp.ChangeProfileAvatar 3u32");
            // Avatar 3 reaches the header as a sprite named ava3.
            Until(() => header.avatarImage.sprite != null && header.avatarImage.sprite.name == "ava3", "the new avatar");
            NoErrors();
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Pages_show_their_tiles_less_the_removed_game_types_and_switch_the_jackpot_listener()
    {
        // Game type 1 (slots) is switched off in the config.
        var host = Enter(h => h.Web.Config["gameRemove"] = "1");
        try
        {
            Until(() => Tiles().Count > 0, "tiles on the default page");
            Shown();
            // The expected set is a deferred query, so each use below re-runs it over dataMap; it
            // keeps tiles that are not Disable and whose type is not 1.
            var shown = GameButtonData.dataMap.Values.Where(d => d.statusOfGame != GameButtonData.GameStatus.Disable && d.gameType != 1);
            // The default page lists the tiles of show pages 1 to 3 together.
            Assert.Equal(shown.Where(d => d.showPage >= 1 && d.showPage <= 3).Select(d => d.ImageUrl).OrderBy(n => n), Tiles().OrderBy(n => n));
            Assert.DoesNotContain("btn_slot1", Tiles());
            // The default page asks for service info 18 with -1.
            Assert.True(Called(host, "AddServiceInfoListenerReq", (ushort)18, -1));

            Page(host, "MainMiniGame");
            Assert.Equal(shown.Where(d => d.showPage == 2).Select(d => d.ImageUrl).OrderBy(n => n), Tiles().OrderBy(n => n));
            // Moving to the mini game page removes the -1 listener before -3 is added, so only one
            // page's jackpots are heard at a time.
            Assert.True(Called(host, "RemoveServiceInfoListenerReq", (ushort)18, -1) && Called(host, "AddServiceInfoListenerReq", (ushort)18, -3));
            // Back and forth: the pooled containers hold every tile again.
            Page(host, "MainRoom");
            // Returning to the room page must show exactly its own tiles, with none left over in
            // the pooled containers from the mini game page.
            Assert.Equal(shown.Where(d => d.showPage == 1).Select(d => d.ImageUrl).OrderBy(n => n), Tiles().OrderBy(n => n));
            Page(host, "MainMiniGame");
            Assert.Equal(shown.Where(d => d.showPage == 2).Select(d => d.ImageUrl).OrderBy(n => n), Tiles().OrderBy(n => n));
            NoErrors();
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Jackpots_go_on_the_slot_tiles_of_services_noticed_on_the_page()
    {
        var host = Enter();
        try
        {
            // The slot tile must exist before a jackpot is pushed, or there would be nothing to
            // update.
            Until(() => Tiles().Contains("btn_slot1"));
            // 401 is noticed on the main page, 402 on none.
            Do(host, "push OnGetJackpotInfo [401u16, 402u16] [123456i32, 999i32]");
            var tile = UnityEngine.Object.FindObjectsOfType<GameButtonItem>().First(t => t.name == "btn_slot1");
            // 123456 is shown with comma grouping as 123,456.
            Until(() => Text(tile, "textinfo1") == "123,456");
            Assert.True(Scenes.Get<GameObject>(tile, "infoObj").activeSelf);
            // 402 is noticed on no page, so its 999 must not show as a visible second line on the
            // tile.
            Assert.False(Scenes.Get<Text>(tile, "textinfo2").gameObject.activeSelf && Text(tile, "textinfo2") == "999");
            // Back in the lobby after leaving it, the reused tiles show no other game's jackpot.
            Do(host, "call PopupTabButton[AvatarButton].OnButtonClick");
            Until(() => UIManager.Instance.GetCurrentPage() == "PopupPage");
            Do(host, "click PopupTabManager.exitButton");
            Until(() => UIManager.Instance.GetCurrentPage() == "MainMenuPage");
            Shown();
            // The whole screen is searched, so the old amount must be gone from every reused tile,
            // not only from the slot tile.
            Assert.DoesNotContain("123,456", Commands.Screen());
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void A_tile_opens_its_game_by_type_and_a_game_without_a_machine_shows_the_popup()
    {
        var host = Enter();
        try
        {
            Until(() => Tiles().Contains("btn_tlmn"));
            Shown();
            // A card game's tile opens the milestone page and sets the game type to TLMN.
            Do(host, "call GameButtonItem[btn_tlmn].OpenGame");
            Until(() => UIManager.Instance.GetCurrentPage() == "MilestonePage");
            Assert.Equal(KBEngine.GameType.TLMN, UIGameMgr.Instance.gameType);
            // Going back to the menu page and waiting for it to settle means the page switch below
            // starts from a still screen.
            Do(host, "call UIManager.ShowPage MainMenuPage");
            Shown();

            Page(host, "MainMiniGame");
            Do(host, "call GameButtonItem[btn_minixocdia].OpenGame");
            // The expected text is built from language entry 20009 with the same argument, so the
            // check follows whatever the text table holds.
            Until(() => Commands.Screen().Contains(LanguageData.GetContent(20009, "MiniXocDia")), "popup 20008/20009");
            // The popup must be closed, or it could sit over the next game's window.
            Do(host, "call MessagePopup.OnButtonOk");

            Do(host, "call GameButtonItem[btn_minislots].OpenGame");
            // A mini game opens as a cloned window and marks the manager's mini game as open.
            Until(() => GameObject.Find("MiniSlots(Clone)") != null && MiniGameMgr.Instance.isMiniGameOpen, "the mini game window");

            Page(host, "MainSlot");
            Do(host, "call GameButtonItem[btn_slot1].OpenGame");
            // A slot tile loads a scene of its own, named slot1 here.
            Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "slot1", "the slot scene");
            NoErrors();
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void A_game_not_yet_downloaded_downloads_first_then_opens()
    {
        // Boot and Login are called directly, not through Enter, so the asset bundle flag is set
        // before login builds the tiles.
        var host = Game.Boot();
        // The flag is static and shared, so it is set back to false in finally; otherwise later
        // tests would see every game as needing a download.
        LocalConfig.Ins.useAssetBunlde = true;
        try
        {
            Game.Login(host);
            var tile = UnityEngine.Object.FindObjectsOfType<GameButtonItem>().First(t => t.name == "btn_tlmn");
            // Before the first click the tile asks for a download.
            Assert.True(Scenes.Get<GameObject>(tile, "please_download").activeSelf);
            Do(host, "call GameButtonItem[btn_tlmn].OpenGame");
            // The downloading state is asserted straight after the click, with no wait, so the
            // switch happens within OpenGame itself.
            Assert.True(Scenes.Get<GameObject>(tile, "downloading").activeSelf);
            // The web stand-in sends the bundle in four parts, so the tile shows a share on the way.
            Until(() => int.TryParse(Text(tile, "loadPercent").TrimEnd('%'), out int p) && p > 0 && p < 100);
            // DownloadDone puts the tile back to normal; the game opens on the next click.
            Until(() => !Scenes.Get<GameObject>(tile, "please_download").activeSelf && !Scenes.Get<GameObject>(tile, "downloading").activeSelf);
            // After the download the bundle for tlmn is cached.
            Assert.True(AssetBundles.AssetBundleManager.IsVersionCached("tlmn"));
            // The download does not open the game by itself; a second click is needed.
            Assert.NotEqual("MilestonePage", UIManager.Instance.GetCurrentPage());
            Do(host, "call GameButtonItem[btn_tlmn].OpenGame");
            Until(() => UIManager.Instance.GetCurrentPage() == "MilestonePage");
        }
        finally
        {
            LocalConfig.Ins.useAssetBunlde = false;
            Game.Stop(host);
        }
    }

    [Fact]
    public void A_failed_download_leaves_the_tile_on_download()
    {
        var host = Game.Boot();
        // The same flag is set here and reset in finally, as in the download test above.
        LocalConfig.Ins.useAssetBunlde = true;
        try
        {
            Game.Login(host);
            var tile = UnityEngine.Object.FindObjectsOfType<GameButtonItem>().First(t => t.name == "btn_tlmn");
            // Stopping the web server before the click makes the download fail.
            host.Web.Stop();
            Do(host, "call GameButtonItem[btn_tlmn].OpenGame");
            // After the failure the tile goes back to asking for a download and no longer shows
            // progress.
            Until(() => Scenes.Get<GameObject>(tile, "please_download").activeSelf && !Scenes.Get<GameObject>(tile, "downloading").activeSelf);
            // Nothing is cached for tlmn after the failure.
            Assert.False(AssetBundles.AssetBundleManager.IsVersionCached("tlmn"));
        }
        finally
        {
            LocalConfig.Ins.useAssetBunlde = false;
            Game.Stop(host);
        }
    }

    /// <summary>
    /// Receives the open and close events, which are bound by method name, so the strings passed to
    /// registerOut must match Opened and Closed exactly.
    /// </summary>
    class Heard
    {
        /// <summary>
        /// Window names are recorded in the order the events arrive.
        /// </summary>
        public List<string> opened = new List<string>(), closed = new List<string>();
        public void Opened(string name) => opened.Add(name);
        public void Closed(string name) => closed.Add(name);
    }

    [Fact]
    public void Mini_game_windows_open_under_the_mini_game_canvas_and_close_when_dragged_off_screen()
    {
        // No event banner, which would lie over the windows.
        var host = Enter(h => h.Web.GameConfig["Events"] = new Newtonsoft.Json.Linq.JArray());
        var heard = new Heard();
        // Registered before any window opens so that no event is missed; both are deregistered in
        // finally so later tests never call into this object.
        KBEngine.Event.registerOut(MiniGameMgr.OnMiniGameOpen, heard, "Opened");
        KBEngine.Event.registerOut(MiniGameMgr.OnMiniGameClose, heard, "Closed");
        try
        {
            Do(host, "call JackpotButton.OnClick");
            Until(() => heard.opened.Contains("JackpotUIPanel"));
            var window = JackpotUIPanelMgr.Instance.transform;
            // The jackpot window is parented under the MiniGame canvas.
            Assert.Equal(UIManager.Instance.GetCanvas(UIManager.UIModuleType.MiniGame), window.parent);
            // No wait panel stays on screen once the window is open.
            Assert.False(UIManager.Instance.FindPanel("WaitPanel").activeSelf);

            // Dragging 1500 to the right takes the window off the screen, which closes it.
            Do(host, "drag 0 0 1500 0");
            Until(() => heard.closed.Contains("JackpotUIPanel"));
            Assert.False(window.gameObject.activeSelf);
            // Closing the window also clears the manager's open flag.
            Assert.False(MiniGameMgr.Instance.isMiniGameOpen);

            // The Tai Xiu window has its own drag.
            Page(host, "MainMiniGame");
            Do(host, "call GameButtonItem[btn_taixiu].OpenGame");
            Until(() => heard.opened.Contains("TaiXiu"));
            // The Tai Xiu window is closed by dragging it 900 upward.
            Do(host, "drag 0 0 0 -900");
            Until(() => heard.closed.Contains("TaiXiu"));

            // A mini game that cannot be loaded reports failure and leaves no wait panel.
            bool? result = null;
            // There is no mini game named NoSuchGame, so loading it fails and the callback gets
            // false.
            MiniGameMgr.Instance.OpenMiniGame("NoSuchGame", ok => result = ok);
            Until(() => result == false);
            // The wait panel is hidden again after the failure.
            Assert.False(UIManager.Instance.FindPanel("WaitPanel").activeSelf);
        }
        finally
        {
            KBEngine.Event.deregisterOut(MiniGameMgr.OnMiniGameOpen, heard, "Opened");
            KBEngine.Event.deregisterOut(MiniGameMgr.OnMiniGameClose, heard, "Closed");
            Game.Stop(host);
        }
    }

    [Fact]
    public void The_mini_game_list_unrolls_and_a_game_opened_from_it_rolls_it_up()
    {
        var host = Enter();
        try
        {
            var ui = UnityEngine.Object.FindObjectOfType<MiniGameUI>();
            var content = Scenes.Get<RectTransform>(ui, "ParentContent");
            var minis = GameButtonData.GetList(GameButtonData.PageType.Minigame);
            // The list holds one tile per mini game entry in the table, compared by image name.
            Assert.Equal(minis.Select(d => d.ImageUrl).OrderBy(n => n), content.GetComponentsInChildren<GameButtonItem>().Select(t => t.name).OrderBy(n => n));
            Do(host, "set MiniGameUI.toglgtBtn true");
            // Open height is 150 per tile: with four mini games the content grows to 600.
            Until(() => Math.Abs(content.sizeDelta.y - 150 * minis.Count) < 0.01f, "the list open");
            Do(host, "call GameButtonItem[mini_taixiu].OpenGame");
            // The toggle is off straight after OpenGame, while the list takes further frames to
            // shrink to 0.
            Assert.False(Scenes.Get<Toggle>(ui, "toglgtBtn").isOn);
            Until(() => content.sizeDelta.y == 0, "the list closed");
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Jackpot_board_lists_the_services_of_its_board_grouped_by_bet()
    {
        var host = Enter();
        try
        {
            // The shipped services: 401 (bet 100) on board 1, 403, 411 and 421 (bet 1000) on board 2, 413 and 423 (10000) on board 3.
            const string jackpots = "push OnGetJackpotInfo [401u16, 403u16, 411u16, 421u16, 413u16, 423u16, 401u16] [100i32, 200i32, 300i32, 400i32, 500i32, 600i32, 700i32]";
            Do(host, "call JackpotButton.OnClick");
            // Board 1 asks with -(1 << 16), which is -65536.
            Until(() => Called(host, "AddServiceInfoListenerReq", (ushort)18, -(1 << 16)));
            Do(host, jackpots);
            Func<List<string>> rows = () => JackpotUIPanelMgr.Instance.GetComponentsInChildren<JackpotPanelItem>().Select(r => r.textGameName.text + " " + r.textMoney.text).ToList();
            // Only board 1's service 401 is listed.
            Until(() => rows().SequenceEqual(new[] { "Slot 100" }), "board 1, bet 100");

            Do(host, "call JackpotUIPanelMgr.On1000Click true");
            // Board 2 removes the -65536 listener and adds -(2 << 16), which is -131072.
            Until(() => Called(host, "RemoveServiceInfoListenerReq", (ushort)18, -(1 << 16)) && Called(host, "AddServiceInfoListenerReq", (ushort)18, -(2 << 16)));
            // Jackpots are pushed again after each switch, since a switch shows only amounts that
            // arrive for the new board.
            Do(host, jackpots);
            Until(() => rows().SequenceEqual(new[] { "Slot 200", "Mini Poker 300", "Mini Slot 400" }), "board 2, bet 1000");
            // Both commands run in one Do call, the switch first and then the push.
            Do(host, "call JackpotUIPanelMgr.On10000Click true", jackpots);
            // Board 3 shows only services 413 and 423.
            Until(() => rows().SequenceEqual(new[] { "Mini Poker 500", "Mini Slot 600" }), "board 3, bet 10000");
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Chat_loads_history_sends_and_receives_and_shows_server_notices()
    {
        var host = Enter();
        try
        {
            Do(host, "call ChatButton.ChatClick");
            // Opening the chat adds a listener with arguments 1, 0 and 0.
            Until(() => Called(host, "AddChatListenerReq", (ushort)1, 0u, 0u), "the chat listener");
            // The reply carries two history messages: the one on channel 5 shows with the name in
            // brackets, and the one on channel 4 as "name: message".
            Do(host, "push AddChatListenerResp 1u16 [{\"name\": \"GM\", \"msg\": \"Chao mung\", \"time\": 100u32, \"channelID\": 5u8}, {\"name\": \"ban1\", \"msg\": \"hello\", \"time\": 101u32, \"channelID\": 4u8}] 2u32 101u32 [] 0u32 0u32");
            var chat = UnityEngine.Object.FindObjectOfType<ChatMgr>();
            Until(() => chat.txtContent.text.Contains("[GM] Chao mung") && chat.txtContent.text.Contains("ban1: hello"));

            // The second SendMsg runs with an empty input.
            Do(host, "set ChatMgr.inputMessage \"xin chao\"", "call ChatMgr.SendMsg", "set ChatMgr.inputMessage \"\"", "call ChatMgr.SendMsg");
            Until(() => Called(host, "ChatReq", (byte)5, (ushort)1, "xin chao"));
            Runner.Run(0.3);
            // Exactly one ChatReq was sent, so the empty input sent nothing.
            Assert.Equal(1, host.Game.Calls.Count(c => c.method == "ChatReq"));

            // The three pushes are: the player's own message in room 1, a message in room 2, and
            // one on channel 7.
            Do(host, "push OnChat 5u8 1u16 \"player01\" \"xin chao\" 200u32", "push OnChat 5u8 2u16 \"khac\" \"phong khac\" 201u32",
                     "push OnChat 7u8 1u16 \"ban2\" \"the gioi\" 202u32");
            // The player's own message is marked "(tôi)".
            Until(() => chat.txtContent.text.Contains("player01 (tôi): xin chao"));
            // A message for another room stays out of this room's chat.
            Assert.DoesNotContain("phong khac", chat.txtContent.text);
            Assert.DoesNotContain("the gioi", chat.txtContent.text);
            // The channel 7 message is left out of the room text but shows as a notification.
            Until(() => Text(MessageMgr.Instance, "textNotification") == "the gioi", "the world message as a notification");

            // Switching to the world channel lists that message and turns off typing.
            Do(host, "call ChatMgr.SetWordChannel");
            Assert.Contains("ban2: the gioi", chat.txtContent.text);
            Assert.False(chat.inputMessage.interactable);

            // Server notices queue up as notifications, five seconds each.
            Do(host, "push ShowTextID 0u8 2303u32", "push ShowTextIDWithArgs 0u8 20031u32 [\"Vé\", 2i32]");
            Until(() => Text(MessageMgr.Instance, "textNotification") == "Tài Xỉu", "ShowTextID");
            // Stepping 5.5 s moves past the first notice's five seconds.
            UnityHost.Step(5.5f);
            // The arguments are filled into the text of entry 20031: "Vé" and 2 give "Vé x2".
            Until(() => Text(MessageMgr.Instance, "textNotification") == "Bạn nhận được Vé x2.", "ShowTextIDWithArgs");
            Do(host, "call ChatButton.ChatClick");
            // A second click closes the chat and removes its listener.
            Until(() => Called(host, "RemoveChatListenerReq", (ushort)1));
            NoErrors();
        }
        finally { Game.Stop(host); }
    }

    /// <summary>
    /// Builds one mail entry in the command syntax, with typed suffixes such as i64 and u32 on the
    /// numbers.
    /// </summary>
    static string Mail(long id, string title, uint state, uint time) =>
        "{\"mail_id\": " + id + "i64, \"from\": \"GM\", \"title\": \"" + title + "\", \"state\": " + state + "u32, \"type\": 0u8, \"time\": " + time + "u32}";

    /// <summary>
    /// Only rows placed under contentList count, so a row object elsewhere in the scene is not read
    /// as a mail.
    /// </summary>
    static List<string> MailRows() => UnityEngine.Object.FindObjectsOfType<MailItemUI>()
        .Where(m => m.transform.parent.name == "contentList").Select(m => Scenes.Get<Text>(m, "txtTitle").text).ToList();

    [Fact]
    public void Inbox_lists_newest_mail_first_pages_and_claims_an_attachment_with_the_captcha()
    {
        var host = Enter();
        try
        {
            Do(host, "call PopupTabButton[InboxButton].OnButtonClick");
            // Opening the inbox asks for mail page 1.
            Until(() => Called(host, "MailGetInfoReq", 1), "MailGetInfoReq");
            // Times are 1000, 3000, 4000 and 2000; the mail in state 6 (An) is hidden and the rest
            // sort newest first: Qua, Giua, Cu.
            Do(host, "push OnGetMailInfo [" + Mail(1, "Cu", 1, 1000) + ", " + Mail(2, "Qua", 2, 3000) + ", " + Mail(3, "An", 6, 4000) + ", " + Mail(4, "Giua", 0, 2000) + "] 1i32 2i32");
            Until(() => MailRows().SequenceEqual(new[] { "Qua", "Giua", "Cu" }), "newest first, state 6 hidden");

            Do(host, "call PageNumberItem[Page2].ButtonClick");
            Until(() => Called(host, "MailGetInfoReq", 2));
            Do(host, "push OnGetMailInfo [" + Mail(5, "Trang hai", 0, 500) + "] 2i32 2i32");
            // Page 2 replaces the rows; none of page 1's rows stay.
            Until(() => MailRows().SequenceEqual(new[] { "Trang hai" }), "page 2 without the rows of page 1");

            // Going back to a single-mail page 1 leaves Qua as the only row, so row #0 below is
            // that mail.
            Do(host, "push OnGetMailInfo [" + Mail(2, "Qua", 2, 3000) + "] 1i32 2i32");
            Until(() => MailRows().SequenceEqual(new[] { "Qua" }));
            Do(host, "call MailItemUI[#0].OpenDetail");
            // The id is passed as a long, 2L, to match the boxed argument of MailReadReq.
            Until(() => Called(host, "MailReadReq", 2L));
            Do(host, "push MailReadResp {\"mail_id\": 2i64, \"from\": \"GM\", \"title\": \"Qua\", \"state\": 2u32, \"type\": 1u8, \"time\": 3000u32, \"name\": \"GM\", \"text\": \"Tang ban 5 luot quay\", \"timeout\": 0u32, \"attachment\": [5u32]} 0u16");
            var inbox = HopthuTab.Instance;
            // Reading the mail shows its text and asks for its attachment info.
            Until(() => Text(inbox, "txtDetail") == "Tang ban 5 luot quay" && Called(host, "MailGetAttachInfoReq", 2L));
            Assert.True(Scenes.Get<Button>(inbox, "btnNhan").gameObject.activeInHierarchy);

            // No captcha typed: the mail error 209, nothing sent.
            Do(host, "click HopthuTab.btnNhan");
            // Claiming with an empty captcha shows mail error 209 and sends no claim.
            Until(() => Commands.Screen().Contains(ErrorMaps.GetDesc("mail", 209)));
            Do(host, "call MessagePopup.OnButtonOk");
            Assert.False(Called(host, "MailRecvAttachReq"));

            // The captcha picture clears the input when it comes, so the code is typed after it.
            Do(host, "push MailGetAttachInfoResp 2i64 {\"id\": [1u32], \"held\": [5u32]} 77i64 0u16");
            Until(() => inbox.captchaMgr.imageSmall.overrideSprite != null, "the captcha picture");
            // The code is set after the picture has arrived, because the picture clears the input.
            Do(host, "set CaptchaMgr.inputCapcha \"1234\"", "click HopthuTab.btnNhan");
            // The claim carries the mail id and the typed code.
            Until(() => Called(host, "MailRecvAttachReq", 2L, "1234"));
            Do(host, "push MailRecvAttachResp 2i64 1001u16");
            // Reply 1001 shows its mail error text.
            Until(() => Commands.Screen().Contains(ErrorMaps.GetDesc("mail", 1001)));
            Do(host, "call MessagePopup.OnButtonOk", "push MailRecvAttachResp 2i64 0u16");
            // A zero reply hides the claim button.
            Until(() => !Scenes.Get<Button>(inbox, "btnNhan").gameObject.activeSelf);
            // A successful claim sets the mail's state to 4.
            Assert.Equal(4u, MailMgr.Instance.lstMails.Single(m => m.mail_id == 2).state);

            // Replies for a mail that a list fetched since no longer holds throw nothing.
            Do(host, "push OnGetMailInfo [" + Mail(6, "Moi", 0, 5000) + "] 1i32 1i32", "push MailGetAttachInfoResp 2i64 {\"id\": [1u32], \"held\": [5u32]} 78i64 0u16",
                     "push MailRecvAttachResp 2i64 1001u16");
            Until(() => MailRows().SequenceEqual(new[] { "Moi" }));
            // The extra half second lets any late handler run before errors are checked.
            Runner.Run(0.5);
            NoErrors();
        }
        finally { Game.Stop(host); }
    }

    /// <summary>
    /// Builds one history row in the command syntax; extraType and extra default to none and an
    /// empty string.
    /// </summary>
    static string History(long id, int money, long balance, byte extraType = 0, string extra = "") =>
        "{\"transID\": " + id + "i64, \"serviceID\": 101u16, \"transTime\": 1700000000u32, \"transMoney\": " + money + "i32, \"money\": " + balance
        + "i64, \"reason\": 1u16, \"desc\": \"Giao dich " + id + "\", \"extra_data_type\": " + extraType + "u8, \"extra_data\": \"" + extra + "\"}";

    [Fact]
    public void History_tab_asks_per_type_and_page_and_shows_rows_with_the_current_page_lit()
    {
        var host = Enter();
        try
        {
            Do(host, "call PopupTabButton[HistoryButton].OnButtonClick");
            // The default tab asks for type 1, page 1.
            Until(() => Called(host, "GetBankHistoryReq", (byte)1, (short)1), "the default tab, cash play");
            // The reply says page 1 of 3.
            Do(host, "push GetBankHistoryResp 1u8 [" + History(11, -5000, 45000) + ", " + History(12, 20000, 65000) + "] 1i32 3i32");
            var rows = HistoryMgr.Instance.lstViews;
            Until(() => rows.Count(r => r.gameObject.activeSelf) == 2);
            // The id is shown as eight hex digits: 11 gives 0000000B.
            var row = rows.First(r => r.magdText.text == "0000000B");
            // Amounts in this tab use dots to group digits, unlike the commas in the header: -5000
            // shows as -5.000.
            Assert.Equal("-5.000", row.phatsinhText.text);
            Assert.Equal("45.000", row.soduText.text);
            Assert.Equal("Giao dich 11", row.motaText.text);
            Assert.True(row.iconRuby.gameObject.activeSelf);
            Runner.Run(0.3);
            var pages = HistoryMgr.Instance.lstPage;
            // With three pages, three of the five page buttons show.
            Assert.Equal(new[] { true, true, true, false, false }, pages.Select(p => p.gameObject.activeSelf));
            // Only the button of the current page is lit.
            Assert.Equal(new[] { true, false, false }, pages.Take(3).Select(p => p.Actived.gameObject.activeSelf));

            Do(host, "call PageNumberItem[Page3].ButtonClick");
            Until(() => Called(host, "GetBankHistoryReq", (byte)1, (short)3));
            // Extra type 1 carries fields separated by "|".
            Do(host, "push GetBankHistoryResp 1u8 [" + History(13, 100, 100, 1, "VTT|SERI123|CODE456|2027-01-01") + "] 3i32 3i32");
            // Page 3 is lit and page 1 is not, and only the one row shows.
            Until(() => rows.Count(r => r.gameObject.activeSelf) == 1 && pages[2].Actived.gameObject.activeSelf && !pages[0].Actived.gameObject.activeSelf);
            // A bought card's info button shows the card.
            Do(host, "click HistoryListItemView[#0].btnInfo");
            // The card view shows the second field, SERI123, as the serial.
            Until(() => Commands.Screen().Contains("ViewCardInfo(Clone)/textSerial: SERI123"), "the card");

            // Another type starts at page 1; the same type again asks nothing.
            Do(host, "set HistoryTabButton[HistoryTopupGold].toggleButton true");
            // Another type starts again at page 1.
            Until(() => Called(host, "GetBankHistoryReq", (byte)2, (short)1));
            int asked = host.Game.Calls.Count(c => c.method == "GetBankHistoryReq");
            // Choosing the same type again sends no new request.
            Do(host, "call HistoryTabButton[HistoryTopupGold].OnClick true");
            Assert.Equal(asked, host.Game.Calls.Count(c => c.method == "GetBankHistoryReq"));

            // More pages than page buttons: the rows still fill and the first page is lit.
            Do(host, "push GetBankHistoryResp 2u8 [" + History(14, 1, 1) + ", " + History(15, 2, 3) + "] 1i32 7i32");
            Until(() => rows.Count(r => r.gameObject.activeSelf) == 2 && pages.All(p => p.gameObject.activeSelf) && pages[0].Actived.gameObject.activeSelf);
            NoErrors();
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Account_popup_opens_each_tab_and_closes_to_the_menu()
    {
        var host = Enter();
        try
        {
            var popup = PopupTabManager.Instance;
            // A tab counts as shown when its object on the popup is active.
            Func<string, bool> shown = tab => Scenes.Get<GameObject>(popup, tab).activeSelf;
            Do(host, "call PopupTabButton[InboxButton].OnButtonClick");
            // The inbox button opens the popup page on the inbox tab.
            Until(() => UIManager.Instance.GetCurrentPage() == "PopupPage" && shown("inboxTabObject"));
            Do(host, "set PopupTabButton[TabHistory].togleButton true");
            // Each toggle shows its tab and hides the one before.
            Until(() => shown("historyTabObject") && !shown("inboxTabObject"));
            Do(host, "set PopupTabButton[TabPrivate].togleButton true");
            Until(() => shown("privateTabObject") && !shown("historyTabObject"));
            Do(host, "click PopupTabManager.exitButton");
            Until(() => UIManager.Instance.GetCurrentPage() == "MainMenuPage");
            Do(host, "call PopupTabButton[AvatarButton].OnButtonClick");
            // Reopening from the avatar button shows only the avatar tab, not the tab that was
            // open when the popup closed.
            Until(() => UIManager.Instance.GetCurrentPage() == "PopupPage" && shown("avatarTabObject") && !shown("privateTabObject"));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void A_message_shown_from_a_popup_button_stays_shown()
    {
        var host = Enter();
        try
        {
            // The OK callback opens a second popup; this checks that closing the first one does
            // not hide the second.
            MessageMgr.ShowPopup("Hoi", "Mot", MessageMgr.MsgType.OkCancel, ok => MessageMgr.ShowPopup("Hoi", "Hai"));
            Game.Shows("Info: Mot");
            Do(host, "call MessagePopup.OnButtonOk");
            Runner.Run(0.5);
            // After half a second the popup is still shown, with the second message, "Hai".
            Assert.True(MessagePopup.instance.gameObject.activeSelf && MessagePopup.instance.Info.text == "Hai", Commands.Screen());
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Event_banner_opens_by_itself_steps_through_the_images_and_follows_their_links()
    {
        var host = Enter();
        try
        {
            // The banner opens by itself once the page has been shown for a while.
            Until(() => ViewEventImage.Instance != null && ViewEventImage.Instance.isActiveAndEnabled, "the banner after 5 s");
            var img = ViewEventImage.Instance.imgShow;
            Assert.Equal("khaitruong1", img.overrideSprite.name);
            // Next moves from the first image to the second.
            Do(host, "call ViewEventImage.Next");
            Assert.Equal("khaitruong2", img.overrideSprite.name);
            // Back returns to the first image, and a click opens its link in the web view.
            Do(host, "call ViewEventImage.Back", "call ViewEventImage.OnClick");
            Until(() => UIManager.Instance.FindPanel("WebView").activeSelf);
            Assert.Equal("https://example.com/khai-truong", CardWebView.Instance.currentUrl);
            // Following a link closes the banner.
            Assert.False(ViewEventImage.Instance.gameObject.activeSelf);
            Do(host, "call EventsButton.OnClick");
            Until(() => ViewEventImage.Instance.isActiveAndEnabled, "the banner again");
            // Dragged off the screen, the banner panel closes.
            Do(host, "drag 0 0 -1200 0");
            Until(() => !ViewEventImage.Instance.gameObject.activeSelf, "the banner dragged away");

            // An image pushed on chat channel 8 shows over the configured one.
            Do(host, "push OnChat 8u8 0u16 \"\" \"" + host.BaseUrl + "bgloading/event.png\" 0u32");
            // The pushed image is shown once its texture has loaded.
            Until(() => ViewEventImage.Instance.isActiveAndEnabled && img.overrideSprite != null && img.overrideSprite.texture != null, "the pushed image");
            NoErrors();
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Menu_helpers_follow_the_game_config_and_the_account_permits()
    {
        // Turning off the BankCashout permit before login hides the cashout button.
        var host = Enter(h => h.Web.GameConfig["Permits"]["BankCashout"] = false);
        try
        {
            var hotLine = UnityEngine.Object.FindObjectOfType<hotLineUI>();
            Assert.Equal("1900 0000", hotLine.textHotLine.text);
            // Clicking shows the number in a panel that closes by itself after 10 s.
            Do(host, "call hotLineUI.OnHotLineClick");
            Until(() => Commands.Screen().Contains("textHotLine: 1900 0000"));
            // Stepping 11 s moves past those 10 s.
            UnityHost.Step(11f);
            Until(() => !Commands.Screen().Contains("textHotLine"), "the hot line closing after 10 s");

            Assert.Null(GameObject.Find("CashoutButton"));
            // The chat button stays, since only cashout was switched off.
            Assert.NotNull(GameObject.Find("ChatButton"));

            Do(host, "set MoreButtonUI.toglgtBtn true");
            Assert.True(Scenes.Get<Transform>(UnityEngine.Object.FindObjectOfType<MoreButtonUI>(), "Panel").gameObject.activeSelf);
            // Pressing scales the object down to 0.9.
            Do(host, "call UIScaleOnPress.OnPress true");
            var scaled = UnityEngine.Object.FindObjectOfType<UIScaleOnPress>().transform;
            Until(() => Math.Abs(scaled.localScale.x - 0.9f) < 0.001f, "pressed scale");
            var dichvu = UnityEngine.Object.FindObjectOfType<DichvuList>();
            // OpenDefault with 1 shows the bank object and hides the card top-up object.
            Do(host, "call DichvuList.OpenDefault 1");
            Assert.True(Scenes.Get<GameObject>(dichvu, "NganhangObject").activeSelf);
            Assert.False(Scenes.Get<GameObject>(dichvu, "NaptheDtObject").activeSelf);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Facebook_invite_lists_the_friends_and_sends_the_request_to_the_chosen_ones()
    {
        var host = Enter();
        try
        {
            // The count of requests already sent is taken first, because the SDK keeps its
            // requests for the whole process across tests.
            int sent = Facebook.Unity.FB.AppRequests.Count;
            // The sign-in answers as this user (the SDK keeps a sign-in for the process, so only when none is kept).
            if (!Facebook.Unity.FB.IsLoggedIn) Do(host, "fb 5550001 token1");
            // Signing in lists the account's two friends.
            Do(host, "click MoibanMgr.btnLogin");
            Until(() => UnityEngine.Object.FindObjectsOfType<FriendsUIView>().Length == 2, "the friend rows");
            var rows = UnityEngine.Object.FindObjectsOfType<FriendsUIView>();
            Assert.Equal(new[] { "Ban Hai", "Ban Mot" }, rows.Select(r => r.friendName.text).OrderBy(n => n));
            // Selecting row #1 and then inviting sends one request.
            Do(host, "set FriendsUIView[#1].friendSelect true", "click MoibanMgr.btnInvite");
            Until(() => Facebook.Unity.FB.AppRequests.Count == sent + 1);
            // The request holds only the chosen friend's id.
            Assert.Equal(new[] { rows[1].FriendId }, Facebook.Unity.FB.AppRequests.Last());
        }
        finally { Game.Stop(host); }
    }
}
