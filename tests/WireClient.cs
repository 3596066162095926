// A second phone for the jobs between players: logs in and talks to the server on the wire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using KBEngine;

/// <summary>
/// A raw wire connection to the test server that sends one line per message. Writes go out at once,
/// and a background thread collects everything read so that WaitFor can take it.
/// </summary>
public sealed class WireClient : IDisposable
{
    readonly TcpClient _tcp;
    readonly StreamWriter _writer;
    /// <summary>
    /// Decoded incoming messages in arrival order, shared by the reader thread and WaitFor under a
    /// lock on the list itself.
    /// </summary>
    readonly List<Dictionary<string, object>> _received = new List<Dictionary<string, object>>();

    /// <summary>
    /// Set only by Guest. Base sends with it, so on a client made with the constructor alone it
    /// stays 0.
    /// </summary>
    public int PlayerId;
    public ulong No;

    public WireClient(int port)
    {
        _tcp = new TcpClient("127.0.0.1", port);
        // AutoFlush pushes each WriteLine onto the socket, so the server has the message once Send
        // returns.
        _writer = new StreamWriter(_tcp.GetStream()) { AutoFlush = true };
        var reader = new StreamReader(_tcp.GetStream());
        // The thread is marked as background, so a reader still waiting does not keep the process
        // alive. It stops at end of stream, or when a read after Dispose throws one of the two
        // caught exceptions.
        new Thread(() =>
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    lock (_received) _received.Add(Wire.Decode(line));
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }) { IsBackground = true }.Start();
    }

    /// <summary>A guest account made and logged in, up to its Player entity.</summary>
    public static WireClient Guest(int port, string name)
    {
        var client = new WireClient(port);
        client.Send("createAccount", new Dictionary<string, object> { ["name"] = name, ["password"] = "pw", ["datas"] = "needcheck" });
        // Each wait removes its message from the list. The create taken after login can therefore
        // never be returned again by the later wait for the Player create.
        client.WaitFor(m => (string)m["type"] == "createAccountResult");
        client.Send("login", new Dictionary<string, object> { ["name"] = name, ["password"] = "pw", ["datas"] = "needcheck" });
        var account = client.WaitFor(m => (string)m["type"] == "create");
        // The id of the entity created at login addresses logDeviceInfo. Only after that is the
        // Player create awaited, and its id and its props no are kept.
        client.Send("base", new Dictionary<string, object> { ["id"] = Convert.ToInt32(account["id"]), ["method"] = "logDeviceInfo", ["args"] = new object[] { "{\"Version\":1}" } });
        var player = client.WaitFor(m => (string)m["type"] == "create" && (string)m["class"] == "Player");
        client.PlayerId = Convert.ToInt32(player["id"]);
        client.No = (ulong)((Dictionary<string, object>)player["props"])["no"];
        return client;
    }

    public void Send(string type, Dictionary<string, object> fields)
    {
        _writer.WriteLine(Wire.Encode(type, fields));
    }

    public void Base(string method, params object[] args)
    {
        Send("base", new Dictionary<string, object> { ["id"] = PlayerId, ["method"] = method, ["args"] = args });
    }

    /// <summary>The first message not yet taken that matches; taken from the list.</summary>
    public Dictionary<string, object> WaitFor(Func<Dictionary<string, object>, bool> match, int milliseconds = 8000)
    {
        // Polls every 20 ms until the deadline, 8000 ms by default, and takes the oldest matching
        // message. Messages that do not match stay for later calls, and a timeout returns null.
        var end = DateTime.Now.AddMilliseconds(milliseconds);
        while (DateTime.Now < end)
        {
            lock (_received)
            {
                int i = _received.FindIndex(m => match(m));
                if (i >= 0)
                {
                    var found = _received[i];
                    _received.RemoveAt(i);
                    return found;
                }
            }
            Thread.Sleep(20);
        }
        return null;
    }

    /// <summary>The args of the next call of this method on the client's entities.</summary>
    public List<object> WaitCall(string method, int milliseconds = 8000)
    {
        var call = WaitFor(m => (string)m["type"] == "call" && (string)m["method"] == method, milliseconds);
        // A timeout's null is passed on as null rather than read for args.
        return call == null ? null : (List<object>)call["args"];
    }

    public void Dispose()
    {
        _tcp.Close();
    }
}
