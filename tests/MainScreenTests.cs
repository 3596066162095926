// Issue 7: the main screen's buttons, windows and the heartbeat.
using System.Linq;
using FairyGUI;
using UnityEngine;
using Xunit;

public class MainScreenTests
{
    /// <summary>
    /// Counts the server's lines that begin with the given prefix. It holds a lock on the line list
    /// while reading, so no other code holding that lock can change the list mid-count. The tests
    /// compare the result with exact numbers, such as one heartbeat request or two takeover lines.
    /// </summary>
    static int Count(Game game, string start)
    {
        lock (game.Server.Lines) return game.Server.Lines.Count(l => l.StartsWith(start));
    }

    /// <summary>
    /// Starts the game again with the same data path and the same running server port. Whatever the
    /// tests check afterwards must therefore have been kept by the server or by the prefs. It then
    /// waits, with a limit of 15, until the main controller exists and the Logo child is gone.
    /// </summary>
    static void Restart(Game game)
    {
        Game.Start(Engine.DataPath, game.Server.Port);
        Assert.True(Game.Until(() => MainUIController.Instance != null && GRoot.inst.GetChild("Logo") == null, 15));
    }

    [Fact]
    public void DailyRewardIsPaidOnceADay()
    {
        using (var game = new Game())
        {
            // A fresh guest starts with bit 32 of its flag set and a 200 award on screen.
            // Collecting the award takes coins from 1000 to 1200. After a restart the bit is clear
            // and the welfare window does not come back.
            Assert.Equal(32UL, Player.Mine.Flag & 32);
            Assert.Contains("award \"200\"", game.Screen);
            Assert.Null(game.Find("btnNotice/new"));
            game.Do("click window_welfare/button_confirm");
            Assert.True(Game.Until(() => Player.Mine.Coins == 1200));
            Assert.Contains("money \"1200\"", game.Screen);
            Assert.Null(game.Find("window_welfare"));
            Restart(game);
            Assert.Equal(1200u, Player.Mine.Coins);
            Assert.Equal(0UL, Player.Mine.Flag & 32);
            Assert.Null(game.Find("window_welfare"));
        }
    }

    [Fact]
    public void SoundButtonTurnsSoundOffAndOnAndIsKept()
    {
        using (var game = new Game())
        {
            game.Do("click window_welfare/button_confirm", "click btnSound");
            Assert.Contains("btnSound c1=1", game.Screen);
            Assert.Equal(0, PlayerPrefs.GetInt("sound"));
            game.Do("click btnEndLess");
            Assert.True(FightTests.InFight());
            // With sound turned off, no music line may be printed half a second into a fight.
            game.Do("wait 0.5");
            Assert.DoesNotContain(Engine.Output, l => l.StartsWith("music:"));
            Restart(game);
            // The number of button sounds after the restart is the baseline. With sound off, the
            // help, close and sound clicks below add none. Only the help click after sound is
            // turned back on adds one.
            int sounds = Engine.Output.Count(l => l == "sound: btn");
            Assert.Contains("btnSound c1=1", game.Screen);
            game.Do("click btnHelp", "click n30", "click btnSound");
            Assert.Equal(sounds, Engine.Output.Count(l => l == "sound: btn"));
            Assert.Contains("btnSound c1=0", game.Screen);
            Assert.Equal(1, PlayerPrefs.GetInt("sound"));
            game.Do("click btnHelp");
            Assert.Equal(sounds + 1, Engine.Output.Count(l => l == "sound: btn"));
        }
    }

    [Fact]
    public void HelpPagesMoveTheIndicatorAndCloses()
    {
        using (var game = new Game())
        {
            // Paging the n20 list to page 2 must move the help controller c1 to 2, and clicking
            // n30 then closes the help window.
            game.Do("click btnHelp", "page n20 2");
            Assert.Contains("help c1=2", game.Screen);
            game.Do("click n30");
            Assert.Null(game.Find("help"));
        }
    }

    [Fact]
    public void SettingsRenameAndAvatarAreKeptOnTheServer()
    {
        using (var game = new Game())
        {
            game.Do("click window_welfare/button_confirm", "click headIcon");
            Assert.Contains("ID \"ID." + Player.Mine.No + "\"", game.Screen);
            // Closing with an empty name shows a message in a window_key_1 dialog. That dialog's
            // confirm has to be clicked before Bob7 can be typed and the settings window closed.
            game.Do("type button_input/title", "click btnClose");
            Assert.Contains("昵称不能为空", game.Screen);
            game.Do("click window_key_1/button_confirm", "type button_input/title Bob7", "click btnClose");
            Assert.Null(game.Find("set"));
            game.Do("click headIcon", "click figure", "click eye3", "click button_send");
            var eye3 = UIPackage.GetItemURL(Const.MainPackageName, "eye3");
            Assert.Contains("figure url=" + eye3, game.Screen);
            // The server must get exactly one reqSetInfo request with argument 3 and the eye3 URL.
            // The restart then shows that both the name and the icon were kept.
            Assert.True(Game.Until(() => Count(game, "req " + PlayerPrefs.GetString("account") + " base reqSetInfo 3," + eye3) == 1));
            Restart(game);
            Assert.Contains("name \"Bob7\"", game.Screen);
            Assert.Contains("icon url=" + eye3, game.Screen);
        }
    }

    [Fact]
    public void ExitWipesThePhoneAndStartsANewGuest()
    {
        using (var game = new Game())
        {
            // Exit is confirmed in window_key_2. The game must then log in as a guest with a
            // different number, whose account name starts with hh and which has no stored
            // accountkey.
            var no = Player.Mine.No;
            game.Do("click headIcon", "click btnExit", "click window_key_2/button_confirm");
            Assert.True(Game.Until(() => Player.Mine != null && Player.Mine.No != no && MainUIController.Instance != null && game.Find("GameStartPanel") != null));
            Assert.StartsWith("hh", PlayerPrefs.GetString("account"));
            Assert.False(PlayerPrefs.HasKey("accountkey"));
        }
    }

    [Fact]
    public void NoticeAndTaskDotsShowUntilReadAndStayGoneAfterARestart()
    {
        // Giving the options a notice text makes both the notice dot and the task dot show at
        // start.
        using (var game = new Game(o => o.Notice = "Hello players"))
        {
            Assert.NotNull(game.Find("btnNotice/new"));
            Assert.NotNull(game.Find("btnTask/new"));
            game.Do("click btnNotice");
            Assert.True(Game.Until(() => game.Screen.Contains("title \"Hello players\"")));
            // Reading the notice clears bit 8 of the flag. Opening tasks afterwards must bring the
            // count of reqSetInfo 1 requests to two, and after a restart neither dot returns.
            Assert.Equal(0UL, Player.Mine.Flag & 8);
            Assert.Null(game.Find("btnNotice/new"));
            game.Do("click Notice/btnClose", "click btnTask");
            Assert.Null(game.Find("Notice"));
            Assert.True(Game.Until(() => game.Find("window_task") != null && Count(game, "req " + PlayerPrefs.GetString("account") + " base reqSetInfo 1,") == 2));
            Restart(game);
            Assert.True(game.Find("btnNotice/new") == null && game.Find("btnTask/new") == null);
        }
    }

    [Fact]
    public void DailyTaskPaysOnceAfterThreeFights()
    {
        var today = System.DateTime.Now.ToString("yyyy-MM-dd");
        // The options callback writes a database file holding account f7 with 1000 coins and two
        // fights already on today's date. The account and password set in the prefs below name
        // this account for the restart.
        using (var game = new Game(o => System.IO.File.WriteAllText(o.Db, "{'NextNo':8,'Accounts':[{'Name':'f7','Password':'pw','Nick':'f7','No':7,'Coins':1000,'FightDay':'" + today + "','Fights':2}]}"), login: false))
        {
            PlayerPrefs.SetString("account", "f7");
            PlayerPrefs.SetString("password", "pw");
            Restart(game);
            game.Do("click window_welfare/button_confirm", "click btnTask");
            Assert.True(Game.Until(() => game.Find("window_task") != null));
            Assert.Null(game.Find("btnTask/new"));
            // With two fights the task cannot be claimed yet and shows no dot. One more fight,
            // ended by a collision, makes the award 300. Claiming it takes coins from 1000 to
            // 1500, and the button is disabled again afterwards, so the task pays once.
            Assert.False(game.Find("window_task/button_confirm").enabled);
            game.Do("click btnclose", "click btnEndLess");
            // The collision is fired only once the fight is past its invincible time.
            Assert.True(FightTests.InFight() && FightTests.PastInvincible());
            KBEngine.Event.fireIn("CollideWithOther", Player.Mine, 0, 1); // as the wall's trigger does
            Assert.True(Game.Until(() => game.Find("ReturnBtn") != null));
            game.Do("click ReturnBtn", "click btnTask");
            Assert.True(Game.Until(() => game.Find("window_task") != null));
            Assert.Contains("award \"300\"", game.Screen);
            game.Do("click window_task/button_confirm");
            Assert.True(Game.Until(() => Player.Mine.Coins == 1500));
            game.Do("click btnTask");
            Assert.True(Game.Until(() => game.Find("window_task") != null));
            Assert.False(game.Find("window_task/button_confirm").enabled);
        }
    }

    [Fact]
    public void ShopOrderStaysUnpaidAndAPaidOrderIsReportedAndCleared()
    {
        using (var game = new Game())
        {
            game.Do("click window_welfare/button_confirm", "click btnShop");
            var screen = game.Screen;
            Assert.Contains("txtCoins \"600\"", screen);
            Assert.Contains("txtPrice \"￥6\"", screen);
            game.Do("click goods1");
            // Clicking goods1 stores the order coins600 under PayManager.Key and starts a WeChat
            // payment. With no paid report the coins stay at 1200 and closing the shop leaves the
            // order stored.
            Assert.Equal("coins600", PlayerPrefs.GetString(PayManager.Key));
            Assert.True(Game.Until(() => Engine.Output.Any(l => l.StartsWith("wechat: pay wx"))));
            game.Do("wait 0.3");
            Assert.Equal(1200u, Player.Mine.Coins);
            game.Do("click btnClose");
            Assert.Null(game.Find("Shop"));
            Player.Mine.OnMsg(2, "coins600"); // test only: the server never reports a paid order here
            game.Do("wait 0.1");
            // A paid report for the stored order must send both charge events, with 6 CNY and 600
            // PT, and then empty the stored order.
            Assert.Contains(Engine.Output, l => l.StartsWith("talkingdata: OnChargeRequest ") && l.Contains(" coins600 6 CNY 600 PT"));
            Assert.Contains(Engine.Output, l => l.StartsWith("talkingdata: OnChargeSuccess "));
            Assert.Equal(string.Empty, PlayerPrefs.GetString(PayManager.Key));
        }
    }

    [Fact]
    public void HeartbeatIsAnsweredUntilASecondPhoneTakesTheAccount()
    {
        using (var game = new Game())
        {
            var kicked = I18NResource.GetText("The Account Are Kicked By Server");
            // Losing and regaining focus prints one OnEnd and a second OnStart. Over 3.2 seconds
            // the server must log exactly one heartbeat request with argument 1.
            game.Do("focus 0", "focus 1", "wait 3.2");
            Assert.True(game.Printed("talkingdata: OnEnd"));
            Assert.Equal(2, Engine.Output.Count(l => l.StartsWith("talkingdata: OnStart")));
            Assert.Equal(1, Count(game, "req " + PlayerPrefs.GetString("account") + " base ReqHeart 1"));
            Assert.DoesNotContain(kicked, game.Screen);
            // A second connection logs into the same account. Once its entity is created, a focus
            // cycle makes the first game show the kicked text. Confirming it returns the game to
            // the start panel, by which time the server has logged two takeover lines.
            using (var other = new WireClient(game.Server.Port))
            {
                other.Send("login", new System.Collections.Generic.Dictionary<string, object> { ["name"] = PlayerPrefs.GetString("account"), ["password"] = PlayerPrefs.GetString("password"), ["datas"] = "needcheck" });
                Assert.NotNull(other.WaitFor(m => (string)m["type"] == "create"));
                game.Do("focus 0", "focus 1");
                Assert.True(Game.Until(() => game.Screen.Contains(kicked), 5));
                game.Do("click window_key_1/button_confirm");
                Assert.True(Game.Until(() => game.Find("GameStartPanel") != null && Count(game, "takeover ") == 2));
            }
        }
    }
}
