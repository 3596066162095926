// Stand-in for the KBEngine client app: one TCP connection to the game server (one JSON line a
// message, see Wire.cs), the mirrored entities and the player entity. A reader thread queues the
// received lines; process() handles them on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace KBEngine
{
    public class KBEngineApp
    {
        public static KBEngineApp app;

        public string ip = "127.0.0.1";
        public int port;
        public Dictionary<int, Entity> entities = new Dictionary<int, Entity>();
        public int entity_id;
        public ulong entity_uuid;

        private static readonly Dictionary<string, Type> _entityTypes = new Dictionary<string, Type>();

        private class Connection
        {
            public TcpClient Client;
            public StreamWriter Writer;
            public bool Closed;
        }

        private Connection _connection;
        // Received lines with their connection; a null line means that connection ended.
        private readonly Queue<KeyValuePair<Connection, string>> _received = new Queue<KeyValuePair<Connection, string>>();

        /// <summary>
        /// Takes no settings, and ip and port are set on the fields; the KBEngine client's
        /// constructor takes a KBEngineArgs holding the server address and its options.
        /// </summary>
        public KBEngineApp()
        {
            app = this;
        }

        public Entity player()
        {
            Entity entity;
            return entities.TryGetValue(entity_id, out entity) ? entity : null;
        }

        public void createAccount(string username, string password, byte[] datas)
        {
            if (Connect())
                Send("createAccount", Account(username, password, datas));
        }

        public void login(string username, string password, byte[] datas)
        {
            if (Connect())
                Send("login", Account(username, password, datas));
        }

        /// <summary>Closes the connection and drops every entity (each gets onDestroy).</summary>
        public void reset()
        {
            Close();
            lock (_received)
            {
                _received.Clear();
            }
            var old = new List<Entity>(entities.Values);
            entities.Clear();
            entity_id = 0;
            entity_uuid = 0;
            foreach (var entity in old)
                entity.onDestroy();
        }

        /// <summary>Tests, between runs: closes the socket, forgets the app and every event.</summary>
        public static void Reset()
        {
            if (app != null)
                app.reset();
            app = null;
            Event.clear();
        }

        /// <summary>Handles the received messages on the main thread.</summary>
        public void process()
        {
            // Only received messages are handled here; the KBEngine client's process() also runs
            // Event.processInEvents and sends keep-alive ticks to the server, and neither happens
            // in this stub.
            while (true)
            {
                KeyValuePair<Connection, string> item;
                lock (_received)
                {
                    if (_received.Count == 0)
                        return;
                    item = _received.Dequeue();
                }
                if (item.Key != _connection)
                    continue;
                if (item.Value == null)
                {
                    Close();
                    Event.fireOut("onDisconnected");
                    continue;
                }
                try
                {
                    Handle(Wire.Decode(item.Value));
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("KBEngine: " + item.Value + ": " + e);
                }
            }
        }

        internal void Send(string type, Dictionary<string, object> fields)
        {
            var connection = _connection;
            if (connection == null)
            {
                UnityEngine.Debug.LogError("KBEngine: not connected, " + type + " dropped");
                return;
            }
            try
            {
                connection.Writer.WriteLine(Wire.Encode(type, fields));
                connection.Writer.Flush();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("KBEngine: send " + type + ": " + e.Message);
            }
        }

        private static Dictionary<string, object> Account(string username, string password, byte[] datas)
        {
            return new Dictionary<string, object>
            {
                { "name", username },
                { "password", password },
                { "datas", datas == null ? string.Empty : Encoding.UTF8.GetString(datas) }
            };
        }

        /// <summary>A fresh connection each time: the old one and its entities are dropped.</summary>
        private bool Connect()
        {
            // One connection carries account creation, login and all entity traffic in this stub;
            // the KBEngine client logs in over a loginapp connection and then connects again to a
            // baseapp.
            reset();
            var client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(ip, port).Wait(5000))
                    throw new TimeoutException();
            }
            catch (Exception e)
            {
                client.Dispose();
                UnityEngine.Debug.LogError("KBEngine: connect " + ip + ":" + port + " failed: " + e.GetBaseException().Message);
                Event.fireOut("onConnectionState", false);
                return false;
            }
            var stream = client.GetStream();
            var connection = new Connection { Client = client, Writer = new StreamWriter(stream, new UTF8Encoding(false)) };
            _connection = connection;
            var thread = new Thread(() => Read(connection, new StreamReader(stream, Encoding.UTF8)));
            thread.IsBackground = true;
            thread.Start();
            Event.fireOut("onConnectionState", true);
            return true;
        }

        private void Read(Connection connection, StreamReader reader)
        {
            string line;
            do
            {
                try
                {
                    line = reader.ReadLine();
                }
                catch (Exception)
                {
                    line = null;
                }
                if (line == null && connection.Closed)
                    return;
                if (line != null && line.Length == 0)
                    continue;
                lock (_received)
                {
                    _received.Enqueue(new KeyValuePair<Connection, string>(connection, line));
                }
            }
            while (line != null);
        }

        private void Close()
        {
            if (_connection == null)
                return;
            _connection.Closed = true;
            _connection.Client.Dispose();
            _connection = null;
        }

        private void Handle(Dictionary<string, object> msg)
        {
            var type = (string)msg["type"];
            switch (type)
            {
                case "createAccountResult":
                    Event.fireOut("onCreateAccountResult", System.Convert.ToUInt16(msg["code"]));
                    return;
                case "loginFailed":
                    Event.fireOut("onLoginFailed", System.Convert.ToUInt16(msg["code"]));
                    return;
                case "create":
                    Create(msg);
                    return;
            }
            Entity entity;
            if (!entities.TryGetValue(System.Convert.ToInt32(msg["id"]), out entity))
            {
                UnityEngine.Debug.LogError("KBEngine: " + type + " for unknown entity " + msg["id"]);
                return;
            }
            switch (type)
            {
                case "set":
                    entity.UpdateProps((Dictionary<string, object>)msg["props"], true);
                    break;
                case "call":
                    Event.Invoke(entity, (string)msg["method"], ((List<object>)msg["args"]).ToArray());
                    break;
                case "enterWorld":
                    entity.onEnterWorld();
                    entity.CallAllSetters();
                    break;
                case "leaveWorld":
                    entity.onLeaveWorld();
                    break;
                case "enterSpace":
                    entity.onEnterSpace();
                    entity.CallAllSetters();
                    break;
                case "leaveSpace":
                    entity.onLeaveSpace();
                    break;
                case "destroy":
                    entities.Remove(entity.id);
                    entity.onDestroy();
                    break;
                default:
                    UnityEngine.Debug.LogError("KBEngine: unknown message " + type);
                    break;
            }
        }

        private void Create(Dictionary<string, object> msg)
        {
            var id = System.Convert.ToInt32(msg["id"]);
            var className = (string)msg["class"];
            var type = FindEntityType(className);
            if (type == null)
            {
                UnityEngine.Debug.LogError("KBEngine: no entity class " + className);
                return;
            }
            var entity = (Entity)Activator.CreateInstance(type);
            entity.id = id;
            entity.className = className;
            object props;
            if (msg.TryGetValue("props", out props))
                entity.UpdateProps((Dictionary<string, object>)props, false);
            object isPlayer;
            if (msg.TryGetValue("player", out isPlayer) && (bool)isPlayer)
            {
                // The new player entity replaces the previous one (the account becomes the player).
                var old = player();
                if (old != null && old.id != id)
                {
                    entities.Remove(old.id);
                    old.onDestroy();
                }
                entity_id = id;
            }
            entities[id] = entity;
            entity.__init__();
        }

        private static Type FindEntityType(string className)
        {
            Type found;
            if (_entityTypes.TryGetValue(className, out found))
                return found;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (var type in types)
                {
                    if (type == null)
                        continue;
                    if (type.Name == className && typeof(Entity).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        _entityTypes[className] = type;
                        return type;
                    }
                }
            }
            return null;
        }
    }
}
