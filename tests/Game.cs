// The test rig: a server stand-in in process and the game started as the host starts it, stepped,
// touched through the device and read from the screen.
extern alias server;
using System;
using System.IO;
using System.Reflection;
using FairyGUI;
using UnityEngine;
using server::SnakeServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each instance owns a temp folder, an in-process GameServer and one phone's game. Dispose resets
/// the engine, stops the server and deletes the folder. The assembly attribute turns off parallel
/// tests because the game keeps its state in statics.
/// </summary>
public sealed class Game : IDisposable
{
    public readonly GameServer Server;
    readonly string _root;

    public Game(Action<ServerOptions> options = null, bool wechat = false, bool login = true)
    {
        _root = Path.Combine(Path.GetTempPath(), "snake-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_root);
        // Port 0 lets the server pick a free port, read back through Server.Port. The options
        // callback can change any value here before the server starts.
        var serverOptions = new ServerOptions { Port = 0, Db = Path.Combine(_root, "db.json"), FightSeconds = 8, MatchSeconds = 1 };
        if (options != null)
            options(serverOptions);
        Server = new GameServer(serverOptions);
        Server.Start();
        // Set before Start, so the starting game already sees whether the plugin counts as
        // installed.
        com.prirovo.wxplugin.WxPlugin.Installed = wechat;
        Start(Path.Combine(_root, "phone"), Server.Port);
        // The 15-second wait's result is not checked, so a failed login surfaces in the test's own
        // asserts.
        if (login)
            Until(() => MainUIController.Instance != null && GRoot.inst.GetChild("Logo") == null, 15);
    }

    /// <summary>The game started afresh on this phone, as the host does.</summary>
    public static void Start(string dataPath, int port)
    {
        // Static state is cleared first, so a second Start on the same data path acts as a fresh
        // launch that keeps what is saved there.
        ResetGameStatics();
        Engine.DataPath = dataPath;
        Directory.CreateDirectory(dataPath);
        Engine.ResourcesOverride = Path.Combine(dataPath, "..", "res-" + port);
        Directory.CreateDirectory(Engine.ResourcesOverride);
        File.WriteAllText(Path.Combine(Engine.ResourcesOverride, "config.json"), "{\"ip\":\"127.0.0.1\",\"port\":" + port + ",\"ver\":1}");
        Engine.Reset();
        Device.Reset();
        Scene.Build();
    }

    /// <summary>The game's own static state, which a real start has fresh.</summary>
    public static void ResetGameStatics()
    {
        KBEngine.KBEngineApp.Reset();
        Cache.Instance = null;
        MainUIController.Instance = null;
        GameUIController.Instance = null;
        JoyStickController.Instance = null;
        Player.Mine = null;
        Player.Players.Clear();
        SnakeController._allSnakeParen = null;
        TeamUIController.LastSearchTime = -1;
        FoodController.DestroyFoods();
        Clear(typeof(FriendUIController), "_chatUI", "_chatFriend", "_chatList");
        Clear(typeof(TeamUIController), "_onlineFriends");
        Clear(typeof(I18NResource), "_localizePost");
        Clear(typeof(KDADUtil), "_adBanner", "_halfScreenAd", "_fullScreenAd", "_callBack");
        Clear(typeof(PayManager), "Instance");
    }

    /// <summary>
    /// Strings are set to the empty string and every other field to null. GetField returns null for
    /// a name it cannot find, so a renamed field fails here with a NullReferenceException.
    /// </summary>
    static void Clear(Type type, params string[] names)
    {
        foreach (var name in names)
        {
            var field = type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            field.SetValue(null, field.FieldType == typeof(string) ? string.Empty : null);
        }
    }

    public void Do(params string[] commands)
    {
        foreach (var command in commands)
            Device.Execute(command);
    }

    public string Screen
    {
        get { return Device.Show(); }
    }

    public GObject Find(string path)
    {
        return Device.Find(path);
    }

    /// <summary>Steps the game until the condition holds; false after the timeout.</summary>
    public static bool Until(Func<bool> condition, float seconds = 10)
    {
        // The deadline uses real time, so the timeout holds however far RunFor advances the game.
        // Each pass steps 0.05 s and rechecks the condition.
        var end = Time.realtimeSinceStartup + seconds;
        while (!condition())
        {
            if (Time.realtimeSinceStartup > end)
                return false;
            Engine.RunFor(0.05f);
        }
        return true;
    }

    public bool Printed(string line)
    {
        return Engine.Output.Contains(line);
    }

    public void Dispose()
    {
        // An IOException from the delete is swallowed, so a folder still in use stays behind
        // without failing the test.
        Engine.Reset();
        KBEngine.KBEngineApp.Reset();
        Server.Stop();
        try
        {
            Directory.Delete(_root, true);
        }
        catch (IOException)
        {
        }
    }
}
