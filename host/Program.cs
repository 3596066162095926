// The start: does the Unity player's part. Reads the options, builds the scene the game scripts
// look for, then runs the engine loop with the device commands read from standard input.
using System;
using System.IO;
using FairyGUI;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Engine.DataPath = Path.Combine(Environment.CurrentDirectory, "data");
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--data":
                    Engine.DataPath = Path.GetFullPath(args[++i]);
                    break;
                case "--resources":
                    Engine.ResourcesOverride = Path.GetFullPath(args[++i]);
                    break;
                case "--wechat":
                    com.prirovo.wxplugin.WxPlugin.Installed = true;
                    break;
                case "--lang":
                    Engine.Language = Scene.Language(args[++i]);
                    break;
                default:
                    Console.Error.WriteLine("usage: Host [--data DIR] [--resources DIR] [--wechat] [--lang en|zh|tr]");
                    return;
            }
        }
        Directory.CreateDirectory(Engine.DataPath);
        Engine.Reset();
        Scene.Build();
        Device.Attach(Console.In);
        Engine.Run();
    }
}
