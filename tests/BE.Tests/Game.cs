using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Player;
using Servers;
using UnityEngine;

/// <summary>
/// Starts the game through the Player's start with the server stand-ins on free loopback ports, as a fresh app start:
/// the game's static state is put back as the process began, the Unity stand-in cleared and PlayerPrefs kept in a
/// new folder.
/// </summary>
public static class Game
{
    public static ServerHost Boot()
    {
        UnityHost.PersistentDataPath = System.IO.Directory.CreateTempSubdirectory("be-tests").FullName;
        UnityHost.Reset();
        ResetStatics(typeof(ClientApp).Assembly);
        return Runner.Boot(freePorts: true);
    }

    public static void Stop(ServerHost host)
    {
        host.Stop();
        UnityHost.Reset();
    }

    /// <summary>
    /// Logs in through the Login scene as a player would (AccountTests.cs lists the same typed commands): makes the
    /// account on the web stand-in if missing, types name and password, presses login, creates the character (named
    /// after the account) when the account has none, and runs frames until ClientApp.thePlayer is set, no scene load
    /// is pending and, when the Player has a MainMenu scene, that scene is loaded. Throws with the screen on failure.
    /// </summary>
    public static void Login(ServerHost host, string name = "player01", string password = "secret01")
    {
        if (host.Accounts.Find(name) == null) host.Accounts.Add(name, password);
        var run = new Commands(host, System.IO.TextWriter.Null);
        Require(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Login" && LoginPanelMgr.Instance != null
            && LoginPanelMgr.Instance.gameObject.activeInHierarchy, "the Login scene");
        run.Run("set LoginPanelMgr.username \"" + name + "\"");
        run.Run("set LoginPanelMgr.password \"" + password + "\"");
        run.Run("call LoginPanelMgr.RendaLiaLogin");
        Require(() => ClientApp.thePlayer != null || (CreateCharacterPanelMgr.Instance != null
            && CreateCharacterPanelMgr.Instance.gameObject.activeInHierarchy), "the login");
        if (ClientApp.thePlayer == null) run.Run("call CreateCharacterPanelMgr.CreateCharacter \"" + name + "\"");
        bool menu = typeof(Scenes).GetMethod("Scene_MainMenu", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public) != null;
        var loadings = typeof(ClientApp).GetField("scenceLoadings", BindingFlags.Instance | BindingFlags.NonPublic);
        Require(() => ClientApp.thePlayer != null && ClientApp.Ins.IsLogin && ((ICollection)loadings.GetValue(ClientApp.Ins)).Count == 0
            && (!menu || (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu" && UIManager.Instance != null)), "entering the game");
    }

    /// <summary>
    /// Logs out from the lobby and logs in another account, made on the web stand-in with those permissions: types its
    /// name and password, creates its character and runs frames until the MainMenu scene is loaded again.
    /// </summary>
    public static void SwitchAccount(ServerHost host, Commands run, string name, params string[] permits)
    {
        run.Run("click MainMenuPanel.btnLogout");
        Shows(Lang(20007));
        run.Run("call MessagePopup.OnButtonOk");
        host.Accounts.Add(name, "secret01").Permits.AddRange(permits);
        Require(() => LoginPanelMgr.Instance != null && LoginPanelMgr.Instance.gameObject.activeInHierarchy, "the Login scene");
        run.Run("set LoginPanelMgr.username " + name);
        run.Run("set LoginPanelMgr.password secret01");
        run.Run("call LoginPanelMgr.RendaLiaLogin");
        Require(() => CreateCharacterPanelMgr.Instance != null && CreateCharacterPanelMgr.Instance.gameObject.activeInHierarchy, "the create page");
        run.Run("call CreateCharacterPanelMgr.CreateCharacter \"" + name + "\"");
        Require(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu" && UIManager.Instance != null, "entering the game");
    }

    static void Require(Func<bool> done, string what)
    {
        if (!Runner.RunUntil(done, 40)) throw new TimeoutException("Game.Login: no " + what + "\n" + Commands.Screen());
    }

    /// <summary>The base calls of that name the game server stand-in received.</summary>
    public static List<(string method, object[] args)> Calls(ServerHost host, string method) => host.Game.Calls.Where(c => c.method == method).ToList();

    /// <summary>Runs frames until the screen shows the text (10 s at most).</summary>
    public static void Shows(string text) => Xunit.Assert.True(Runner.RunUntil(() => Commands.Screen().Contains(text), 10), text + "\n" + Commands.Screen());

    public static string Lang(int id, params object[] args) => GameData.LanguageData.GetContent(id, args);

    /// <summary>Presses the popup's OK and lets it finish hiding.</summary>
    public static void Ok(Commands run)
    {
        run.Run("call MessagePopup.OnButtonOk");
        Runner.Run(0.3);
    }

    static List<(FieldInfo field, object value)> initial;

    /// <summary>
    /// Puts the game's static fields back to the values they had before the first start: plain values and references
    /// as they were, collections that started empty emptied.
    /// </summary>
    static void ResetStatics(Assembly assembly)
    {
        const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        if (initial == null)
        {
            var types = new HashSet<Type>();
            foreach (var type in assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
                for (var t = type; t != null && t.Assembly == assembly; t = t.BaseType) types.Add(t);
            // An empty collection is kept as an empty copy: the field's own object fills up later (a readonly one is
            // then still the same object), and must still be emptied at each start.
            initial = types.SelectMany(t => t.GetFields(statics)).Where(f => !f.IsLiteral)
                .Select(f => (f, f.GetValue(null) is ICollection c && c.Count == 0 && !(c is Array) ? Activator.CreateInstance(c.GetType()) : f.GetValue(null))).ToList();
        }
        foreach (var (field, value) in initial)
        {
            if (value is ICollection c && c.Count == 0)
            {
                var now = field.GetValue(null);
                if (!field.IsInitOnly) field.SetValue(null, Activator.CreateInstance(value.GetType()));
                else now?.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(now, null);
            }
            else if (!field.IsInitOnly) field.SetValue(null, value);
        }
    }
}
