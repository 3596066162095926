// Issue 7: starting, logging in, and the main screen.
using System.IO;
using System.Linq;
using FairyGUI;
using UnityEngine;
using Xunit;

public class LoginTests
{
    [Fact]
    public void FirstStartCreatesAGuestAndShowsTheMainScreen()
    {
        using (var game = new Game())
        {
            var account = PlayerPrefs.GetString("account");
            Assert.StartsWith("hh", account);
            Assert.Equal(0, PlayerPrefs.GetInt("wechat"));
            Assert.NotEmpty(PlayerPrefs.GetString("password"));
            var screen = game.Screen;
            Assert.Contains("name \"" + Player.Mine.Name + "\"", screen);
            Assert.Contains("ID \"ID " + Player.Mine.No + "\"", screen);
            Assert.Contains("money \"1000\"", screen);
            Assert.Contains("txtRecord \"0\"", screen);
            Assert.True(game.Printed("talkingdata: OnStart YOUR_TALKINGDATA_APP_ID official"));
        }
    }
}
