// Issue 9: the four fight modes, teams and matching, AI snakes and the snake states, by use.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Helpers here are also used by FightRuleTests through using static; each test starts a fight from
/// the home screen and checks the UI and the server's log.
/// </summary>
public class FightTests
{
    public static bool InFight()
    {
        // Waits up to 8 seconds for both the fight UI and this player's snake.
        return Game.Until(() => GameUIController.Instance != null && Player.Mine.renderObj != null, 8);
    }

    public static bool Said(Game g, string text)
    {
        // Locks Lines as Count does, so the search never runs while a line is being added.
        lock (g.Server.Lines)
            return g.Server.Lines.Exists(l => l.Contains(text));
    }

    public static SnakeController Snake(Player p)
    {
        return (SnakeController)p.renderObj;
    }

    /// <summary>A hit on a snake the live fight has already killed and removed does nothing, as in the game.</summary>
    internal static void Hit(Player p, Component other)
    {
        // The head's trigger handler is called directly rather than waiting for physics; other
        // must be a Collider2D, or the cast throws.
        if (p.renderObj != null)
            Snake(p).Head.GetComponent<CollisionDececter>().OnTriggerEnter2D((Collider2D)other);
    }

    public static Collider2D Wall()
    {
        // The first Wall-tagged object's BoxCollider2D.
        return GameObject.FindGameObjectsWithTag("Wall")[0].GetComponent<BoxCollider2D>();
    }

    /// <summary>The invincible start is over; the live fight may kill the snake at once, so Dead counts too.</summary>
    public static bool PastInvincible()
    {
        // Gives up after 5 seconds.
        return Game.Until(() => Player.Mine.SnakeState != SnakeState.Invincible, 5);
    }

    [Fact]
    public void EndlessSteersAcceleratesDiesAndGoesHome()
    {
        using (var g = new Game())
        {
            g.Do("click btnEndLess");
            Assert.True(InFight());
            var first = Snake(Player.Mine);
            // The server makes the snake again, so the old controller must be destroyed and a new
            // one shown.
            Player.Mine.cellCall("ReqPositions", Player.Mine.id); // the snake made again while the first stands
            Assert.True(Game.Until(() => first == null && Player.Mine.renderObj != null));
            var s = g.Screen;
            // Checks the screen captured before the music wait.
            Assert.Contains("length_txt \"15\"", s);
            Assert.True(Game.Until(() => g.Printed("music: bgm"), 3));
            Assert.Contains("title \"" + Player.Mine.Name + "\"", s);
            var nodie = Snake(Player.Mine).Head.Find("nodie").gameObject;
            Assert.True(nodie.activeSelf);
            g.Do("drag joystick_touch 0 -100", "wait 0.3", "down n6", "wait 0.3", "up n6", "wait 0.3");
            // The drag, press and release must reach the server as an angle plus speed on and then
            // off.
            Assert.True(Game.Until(() => Said(g, "cell ReqUpdateAngle 45") && Said(g, "cell ReqUpdateAccel 1") && Said(g, "cell ReqUpdateAccel 0"), 3));
            Assert.True(PastInvincible());
            Assert.False(nodie.activeSelf);
            Hit(Player.Mine, Wall());
            Assert.True(Game.Until(() => g.Find("GameOverPanel") != null));
            Assert.Contains("kills_txt \"0\"", g.Screen);
            g.Do("click ReturnBtn", "wait 0.2");
            // Going home shows a half interstitial ad and stops the fight music.
            Assert.True(Game.Until(() => g.Printed("ad: half interstitial shown") && g.Printed("music: stop bgm"), 3));
            Assert.NotNull(g.Find("btnEndLess"));
        }
    }

    [Fact]
    public void AngerShowsTheAngryEyesAndPulsesTheColour()
    {
        using (var g = new Game())
        {
            g.Do("click btnEndLess");
            Assert.True(InFight());
            var head = Snake(Player.Mine).Head;
            var body = head.Find("body").GetComponent<SpriteRenderer>();
            Player.Mine.OnAngry(1);
            g.Do("wait 0.3");
            // Angry eyes replace eye1 and the body tint leaves white; anger 0 puts both back.
            Assert.True(head.Find("angry").gameObject.activeSelf && !head.Find("eye1").gameObject.activeSelf);
            Assert.NotEqual(Color.white, body.color);
            Player.Mine.OnAngry(0);
            g.Do("wait 0.1");
            Assert.False(head.Find("angry").gameObject.activeSelf);
            Assert.Equal(Color.white, body.color);
        }
    }

    [Fact]
    public void RaceInviteDieReliveEndAndRanks()
    {
        using (var g = new Game(o => o.FightSeconds = 7))
        using (var w = WireClient.Guest(g.Server.Port, "w1"))
        {
            w.Base("ReqInviteTeam", (byte)1, (byte)1, (byte)1, Player.Mine.id);
            Assert.True(Game.Until(() => g.Find("window_invite") != null));
            Assert.Contains("num \"100\"", g.Screen);
            g.Do("click window_invite/button_confirm");
            Assert.NotNull(w.WaitCall("OnMemberChange"));
            w.Base("beginFight", (byte)1, (byte)1);
            Assert.True(InFight());
            // The race fills to 10 snakes.
            Assert.Equal(10, Player.Players.Count);
            Assert.True(PastInvincible());
            uint length = Player.Mine.DisplayLength;
            Hit(Player.Mine, Wall());
            Assert.True(Game.Until(() => g.Find("deathUI") != null));
            // The death window's length may not be below the length just before the wall hit.
            Assert.True(uint.Parse(g.Find("deathUI/length_txt").text) >= length);
            g.Do("click RestartBtn");
            // Restart revives the snake in its invincible state.
            Assert.True(Game.Until(() => Player.Mine.renderObj != null && Player.Mine.SnakeState == SnakeState.Invincible));
            Assert.True(Game.Until(() => g.Find("GameOverRank") != null, 8));
            g.Do("click GameOverRank");
            g.Do("click rankList/" + Player.Players.IndexOf(Player.Mine) + "/btnAdd");
            // The rank list's add-friend button on one's own row gives a message instead of a
            // request.
            Assert.Contains("不能添加自己为好友", g.Screen);
            Assert.Single(g.Screen.Split('\n'), l => l.Trim() == "mvp");
            g.Do("click GameOverPanel10/ReturnBtn");
            // The money label must show the same coins the player holds after the reward.
            Assert.True(Game.Until(() => Player.Mine.Coins == 900 + Player.Mine.Reward && g.Find("money").text == Player.Mine.Coins.ToString()));
        }
    }

    [Fact]
    public void TeamFightFromTheTeamWindowPaidByTheLeader()
    {
        using (var g = new Game(o => o.FightSeconds = 4))
        using (var w = WireClient.Guest(g.Server.Port, "w1"))
        {
            g.Do("click btnTeamRace", "click startlv1");
            Assert.True(Game.Until(() => g.Screen.Contains("name \"w1\"")));
            g.Do("click friendsList/0", "click btnPay");
            // Pay sends an invite whose third argument is 2.
            Assert.Equal((byte)2, w.WaitCall("OnInviteIntoTeam")[2]);
            w.Base("ReqAcceptTeam");
            Assert.True(Game.Until(() => g.Find("player2/name").text == "w1"));
            g.Do("click btnStart");
            Assert.True(InFight());
            Assert.Contains("lengthYellow value=", g.Screen);
            // The team fight fills to 12 snakes.
            Assert.Equal(12, Player.Players.Count);
            Assert.True(Game.Until(() => g.Find("GameOverRank") != null, 8));
            g.Do("click GameOverRank");
            var s = g.Screen;
            Assert.True(s.Contains("(第1名)") && s.Contains("(第3名)"));
            // 800 here against 900 in the race test fits the leader paying w1's fee as well.
            Assert.True(Game.Until(() => Player.Mine.Coins == 800 + Player.Mine.Reward));
        }
    }

    [Fact]
    public void OneVsOneMatchedShowsTheOpponentsFlagAndTheWinner()
    {
        using (var g = new Game(o => o.FightSeconds = 3))
        using (var w = WireClient.Guest(g.Server.Port, "w1"))
        {
            g.Do("click btnOneVsOne", "click startlv1");
            w.Base("beginFight", (byte)3, (byte)1);
            Assert.True(InFight());
            Assert.IsType<GameUIController1vs1>(GameUIController.Instance);
            // A food makes this snake the longer one: equal lengths would leave the winner to each phone's own order.
            Hit(Player.Mine, GameObject.FindGameObjectsWithTag("Food")[0].GetComponent<Collider2D>());
            // The length bar shows out of 120 in this mode.
            Assert.Contains("/120", g.Screen);
            // For team 1 this picks ColorUrls[1] and for team 2 ColorUrls[0], the other team's
            // flag.
            Assert.True(Game.Until(() => g.Screen.Contains("Flag url=" + Player.ColorUrls[2 - Player.Mine.TeamID] + " ")));
            Assert.True(Game.Until(() => g.Find("GameOverRank") != null, 6));
            g.Do("click GameOverRank");
            // The winner shown must match the one the server logged, and a loser must be shown.
            Assert.True(Said(g, "fight end mode 3: " + g.Find("winner/name").text + " ") && g.Find("looser/name").text != "");
        }
    }

    [Fact]
    public void AiSnakesSteerAwayAndReportTheirEating()
    {
        using (var g = new Game())
        {
            g.Do("click btnEndLess");
            Assert.True(InFight());
            var ai = Player.Players.First(p => !p.isPlayer());
            Assert.True(Game.Until(() => ai.renderObj != null));
            // AI snakes are run by this player's game.
            Assert.Equal(Player.Mine.Pid, ai.ControledPid);
            var me = Snake(Player.Mine).Head;
            // Looked up again on each call, since AI snakes may die or be removed.
            System.Func<Player> alive = () => Player.Players.FirstOrDefault(p => !p.isPlayer() && p.renderObj != null && !p.IsDead);
            Assert.True(Game.Until(() =>
            {
                if (alive() != null)
                    me.position = Snake(alive()).Head.position + new Vector3(1, 0, 0);
                return Said(g, "cell ReqUpdateAngle");
            }));
            var food = GameObject.FindGameObjectsWithTag("Food")[0];
            Assert.True(Game.Until(() => alive() != null));
            Hit(alive(), food.GetComponent<Collider2D>());
            // An AI eating a food is reported by the food's id and hides it.
            Assert.True(Game.Until(() => Said(g, "cell ReqEatFood " + food.name) && !food.activeSelf));
        }
    }
}
