/*
 * Boots the game against local servers and follows start-up from the Start scene to the Login
 * scene. The tests cover a normal start, an unreachable config address followed by a reload, the
 * maintenance and server-version gates, and a game-data download that fails and is then retried.
 * Each test boots its own host and stops it in a finally block, so a failed assertion still shuts
 * the servers down. Parallel runs are disabled for the assembly because every test reads shared
 * singletons such as ClientApp.Ins, LocalConfig.Ins and the active scene.
 */
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartupTests
{
    [Fact]
    public void Start_scene_reaches_the_Login_scene()
    {
        var host = Game.Boot();
        try
        {
            // Polls until the Login scene is active and its panel manager exists, with a limit of
            // 40. On failure the message is the current screen dump, which shows where start-up
            // stopped.
            Assert.True(Runner.RunUntil(() => SceneManager.GetActiveScene().name == "Login" && LoginPanelMgr.Instance != null, 40), Commands.Screen());
            Assert.True(ClientApp.Ins.isInit);
            // The client must have taken the loopback address and the port the host actually
            // bound, not a fixed one.
            Assert.Equal("127.0.0.1", ClientApp.Ins.ip);
            Assert.Equal(host.Game.Port, ClientApp.Ins.port);
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Unreachable_config_shows_text_12_and_retry_starts_again()
    {
        var host = Game.Boot();
        try
        {
            string good = LocalConfig.Ins.configUrl;
            // Port 0 lets the OS pick a free port, and stopping the listener at once leaves a port
            // where nothing listens. The config request is then refused right away instead of
            // waiting for a timeout.
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            LocalConfig.Ins.configUrl = "http://127.0.0.1:" + port + "/";
            string text12 = DefaultLanguageData.GetContent(12);
            Assert.True(Runner.RunUntil(() => Commands.Screen().Contains(text12), 30));
            // Text 12 on screen alone is not enough: start-up must also not have gone on to Login.
            Assert.DoesNotContain("scene: Login", Commands.Screen());

            // The good address is restored before the reload click; otherwise the retry would fail
            // the same way.
            LocalConfig.Ins.configUrl = good;
            new Commands(host, System.IO.TextWriter.Null).Run("click LoadingPanel.btnReload");
            Assert.True(Runner.RunUntil(() => SceneManager.GetActiveScene().name == "Login", 40));
        }
        finally { Game.Stop(host); }
    }

    [Fact]
    public void Start_up_gates_stop_before_the_game_data()
    {
        // Each gate gets a fresh host because the setting must be in the web server's data before
        // start-up reads it.
        foreach (var (setting, textId) in new[] { ("Maintenance", 11), ("serverVersion", 13) })
        {
            var host = Game.Boot();
            try
            {
                if (setting == "Maintenance") host.Web.Common["Maintenance"] = true;
                else host.Web.Config["serverVersion"] = "9.9";
                string text = DefaultLanguageData.GetContent(textId);
                Assert.True(Runner.RunUntil(() => Commands.Screen().Contains(text), 30), setting);
                // Running a little longer after the text appears shows that start-up really
                // halted: the scene is still Start and UnitFistTime was never called on the web
                // server.
                Runner.Run(2);
                Assert.Equal("Start", SceneManager.GetActiveScene().name);
                Assert.DoesNotContain("UnitFistTime", host.Web.Calls);
            }
            finally { Game.Stop(host); }
        }
    }

    [Fact]
    public void Game_data_download_failure_shows_1102_and_retry_downloads_again()
    {
        var host = Game.Boot();
        try
        {
            // The common config names a game-data file at an http address where nothing listens.
            host.Web.Common["gameDatafile"] = "http://127.0.0.1:9/gamedata.json";
            // The ContainsKey check comes first, so GetContent is only asked once entry 1102 has
            // been loaded.
            Assert.True(Runner.RunUntil(() => GameData.LanguageData.dataMap.ContainsKey(1102)
                && Commands.Screen().Contains(GameData.LanguageData.GetContent(1102)), 30), Commands.Screen());
            // The file is back where the game looks for it; the retry must download it again.
            host.Web.Common["gameDatafile"] = SystemConfig.Ins.SysCom.gameDatafile = "gamedata.json";
            // Reaching Login after the reload click shows that the retry downloaded the file this
            // time.
            new Commands(host, System.IO.TextWriter.Null).Run("click LoadingPanel.btnReload");
            Assert.True(Runner.RunUntil(() => SceneManager.GetActiveScene().name == "Login", 40), Commands.Screen());
        }
        finally { Game.Stop(host); }
    }
}
