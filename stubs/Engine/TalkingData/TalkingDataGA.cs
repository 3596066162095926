// Stand-in for the TalkingData game analytics SDK: sessions and custom events, each call printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public static class TalkingDataGA
{
    public static void OnStart(string appId, string channelId)
    {
        Print("OnStart", appId, channelId);
    }

    public static void OnEnd()
    {
        Print("OnEnd");
    }

    public static void OnEvent(string eventId, Dictionary<string, object> eventData)
    {
        string data = eventData == null ? "" : string.Join(" ", eventData.Select(p => p.Key + "=" + Format(p.Value)));
        Print("OnEvent", eventId, data);
    }

    /// <summary>
    /// Prints `talkingdata: CALL ARGS` through the engine log; numbers in invariant culture.
    /// </summary>
    internal static void Print(string call, params object[] args)
    {
        string line = "talkingdata: " + call;
        foreach (var arg in args)
        {
            string text = Format(arg);
            if (text.Length > 0)
            {
                line += " " + text;
            }
        }
        UnityEngine.Engine.Log(line);
    }

    private static string Format(object value)
    {
        return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
