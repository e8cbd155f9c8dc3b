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
            Assert.True(Runner.RunUntil(() => SceneManager.GetActiveScene().name == "Login" && LoginPanelMgr.Instance != null, 40), Commands.Screen());
            Assert.True(ClientApp.Ins.isInit);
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
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            LocalConfig.Ins.configUrl = "http://127.0.0.1:" + port + "/";
            string text12 = DefaultLanguageData.GetContent(12);
            Assert.True(Runner.RunUntil(() => Commands.Screen().Contains(text12), 30));
            Assert.DoesNotContain("scene: Login", Commands.Screen());

            LocalConfig.Ins.configUrl = good;
            new Commands(host, System.IO.TextWriter.Null).Run("click LoadingPanel.btnReload");
            Assert.True(Runner.RunUntil(() => SceneManager.GetActiveScene().name == "Login", 40));
        }
        finally { Game.Stop(host); }
    }
}
