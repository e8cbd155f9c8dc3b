// Accounts: log in, register, create a character, enter the game, profile and password (issue 3).
// The Player's typed commands for a first login (register with the captcha the web stand-in prints as "web: captcha NNNN",
// then create the character); Game.Login(host) does the same for an account it adds on the web stand-in:
//   call UIManager.ShowPage Register
//   set RegisterPanelMgr.username player01
//   set RegisterPanelMgr.password secret01
//   set RegisterPanelMgr.passwordverify secret01
//   set CaptchaMgr.inputCapcha "NNNN"
//   click RegisterPanelMgr.OkButton
//   wait 2
//   set Toggle[avatarObject(Clone)].isOn true
//   call CreateCharacterPanelMgr.CreateCharacter "player01"
//   wait 3
// A later login: set LoginPanelMgr.username player01 / set LoginPanelMgr.password secret01 / call LoginPanelMgr.RendaLiaLogin.
// Other sign-ins: call LoginPanelMgr.SocialLogin (device/Google); fb 1234567890 token1 + call LoginPanelMgr.LoginFacebook.
// Server side: kick 9 / drop / basefail 11; a popup's OK is call MessagePopup.OnButtonOk.
using System;
using System.IO;
using System.Linq;
using GameData;
using Player;
using RendaLia;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test boots its own host with Game.Boot and stops it in a finally block, so a failed
/// assertion still stops it. Static client state such as LoginSave and ClientApp.thePlayer is read
/// and written directly, and some tests set LoginSave before the Login scene opens.
/// </summary>
public class AccountTests
{
    /// <summary>
    /// The text comes from the active language, so assertions built on Lang follow a language
    /// switch; the ChangeLang test depends on this.
    /// </summary>
    static string Lang(int id) => LanguageData.GetContent(id);
    /// <summary>
    /// Polls the rendered screen text until it contains text or the time runs out. It returns false
    /// instead of failing, so callers wrap it in Assert.True and usually pass Commands.Screen() as
    /// the message.
    /// </summary>
    static bool Shows(string text, double seconds = 20) => Runner.RunUntil(() => Commands.Screen().Contains(text), seconds);
    /// <summary>
    /// Fails the test if done is still false after 40; the message is the label followed by the
    /// screen dump, which shows where the UI stopped.
    /// </summary>
    static void Until(Func<bool> done, string what) => Assert.True(Runner.RunUntil(done, 40), what + "\n" + Commands.Screen());

    /// <summary>
    /// Typed set/call commands on LoginPanelMgr need its instance, so this waits for the Login
    /// scene with the panel active before handing out a runner. The runner's output goes to
    /// TextWriter.Null.
    /// </summary>
    static Commands AtLogin(ServerHost host)
    {
        Until(() => SceneManager.GetActiveScene().name == "Login" && LoginPanelMgr.Instance != null
            && LoginPanelMgr.Instance.gameObject.activeInHierarchy, "Login scene");
        return new Commands(host, TextWriter.Null);
    }

    static void TypeLogin(Commands run, string name, string password)
    {
        run.Run("set LoginPanelMgr.username \"" + name + "\"");
        run.Run("set LoginPanelMgr.password \"" + password + "\"");
        // The two fields are set before the login call so it reads the values just typed.
        run.Run("call LoginPanelMgr.RendaLiaLogin");
    }

    /// <summary>
    /// Used as the end point of a successful login for an account that has no character yet, since
    /// the create page follows once the game server is reached.
    /// </summary>
    static bool CreatePageShown() => CreateCharacterPanelMgr.Instance != null && CreateCharacterPanelMgr.Instance.gameObject.activeInHierarchy;

    /// <summary>Waits for the captcha the web stand-in drew (no key) and returns its code.</summary>
    static string Captcha(ServerHost host, string previous = null)
    {
        string code = null;
        // The assignment inside the lambda keeps the last code read. Passing the code already used
        // makes the wait last until a newly drawn one appears; with previous null, whatever code
        // was drawn last is accepted.
        Until(() => (code = host.Web.LastCaptcha) != null && code != previous, "captcha");
        return code;
    }

    /// <summary>
    /// Fills all four fields and then clicks OK. The field checks in
    /// Register_checks_each_field_before_sending answer this click without any web call.
    /// </summary>
    static void Register(Commands run, string name, string password, string verify, string captcha)
    {
        run.Run("set RegisterPanelMgr.username \"" + name + "\"");
        run.Run("set RegisterPanelMgr.password \"" + password + "\"");
        run.Run("set RegisterPanelMgr.passwordverify \"" + verify + "\"");
        run.Run("set CaptchaMgr.inputCapcha \"" + captcha + "\"");
        run.Run("click RegisterPanelMgr.OkButton");
    }

    /// <summary>
    /// Logging out asks for confirmation first: the popup text Lang(20007) must appear before
    /// OnButtonOk is called. Only then does the client go back to Login.
    /// </summary>
    static void Logout(Commands run)
    {
        run.Run("click MainMenuPanel.btnLogout");
        Assert.True(Shows(Lang(20007)));
        run.Run("call MessagePopup.OnButtonOk");
        // Only checks that the panel exists, not that it is active, unlike AtLogin.
        Until(() => SceneManager.GetActiveScene().name == "Login" && LoginPanelMgr.Instance != null, "back at Login");
    }

    [Fact]
    public void Password_login_creates_the_character_and_enters_the_game()
    {
        var host = Game.Boot();
        try
        {
            Game.Login(host);
            var p = ClientApp.thePlayer;
            // A single tuple comparison checks the name, the id, the cash and the gold. The
            // entity's playerId must equal the web account's AccountId cast to int.
            Assert.Equal(("player01", (int)host.Accounts.Find("player01").AccountId, GameServer.StartCash, GameServer.StartGold),
                (p.name, p.playerId, p.cash, p.gold));
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Contains("playerNameText: player01", Commands.Screen());
            Assert.Contains(host.Game.Calls, c => c.method == "reqEnterGame");
            // Any exception the Unity host recorded during the login fails the test.
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Login_shows_1108_for_an_empty_field_the_web_error_for_a_wrong_password_and_servererror_for_a_refusal()
    {
        var host = Game.Boot();
        try
        {
            host.Accounts.Add("player01", "secret01");
            var run = AtLogin(host);
            TypeLogin(run, "player01", "");
            Assert.True(Shows(Lang(1108)));
            Assert.DoesNotContain("UserLogin", host.Web.Calls);

            TypeLogin(run, "player01", "wrong01");
            // A wrong password does reach the web, which refuses it; the client shows Lang(3001)
            // in textMessage.
            Assert.True(Shows("textMessage: " + Lang(3001)), Commands.Screen());

            host.Game.RefuseLogins = KBEngine.Wire.ErrNamePassword;
            TypeLogin(run, "player01", "secret01");
            Assert.True(Shows(ErrorMaps.GetDesc("servererror", KBEngine.Wire.ErrNamePassword)), Commands.Screen());
            Assert.Null(ClientApp.thePlayer);

            // Saving the password: the login that reaches the game keeps it for the next start.
            host.Game.RefuseLogins = 0;
            // The save box is ticked before the successful login. The name and the flag are saved
            // once the create page shows.
            run.Run("set LoginPanelMgr.chkSavePass true");
            TypeLogin(run, "player01", "secret01");
            Until(CreatePageShown, "create page");
            Until(() => LoginSave.SavePass && LoginSave.UserName == "player01", "saved login");
            run.Run("call CreateCharacterPanelMgr.CreateCharacter \"player01\"");
            // Waits until the character exists and checks that the stored password is the MD5 of
            // "secret01", not the typed text.
            Until(() => ClientApp.thePlayer != null && LoginSave.Password == MIUtils.Md5.String("secret01"), "password saved (its MD5, not as typed)");
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void A_second_login_after_logout_still_times_out_with_102003()
    {
        var host = Game.Boot();
        // Port 0 lets the OS pick a free loopback port. The listener is only started after logout,
        // and it accepts connections without ever replying.
        var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        try
        {
            Game.Login(host);
            var run = new Commands(host, TextWriter.Null);
            Logout(run);
            Until(() => host.Game.Calls.Any(c => c.method == "Logout"), "Logout call");
            Assert.False(ClientApp.Ins.IsLogin);

            // A game server that accepts the connection and never answers.
            silent.Start();
            // Pointing the KBEngine client at the silent listener lets the web login succeed while
            // the game connection never gets an answer. The second UserLogin at the next wait
            // proves the web step ran.
            KBEngine.KBEngineApp.app.getInitArgs().port = ((System.Net.IPEndPoint)silent.LocalEndpoint).Port;
            TypeLogin(run, "player01", "secret01");
            Until(() => host.Web.Calls.Count(c => c == "UserLogin") == 2, "web login");
            // After one second of running, a single 31-second step of the Unity host expires the
            // client's wait without real time passing. Message 102003 must then appear within 5.
            Runner.Run(1);
            UnityHost.Step(31f);
            Assert.True(Shows(Lang(102003), 5), Commands.Screen());
        }
        finally { silent.Stop(); Game.Stop(host); }
    }

    [Fact]
    public void Saved_credentials_log_in_when_the_Login_scene_opens()
    {
        var host = Game.Boot();
        try
        {
            host.Accounts.Add("player01", "secret01");
            // The password is saved as its MD5, as the login in Password_login... stores it. With
            // SavePass set, opening the Login scene logs in without typing, and the web still
            // receives UserLogin.
            LoginSave.UserName = "player01";
            LoginSave.Password = MIUtils.Md5.String("secret01");
            LoginSave.SavePass = true;
            AtLogin(host);
            Until(CreatePageShown, "login without typing");
            Assert.Contains("UserLogin", host.Web.Calls);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Play_now_logs_in_with_the_device_id_as_a_Google_account()
    {
        var host = Game.Boot();
        try
        {
            var run = AtLogin(host);
            // With nothing typed, the login uses the device id. The account is named "gg" + CPID +
            // device id, has the Google type with the device id as SocialId, and its password is
            // the MD5 of the id's first 10 characters.
            run.Run("call LoginPanelMgr.SocialLogin");
            Until(CreatePageShown, "device login");
            string device = ClientApp.Misrv.gameInfo.deviceUniqueIdentifier;
            var account = host.Accounts.Find("gg" + LocalConfig.Ins.CPID + device);
            Assert.NotNull(account);
            Assert.Equal(((short)LoginSave.loginType.Google, device), (account.AccountType, account.SocialId));
            Assert.Equal(MIUtils.Md5.String(device.Substring(0, 10)), account.PasswordMd5);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void A_saved_Apple_login_logs_in_again()
    {
        var host = Game.Boot();
        try
        {
            // Only LoginSave is set. Opening Login must sign in again by itself, creating an
            // account named "ios" + CPID + the saved user name that keeps the saved SocialId.
            LoginSave.AccountType = LoginSave.loginType.Apple;
            LoginSave.SocialId = "A1B2C3D4E5";
            LoginSave.UserName = "appleuser";
            LoginSave.Password = "A1B2C";
            AtLogin(host);
            Until(CreatePageShown, "Apple relogin");
            var account = host.Accounts.Find("ios" + LocalConfig.Ins.CPID + "appleuser");
            Assert.Equal(((short)LoginSave.loginType.Apple, "A1B2C3D4E5"), (account.AccountType, account.SocialId));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Facebook_cancel_shows_1107_and_a_signed_in_user_gets_an_account()
    {
        var host = Game.Boot();
        try
        {
            var run = AtLogin(host);
            // No Facebook user is set yet, so the call shows 1107 and sends nothing to the web.
            run.Run("call LoginPanelMgr.LoginFacebook");
            Assert.True(Shows(Lang(1107)));
            Assert.DoesNotContain("UserLogin", host.Web.Calls);

            run.Run("fb 1234567890 fbtoken");
            run.Run("call LoginPanelMgr.LoginFacebook");
            Until(CreatePageShown, "Facebook login");
            var account = host.Accounts.Find("fb" + LocalConfig.Ins.CPID + "1234567890");
            Assert.Equal(((short)LoginSave.loginType.Facebook, "1234567890"), (account.AccountType, account.SocialId));
            Assert.Equal("1234567890", PlayerPrefs.GetString("fb_userId"));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Register_checks_each_field_before_sending()
    {
        var host = Game.Boot();
        try
        {
            var run = AtLogin(host);
            run.Run("call UIManager.ShowPage Register");
            string code = Captcha(host);
            // Each row breaks one field and gives the message id expected. For example, the name
            // "short" gives 1110, the password "secret 01" gives 1111, verify "secret02" gives
            // 1112, and captcha "123" gives 1113.
            foreach (var (name, pass, verify, captcha, id) in new[] {
                ("short", "secret01", "secret01", code, 1110), ("bad name!", "secret01", "secret01", code, 1110),
                ("player01", "12345", "12345", code, 1111), ("player01", "secret 01", "secret 01", code, 1111),
                ("player01", "secret01", "secret02", code, 1112), ("player01", "secret01", "secret01", "123", 1113) })
            {
                Register(run, name, pass, verify, captcha);
                // A 2-second limit is enough because the checks answer without a server round
                // trip; the message names the failing row.
                Assert.True(Shows(Lang(id), 2), name + "/" + pass + "/" + captcha);
            }
            Assert.DoesNotContain("UserLogin", host.Web.Calls);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Register_with_the_drawn_captcha_logs_in_and_the_web_refuses_a_wrong_captcha_and_a_taken_name()
    {
        var host = Game.Boot();
        try
        {
            // This account makes the later registration of taken01 hit NameTaken.
            host.Accounts.Add("taken01", "secret01");
            var run = AtLogin(host);
            run.Run("call UIManager.ShowPage Register");
            string code = Captcha(host);
            // The captcha picture must be loaded before an answer is typed.
            Until(() => UnityEngine.Object.FindObjectOfType<CaptchaMgr>().imageSmall.overrideSprite != null, "captcha picture");

            // A wrong answer: -202, and the game loads a new picture.
            Register(run, "player01", "secret01", "secret01", code == "0000" ? "1111" : "0000");
            Assert.True(Shows(ErrorMaps.GetDesc("createaccount", WebServer.WrongCaptcha)), Commands.Screen());
            code = Captcha(host, null);
            Assert.Null(host.Accounts.Find("player01"));

            Register(run, "taken01", "secret01", "secret01", code);
            Assert.True(Shows(ErrorMaps.GetDesc("createaccount", WebServer.NameTaken)), Commands.Screen());
            // A registration that the game server refuses never answers the create callback.
            host.Game.RefuseLogins = KBEngine.Wire.ErrNamePassword;
            // A registration that the game server refuses shows the same "servererror" description
            // as a refused login.
            Register(run, "player03", "secret01", "secret01", code);
            Assert.True(Shows(ErrorMaps.GetDesc("servererror", KBEngine.Wire.ErrNamePassword)), Commands.Screen());
            host.Game.RefuseLogins = 0;

            // After a failed registration a plain login reports as a login again (Createcallback cleared).
            run.Run("call UIManager.ShowPage Login");
            // After the failed registrations, a wrong password on taken01 must be described under
            // "accountlogin", not "createaccount".
            TypeLogin(run, "taken01", "wrong01");
            Assert.True(Shows(ErrorMaps.GetDesc("accountlogin", WebServer.WrongPassword)), Commands.Screen());

            run.Run("call UIManager.ShowPage Register");
            // Waits for a code different from the one just used, so the new Register page's
            // captcha is answered.
            code = Captcha(host, code);
            Register(run, "player01", "secret01", "secret01", code);
            Until(CreatePageShown, "registered");
            Assert.Equal(MIUtils.Md5.String("secret01"), host.Accounts.Find("player01").PasswordMd5);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Create_character_checks_the_name_refuses_a_taken_one_and_keeps_the_picked_icon()
    {
        var host = Game.Boot();
        try
        {
            // Creating player02 first, then logging out, makes player02 a taken name for
            // player01's character.
            Game.Login(host, "player02");
            var run = new Commands(host, TextWriter.Null);
            Logout(run);
            host.Accounts.Add("player01", "secret01");
            TypeLogin(run, "player01", "secret01");
            Until(CreatePageShown, "create page");

            run.Run("call CreateCharacterPanelMgr.CreateCharacter \"abc\"");
            Assert.True(Shows(Lang(1117)));
            run.Run("call CreateCharacterPanelMgr.CreateCharacter \"player02\"");
            Assert.True(Shows(ErrorMaps.GetDesc("createavatar", GameServer.NameTaken)), Commands.Screen());

            // The page is left and shown again before an icon is picked. The icon picked
            // afterwards is the one the character must keep.
            run.Run("call UIManager.ShowPage Login");
            run.Run("call UIManager.ShowPage CreateCharacter");
            var toggles = CreateCharacterPanelMgr.Instance.GetComponentsInChildren<Toggle>();
            // There is one toggle per AvatarIcon entry. Toggle 2 is matched with the third key of
            // dataMap, which assumes both follow the same order.
            Assert.Equal(AvatarIcon.dataMap.Count, toggles.Length);
            toggles[2].isOn = true;
            uint icon = (uint)AvatarIcon.dataMap.Keys.ElementAt(2);
            // MainMenu loads once, after the player entered the game.
            var menus = new System.Collections.Generic.List<bool>();
            var build = UnityHost.SceneBuilder;
            // Wraps the scene builder to record, at each MainMenu load, whether the player already
            // exists. The later assertion expects exactly one load, made after the player is
            // present.
            UnityHost.SceneBuilder = scene => { if (scene == "MainMenu") menus.Add(ClientApp.thePlayer != null); build(scene); };
            run.Run("call CreateCharacterPanelMgr.CreateCharacter \"hero01\"");
            // Runner.Run(1) after this gives any extra scene load time to happen before the count
            // is checked.
            Until(() => ClientApp.thePlayer != null && ClientApp.Ins.IsLogin && SceneManager.GetActiveScene().name == "MainMenu", "entered");
            Runner.Run(1);
            Assert.Equal(new[] { true }, menus);
            Assert.Equal(("hero01", (int)icon), (ClientApp.thePlayer.name, ClientApp.thePlayer.avatarIcon));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Avatar_tab_shows_the_account_and_a_picked_icon_changes_the_profile_avatar()
    {
        var host = Game.Boot();
        try
        {
            Game.Login(host);
            var run = new Commands(host, TextWriter.Null);
            run.Run("call PopupTabButton[AvatarButton].OnButtonClick");
            string id = host.Accounts.Find("player01").AccountId.ToString();
            // The Avatar tab shows the web account id, the account name and StartCash formatted by
            // Utilities.formatMoney_default.
            Assert.True(Shows("txtID: " + id), Commands.Screen());
            Assert.Contains("txtAccount: player01", Commands.Screen());
            Assert.Contains("txtRuby: " + Utilities.formatMoney_default(GameServer.StartCash), Commands.Screen());

            run.Run("call AvartarTab.ChangeAvatar");
            var toggles = UnityEngine.Object.FindObjectOfType<AvartarTab>().GetComponentsInChildren<Toggle>();
            // The last toggle is paired with the last key. Turning it on must send
            // ChangeProfileAvatarReq with that icon as a uint first argument, update avatarIcon
            // and set ClientApp.Ins.avatarSpite.
            uint icon = (uint)AvatarIcon.dataMap.Keys.Last();
            toggles[toggles.Length - 1].isOn = true;
            Until(() => ClientApp.thePlayer.avatarIcon == icon, "profile_avatar");
            Assert.Contains(host.Game.Calls, c => c.method == "ChangeProfileAvatarReq" && (uint)c.args[0] == icon);
            Assert.NotNull(ClientApp.Ins.avatarSpite);
        }
        finally { Game.Stop(host); }
    }

    static Commands OpenPrivateTab(ServerHost host)
    {
        var run = new Commands(host, TextWriter.Null);
        run.Run("call PopupTabButton[PrivateButton].OnButtonClick");
        // The null-conditional with == true treats a tab that does not exist yet as not shown.
        Until(() => UnityEngine.Object.FindObjectOfType<BaomatTab>()?.gameObject.activeInHierarchy == true, "Private tab");
        return run;
    }

    /// <summary>
    /// Sets the four info fields and the captcha, then submits. The checks below show their result
    /// in txtMsg under "updateinfo".
    /// </summary>
    static void TypeInfo(Commands run, string name, string cmnd, string email, string tel, string captcha)
    {
        run.Run("set BaomatTab.inputName \"" + name + "\"");
        run.Run("set BaomatTab.inputCMND \"" + cmnd + "\"");
        run.Run("set BaomatTab.inputEmail \"" + email + "\"");
        run.Run("set BaomatTab.inputTel \"" + tel + "\"");
        run.Run("set CaptchaMgr.inputCapcha \"" + captcha + "\"");
        run.Run("call BaomatTab.UpdateInfo");
    }

    [Fact]
    public void Security_info_checks_each_field_and_the_web_keeps_the_update()
    {
        var host = Game.Boot();
        try
        {
            Game.Login(host);
            var run = OpenPrivateTab(host);
            string code = Captcha(host);
            // Each row breaks one field. A one-letter name gives 205, an 8-digit CMND 206, the
            // email "a@b" 207, a 9-digit phone number 208, and the captcha "1" 209; none of them
            // reaches UserUpdateInfo.
            foreach (var (name, cmnd, email, tel, captcha, err) in new[] {
                ("A", "123456789", "a@b.vn", "0912345678", code, 205), ("Nguyen Van A", "12345678", "a@b.vn", "0912345678", code, 206),
                ("Nguyen Van A", "123456789", "a@b", "0912345678", code, 207), ("Nguyen Van A", "123456789", "a@b.vn", "091234567", code, 208),
                ("Nguyen Van A", "123456789", "a@b.vn", "0912345678", "1", 209) })
            {
                TypeInfo(run, name, cmnd, email, tel, captcha);
                Assert.True(Shows("txtMsg: " + ErrorMaps.GetDesc("updateinfo", err), 2), err.ToString());
            }
            Assert.DoesNotContain("UserUpdateInfo", host.Web.Calls);

            // A wrong captcha reaches the web and comes back as WrongCaptcha; the answer is chosen
            // so it never equals the drawn code.
            TypeInfo(run, "Nguyen Van A", "123456789", "a@b.vn", "0912345678", code == "0000" ? "1111" : "0000");
            Assert.True(Shows("txtMsg: " + ErrorMaps.GetDesc("updateinfo", WebServer.WrongCaptcha)), Commands.Screen());

            // Without a previous code, this returns the code drawn last.
            code = Captcha(host);
            TypeInfo(run, "Nguyen Van A", "123456789", "a@b.vn", "0912345678", code);
            Assert.True(Shows("txtMsg: " + Lang(2186)), Commands.Screen());
            var a = host.Accounts.Find("player01");
            Assert.Equal(("Nguyen Van A", "123456789", "a@b.vn", "0912345678"), (a.FullName, a.CMND, a.Email, a.Tel));
            Assert.Equal("Nguyen Van A", ClientApp.Misrv.user.FullName);
        }
        finally { Game.Stop(host); }
    }

    static void TypePass(Commands run, string old, string pass, string verify, string captcha)
    {
        run.Run("set DoimatkhauTab.oldPass \"" + old + "\"");
        run.Run("set DoimatkhauTab.password \"" + pass + "\"");
        run.Run("set DoimatkhauTab.passwordverify \"" + verify + "\"");
        run.Run("set CaptchaMgr.inputCapcha \"" + captcha + "\"");
        run.Run("call DoimatkhauTab.UpdatePass");
    }

    [Fact]
    public void Change_password_checks_the_fields_and_the_old_password_and_the_new_one_logs_in()
    {
        var host = Game.Boot();
        try
        {
            // Ticking the save box before Game.Login makes that login save the password. Logging
            // out later shows the saved MD5.
            AtLogin(host).Run("set LoginPanelMgr.chkSavePass true");
            Game.Login(host);
            var run = OpenPrivateTab(host);
            // The Private tab draws a captcha first; ShowChangePass draws another, so the second
            // wait needs the first code.
            string previous = Captcha(host);
            var info = UnityEngine.Object.FindObjectOfType<BaomatTab>();
            run.Run("call BaomatTab.ShowChangePass");
            string code = Captcha(host, previous);
            // The rows give: an old password "12345" → 2180, a new "12345" → 1111, a mismatched
            // verify → 1112, and captcha "1" → 1113. No UserUpdatePass is sent for any of them.
            foreach (var (old, pass, verify, captcha, id) in new[] {
                ("12345", "secret02", "secret02", code, 2180), ("secret01", "12345", "12345", code, 1111),
                ("secret01", "secret02", "secret03", code, 1112), ("secret01", "secret02", "secret02", "1", 1113) })
            {
                TypePass(run, old, pass, verify, captcha);
                Assert.True(Shows("msgText: " + Lang(id), 2), id.ToString());
            }
            Assert.DoesNotContain("UserUpdatePass", host.Web.Calls);

            // A well-formed but wrong old password reaches the web and gives 2181. A new captcha
            // is drawn afterwards, so the successful change waits for it.
            TypePass(run, "wrong01", "secret02", "secret02", code);
            Assert.True(Shows("msgText: " + Lang(2181)), Commands.Screen());
            code = Captcha(host, code);
            TypePass(run, "secret01", "secret02", "secret02", code);
            // A successful change returns to the Private tab kept in info.
            Until(() => info.gameObject.activeInHierarchy, "back to the Private tab");

            run.Run("click PopupTabManager.exitButton");
            Assert.True(Shows("MainMenuPagePanel/btnLogout"), Commands.Screen());
            Logout(run);
            // The saved password is the new one.
            Assert.True(Shows("password = \"" + MIUtils.Md5.String("secret02") + "\""), Commands.Screen());
            // The old password is refused by the web, and the new one logs in through Game.Login.
            TypeLogin(run, "player01", "secret01");
            Assert.True(Shows(ErrorMaps.GetDesc("accountlogin", WebServer.WrongPassword)), Commands.Screen());
            Game.Login(host, "player01", "secret02");
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Kick_and_lost_connection_show_their_popup_and_go_back_to_Login()
    {
        var host = Game.Boot();
        try
        {
            Game.Login(host);
            var run = new Commands(host, TextWriter.Null);
            // Two cases, each followed by its popup: a kick with ErrLoginElsewhere shows 2009, and
            // a dropped connection shows 2015. After OK the client is back at Login, and logging
            // in again sets up the next case.
            foreach (var (act, id) in new (Action, int)[] { (() => host.Game.Kick(KBEngine.Wire.ErrLoginElsewhere), 2009), (() => host.Game.Disconnect(), 2015) })
            {
                act();
                Assert.True(Shows(Lang(id)), Commands.Screen());
                run.Run("call MessagePopup.OnButtonOk");
                Until(() => SceneManager.GetActiveScene().name == "Login" && LoginPanelMgr.Instance != null, "Login after " + id);
                Game.Login(host);
            }
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void A_base_app_failure_logs_in_again_with_the_saved_password_and_resumes_the_session()
    {
        var host = Game.Boot();
        try
        {
            // The password is saved so the client can log in again on its own after the base app
            // fails.
            AtLogin(host).Run("set LoginPanelMgr.chkSavePass true");
            Game.Login(host);
            var player = ClientApp.thePlayer;
            // Counting the web logins before the failure lets the wait require exactly one more.
            int logins = host.Web.Calls.Count(c => c == "UserLogin");
            Assert.True(host.Game.FailBaseapp(KBEngine.Wire.ErrNoSession));
            Until(() => host.Web.Calls.Count(c => c == "UserLogin") == logins + 1, "web login again");
            // Resumed: the same player entity answers calls, and no popup sends the player back.
            Runner.Run(1);
            Assert.True(host.Game.SetProperty("gold", 7L));
            Until(() => player.gold == 7L, "resumed session");
            Assert.Same(player, ClientApp.thePlayer);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.DoesNotContain(Lang(2013), Commands.Screen());
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void ChangeLang_switches_the_texts_and_keeps_a_language_that_loads()
    {
        var host = Game.Boot();
        try
        {
            var run = AtLogin(host);
            string vn = Lang(1108);
            // "xx" does not load, so the texts stay as they were and the saved "lang" stays "vn"
            // (the default passed to GetString).
            run.Run("call ClientApp.ChangeLang \"xx\"");
            Assert.Equal((vn, "vn"), (Lang(1108), PlayerPrefs.GetString("lang", "vn")));
            run.Run("call ClientApp.ChangeLang \"en\"");
            Assert.Equal(("Please enter your account name and password.", "en"), (Lang(1108), PlayerPrefs.GetString("lang")));
            // After switching to English, the client's own messages, the logout popup and the kick
            // popup all come out in English.
            TypeLogin(run, "nobody01", "secret01");
            Assert.True(Shows("textMessage: Wrong account name or password."), Commands.Screen());
            Game.Login(host);
            run.Run("click MainMenuPanel.btnLogout");
            Assert.True(Shows("Title: Log out") && Shows("Info: Do you want to leave?"), Commands.Screen());
            // Cancelling the logout keeps the player in the game, so the kick that follows is
            // shown from MainMenu.
            run.Run("call MessagePopup.OnButtonCancel");
            host.Game.Kick(KBEngine.Wire.ErrLoginElsewhere);
            Assert.True(Shows("Info: Your account has logged in somewhere else."), Commands.Screen());
        }
        finally { Game.Stop(host); }
    }
}
