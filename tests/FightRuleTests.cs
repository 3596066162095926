// Issue 9: the rules the fights rest on: fees, ranks and MVP, team ranking, foods, collisions, length, time.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static FightTests;

/// <summary>
/// Each test drives a Game through UI commands such as "click" and "wait", then checks the client's
/// players, the screen text and the server's logged lines, sometimes setting player properties
/// directly to force a case.
/// </summary>
public class FightRuleTests
{
    /// <summary>
    /// Lines is read under a lock on itself, so the count is not taken while a line is being added.
    /// </summary>
    static int Count(Game g, string text)
    {
        lock (g.Server.Lines)
            return g.Server.Lines.Count(l => l.Contains(text));
    }

    /// <summary>
    /// One food record at x 1000, y 0, in the list-of-dictionaries shape that CreateFoods and
    /// OnCreateFoods take in these tests.
    /// </summary>
    static List<object> Foods(int id, byte type)
    {
        return new List<object> { new Dictionary<string, object> { ["id"] = id, ["type"] = type, ["x"] = (short)1000, ["y"] = (short)0 } };
    }

    /// <summary>
    /// The CreateFoods enumerator is run to its end at once rather than as a coroutine, so the food
    /// exists, or is known not to, by the time this returns; null means none was made.
    /// </summary>
    static GameObject Create(int id, byte type)
    {
        var e = FoodController.CreateFoods(Player.Mine, Foods(id, type));
        while (e.MoveNext()) { }
        return GameObject.FindGameObjectsWithTag("Food").FirstOrDefault(f => f.name == id.ToString());
    }

    [Fact]
    public void FeesAreCheckedPerTierAndTheLeaderPaysWithPay()
    {
        using (var g = new Game())
        {
            Player.Mine.Coins = 50;
            g.Do("click btnRace");
            // With 50 coins even the race entry is refused: no GameLevel window opens, only the
            // fee message.
            Assert.True(g.Find("GameLevel") == null && g.Screen.Contains("参赛费用不足"));
            // The message window is closed before each new try.
            g.Do("click window_key_1/button_confirm");
            Player.Mine.Coins = 200;
            g.Do("click btnRace", "click startlv2");
            Assert.True(g.Find("team") == null && g.Screen.Contains("参赛费用不足"));
            g.Do("click window_key_1/button_confirm", "click btnRace", "click startlv1");
            Assert.NotNull(g.Find("team"));
        }
    }

    [Fact]
    public void RaceTimeLeftRanksByLengthAndMvpIsBestKillsLessDeathsThenLongest()
    {
        using (var g = new Game(o => o.FightSeconds = 3))
        {
            g.Do("click btnRace", "click startlv1", "click btnStart");
            Assert.True(InFight());
            Player.Mine.OnLeftTime(75);
            // LeftTime reads back the value OnLeftTime set; 75 seconds shows as 1:15, so after the
            // 1.1 second wait the label begins "1:1".
            Assert.Equal(75, Player.Mine.LeftTime());
            g.Do("wait 1.1");
            Assert.StartsWith("1:1", g.Find("timeLeft_txt").text);
            // One second left ends the fight early, whatever FightSeconds says.
            Player.Mine.OnLeftTime(1);
            Assert.True(Game.Until(() => g.Find("GameOverRank") != null, 5));
            var ps = Player.Players.ToList();
            for (int i = 0; i < ps.Count; i++)
            {
                // Weights 20, 30 … 110. Players 7 to 9 have 3 kills and player 9 has 2 deaths, so
                // kills less deaths is 3 for players 7 and 8 and 1 for player 9; the tie is broken
                // by length, 100 against 90, making player 8 the MVP.
                ps[i].setDefinedProperty("weight", (uint)(20 + i * 10));
                ps[i].setDefinedProperty("killNum", (ushort)(i >= 7 ? 3 : 0));
                ps[i].setDefinedProperty("dieCount", (ushort)(i == 9 ? 2 : 0));
            }
            g.Do("click GameOverRank");
            var lines = g.Screen.Split('\n').Select(x => x.Trim()).ToList();
            int mvp = lines.IndexOf("mvp");
            // The first "name" line after "mvp" is the MVP's.
            Assert.Equal("name \"" + ps[8].Name + "\"", lines.Skip(mvp).First(x => x.StartsWith("name ")));
        }
    }

    [Fact]
    public void TeamsRankByTheirSummedLength()
    {
        using (var g = new Game(o => o.FightSeconds = 6))
        {
            g.Do("click btnTeamRace", "click startlv1", "click btnStart");
            Assert.True(InFight());
            var ui = (GameUIController4vs4vs4)GameUIController.Instance;
            byte mine = Player.Mine.TeamID;
            foreach (var p in Player.Players)
                p.setDefinedProperty("weight", (uint)(p.TeamID == mine ? 30 : p.TeamID == mine % 3 + 1 ? 40 : 1));
            Assert.Equal(2, ui.RefreshPositionAndRank(true));
            // For four a side the own sum becomes 90 + 200 = 290 against 160, lifting the team to
            // first.
            Player.Mine.setDefinedProperty("weight", 200u);
            Assert.Equal(1, ui.RefreshPositionAndRank(true));
        }
    }

    [Fact]
    public void FoodIdsAreKeptSoLateCreatesAndVanishesAreRight()
    {
        using (var g = new Game())
        {
            Player.Mine.IsFighting = true; // foods are made in a fight alone
            // Eating an id that was never created is remembered, so its late create makes nothing.
            FoodController.EateFood(900001, Player.Mine);
            Assert.Null(Create(900001, 1));
            var a = Create(900001, 1);
            Assert.NotNull(a);
            // A second create with a live id adds no copy.
            Create(900001, 1);
            Assert.Single(GameObject.FindGameObjectsWithTag("Food"), f => f.name == "900001");
            FoodController.EateFood(900001, Player.Mine);
            Assert.False(a.activeSelf);
            // After 900001 is eaten its hidden object is reused for the next food.
            Assert.Same(a, Create(900002, 3));
            // The second id, 123, names no food and must be ignored.
            Player.Mine.OnVanishFoods(new List<object> { 900002, 123 });
            g.Do("wait 0.1");
            Assert.False(a.activeSelf);
            Player.Mine.IsFighting = false;
            g.Do("click btnEndLess");
            Assert.True(InFight());
            var f2 = Create(900003, 2);
            FoodController.EateFood(900003, Player.Mine);
            // A food eaten in a live fight moves away from its spot within 0.15 seconds while
            // still shown, then hides within a second.
            Assert.True(Game.Until(() => f2.transform.position != new Vector3(1, 0), 0.15f) && f2.activeSelf);
            Assert.True(Game.Until(() => !f2.activeSelf, 1));
        }
    }

    [Fact]
    public void ADoubleTapStartsOneFightAndAPlayerGoneHomeKeepsNoFoods()
    {
        using (var g = new Game(o => o.FightSeconds = 30))
        {
            g.Do("click btnRace", "click startlv1", "click btnStart", "click btnStart");
            Assert.True(InFight() && PastInvincible());
            Assert.Equal(1, Count(g, "fight mode 1 level 1"));
            Hit(Player.Mine, Wall());
            Assert.True(Game.Until(() => g.Find("deathUI") != null));
            g.Do("click deathUI/ReturnBtn");
            Assert.True(Game.Until(() => g.Find("btnEndLess") != null));
            // Foods sent after going home must not be created.
            Player.Mine.OnCreateFoods(Foods(900001, 1));
            g.Do("wait 0.2");
            Assert.Empty(GameObject.FindGameObjectsWithTag("Food"));
            using (var w = WireClient.Guest(g.Server.Port, "w1"))
            {
                // A second client asks for friends; this player must be listed, so going home
                // leaves the player matchable.
                w.Base("reqFriends", 2);
                var listed = w.WaitCall("OnMatchFriends");
                Assert.Contains(listed[0] as List<object>, f => Convert.ToInt32(((Dictionary<string, object>)f)["id"]) == Player.Mine.id);
            }
            g.Do("click btnEndLess");
            Assert.True(InFight());
        }
    }

    [Fact]
    public void CollisionsCountOnlyForNomalFoesThisGameControls()
    {
        using (var g = new Game())
        {
            g.Do("click btnEndLess");
            Assert.True(InFight());
            var ai = Player.Players.First(p => !p.isPlayer());
            // All in one team, so the live fight's own collisions with this snake are ignored too.
            foreach (var p in Player.Players)
            {
                // AI snakes are marked as controlled by pid 99, so this game does not run their
                // collisions.
                p.setDefinedProperty("teamID", (byte)1);
                if (!p.isPlayer())
                    p.setDefinedProperty("controByPid", (byte)99);
            }
            // Waiting until the AI is Nomal makes sure the hits below are judged on a Nomal foe.
            Hit(Player.Mine, Wall());
            Assert.True(PastInvincible() && Game.Until(() => ai.SnakeState == SnakeState.Nomal));
            var body = Snake(ai).gameObject.GetComponentsInChildren<Collider2D>().First(c => c.tag == "SnakeBody");
            Hit(Player.Mine, Snake(Player.Mine).gameObject.GetComponentsInChildren<Collider2D>().First(c => c.tag == "SnakeBody"));
            Hit(Player.Mine, body);
            Hit(ai, Wall());
            var food = GameObject.FindGameObjectsWithTag("Food")[0];
            Hit(ai, food.GetComponent<Collider2D>());
            g.Do("wait 0.2");
            // No hit on a teammate's body, on this player's own body, or by an AI this game
            // doesn't control may reach the server, and the food must stay.
            Assert.True(Count(g, "cell CollideWithOther") == 0 && food.activeSelf);
            // Once the AI is a foe, the same body hit kills this player, and the server names the
            // AI as killer exactly once.
            ai.setDefinedProperty("teamID", (byte)2);
            Hit(Player.Mine, body);
            Assert.True(Game.Until(() => Count(g, "dead " + Player.Mine.Name + " by " + ai.Name) == 1));
        }
    }

    [Fact]
    public void SnakesGrowAndShrinkWithBodyNumAndShortOnesCannotSpeed()
    {
        using (var g = new Game())
        {
            g.Do("click btnEndLess");
            Assert.True(InFight());
            var snake = Snake(Player.Mine);
            int start = snake._snakeNodes.Count;
            // A food eaten meanwhile sets the server's bodyNum back before the snake grows, so set it until it shows.
            Assert.True(Game.Until(() =>
            {
                Player.Mine.setDefinedProperty("bodyNum", 14u);
                Player.Mine.set_bodyNum(8u);
                return snake._snakeNodes.Count > start;
            }));
            int grown = snake._snakeNodes.Count;
            // ProcessChangLength removes exactly as many nodes as it is given.
            snake.ProcessChangLength(-3);
            Assert.Equal(grown - 3, snake._snakeNodes.Count);
            // At bodyNum 5 holding the speed button must send no accelerate request.
            Player.Mine.setDefinedProperty("bodyNum", 5u);
            g.Do("down n6", "wait 0.2", "up n6", "wait 0.2");
            Assert.Equal(0, Count(g, "cell ReqUpdateAccel 1"));
        }
    }
}
