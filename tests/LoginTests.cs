// Issue 7: starting, logging in, and the main screen.
extern alias server;
using System.IO;
using System.Linq;
using FairyGUI;
using UnityEngine;
using server::SnakeServer;
using Xunit;

public class LoginTests
{
    /// <summary>
    /// Exact whole-line match on the server log, taken under a lock on the list.
    /// </summary>
    static bool Said(Game game, string line)
    {
        lock (game.Server.Lines) return game.Server.Lines.Contains(line);
    }

    [Fact]
    public void FirstStartCreatesAGuestAndShowsTheMainScreen()
    {
        // LatestVersion 1 equals the ver 1 written into config.json, so no update window appears.
        using (var game = new Game(o => o.LatestVersion = 1))
        {
            // A first start saves a generated guest account beginning with hh, a non-empty
            // password and wechat 0.
            var account = PlayerPrefs.GetString("account");
            Assert.StartsWith("hh", account);
            Assert.Equal(0, PlayerPrefs.GetInt("wechat"));
            Assert.NotEmpty(PlayerPrefs.GetString("password"));
            var screen = game.Screen;
            Assert.Contains("name \"" + Player.Mine.Name + "\"", screen);
            Assert.Contains("ID \"ID " + Player.Mine.No + "\"", screen);
            // A new account shows 1000 money, a record of 0 and the eye1 icon.
            Assert.Contains("money \"1000\"", screen);
            Assert.Contains("txtRecord \"0\"", screen);
            Assert.Contains("icon url=" + UIPackage.GetItemURL("Snake", "eye1"), screen);
            Assert.DoesNotContain("window_key_1", screen);
            Assert.True(game.Printed("talkingdata: OnStart YOUR_TALKINGDATA_APP_ID official"));
            Assert.True(game.Printed("talkingdata: SetAccount " + PlayerPrefs.GetString("accountkey")));
        }
    }

    [Fact]
    public void WeChatLoginMakesTheAccountFromTheUnionidAndNextStartLogsInWithWechat()
    {
        // login false makes the constructor return without waiting, so the test drives the WeChat
        // login screen itself.
        using (var game = new Game(wechat: true, login: false))
        {
            Assert.True(Game.Until(() => game.Find("newplayer/button_wechat") != null));
            game.Do("click button_wechat");
            Assert.True(Game.Until(() => MainUIController.Instance != null));
            var union = PlayerPrefs.GetString("account");
            Assert.Equal(1, PlayerPrefs.GetInt("wechat"));
            // The first WeChat login carries profile JSON after "login wechat:", whose nickname
            // becomes the player's name. A restart then logs in with the plain "login wechat"
            // line.
            lock (game.Server.Lines)
                Assert.Contains(game.Server.Lines, l => l.StartsWith("req " + union + " login wechat:") && l.Contains("\"nickname\":\"" + Player.Mine.Name + "\""));
            Game.Start(Engine.DataPath, game.Server.Port);
            Assert.True(Game.Until(() => MainUIController.Instance != null));
            Assert.True(Said(game, "req " + union + " login wechat"));
        }
    }

    [Fact]
    public void WeChatScreenFlashesARefusedNameAndSkipMakesAGuest()
    {
        using (var game = new Game(wechat: true, login: false))
        {
            // Registering taken7 from a separate client first makes that name already exist on the
            // server.
            WireClient.Guest(game.Server.Port, "taken7").Dispose();
            Assert.True(Game.Until(() => game.Find("btnSkip") != null));
            // Each Skip followed by a forced createAccount with a bad name shows the matching
            // error text. The third Skip completes as a normal guest.
            foreach (var bad in new[] { "bad-name", "taken7" })
            {
                game.Do("click btnSkip");
                Cache.Instance.KBEClient.createAccount(bad, "pw", "needcheck"); // this answer stands for the guest's
                var text = I18NResource.GetText(bad == "taken7" ? "This account already exists" : "The account and password can only use English and digital");
                Assert.True(Game.Until(() => game.Screen.Contains("\"" + text + "\"")));
            }
            game.Do("click btnSkip");
            Assert.True(Game.Until(() => MainUIController.Instance != null));
            Assert.Equal(0, PlayerPrefs.GetInt("wechat"));
            Assert.StartsWith("hh", PlayerPrefs.GetString("account"));
        }
    }

    [Fact]
    public void ReturningUserLogsInWithTheSavedAccountAndAWrongPasswordFails()
    {
        using (var game = new Game())
        {
            // Restarting on the same data path keeps the saved account. The player number is
            // unchanged and the server has now seen two needcheck logins.
            var no = Player.Mine.No;
            Game.Start(Engine.DataPath, game.Server.Port);
            Assert.True(Game.Until(() => MainUIController.Instance != null));
            Assert.Equal(no, Player.Mine.No);
            lock (game.Server.Lines)
                Assert.Equal(2, game.Server.Lines.Count(l => l == "req " + PlayerPrefs.GetString("account") + " login needcheck"));
            // With a wrong saved password the start fails, and OK retries. One failed start plus
            // one retry bring the count from two to four.
            PlayerPrefs.SetString("password", "wrong");
            Game.Start(Engine.DataPath, game.Server.Port);
            var failed = "\"" + I18NResource.GetText("Login failed, please try again") + "\"";
            Assert.True(Game.Until(() => game.Screen.Contains(failed)));
            Assert.Null(MainUIController.Instance);
            game.Do("click window_key_1/button_confirm");
            Assert.True(Game.Until(() => game.Screen.Contains(failed)));
            lock (game.Server.Lines)
                Assert.Equal(4, game.Server.Lines.Count(l => l == "req " + PlayerPrefs.GetString("account") + " login needcheck"));
        }
    }

    [Fact]
    public void NoServerShowsLoginFailedAndOkTriesAgain()
    {
        // The callback keeps a reference to the ServerOptions, so after Stop the test can set Port
        // to the old port and Start listens again where the client's config points.
        ServerOptions options = null;
        using (var game = new Game(o => options = o, login: false))
        {
            game.Server.Stop();
            Game.Start(Engine.DataPath, game.Server.Port);
            Assert.True(Game.Until(() => game.Screen.Contains("\"" + I18NResource.GetText("Login failed, please try again") + "\"")));
            Assert.Null(MainUIController.Instance);
            options.Port = game.Server.Port;
            game.Server.Start();
            game.Do("click window_key_1/button_confirm");
            Assert.True(Game.Until(() => MainUIController.Instance != null));
        }
    }

    [Fact]
    public void ANewerVersionOpensTheDownloadAndQuits()
    {
        // LatestVersion 2 is above the client's 1. Confirming the prompt opens the download URL
        // and sets Engine.Quit.
        using (var game = new Game(o => { o.LatestVersion = 2; o.Download = "http://127.0.0.1/snake.apk"; }))
        {
            Assert.Contains("发现新的版本", game.Screen);
            game.Do("click window_key_1/button_confirm");
            Assert.True(game.Printed("open url: http://127.0.0.1/snake.apk"));
            Assert.True(Engine.Quit);
        }
    }
}
