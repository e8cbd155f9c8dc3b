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
using System.IO;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AccountTests
{
    [Fact]
    public void Password_login_creates_the_character_and_enters_the_game()
    {
        var host = Game.Boot();
        try
        {
            Game.Login(host);
            Assert.Equal("player01", ClientApp.thePlayer.name);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Empty(UnityHost.Exceptions);
        }
        finally { Game.Stop(host); }
    }
}
