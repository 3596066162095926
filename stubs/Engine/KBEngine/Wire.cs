// Stand-in for the KBEngine network protocol: one JSON object a line, values as typed pairs.
// This one file is compiled into both the client stand-in and the server stand-in.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace KBEngine
{
    public static class Wire
    {
        /// <summary>
        /// A message: "type" and its fields. Fields "args" (object[] or List) and "props"
        /// (name to value) hold values written as typed pairs; other fields are plain JSON.
        /// </summary>
        public static string Encode(string type, Dictionary<string, object> fields)
        {
            var msg = new JObject { ["type"] = type };
            foreach (var pair in fields)
            {
                if (pair.Key == "args")
                {
                    var args = new JArray();
                    foreach (var arg in (System.Collections.IEnumerable)pair.Value)
                        args.Add(ToTyped(arg));
                    msg["args"] = args;
                }
                else if (pair.Key == "props")
                {
                    var props = new JObject();
                    foreach (var prop in (Dictionary<string, object>)pair.Value)
                        props[prop.Key] = ToTyped(prop.Value);
                    msg["props"] = props;
                }
                else
                {
                    msg[pair.Key] = pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value);
                }
            }
            return msg.ToString(Formatting.None);
        }

        /// <summary>Reads a line: "type" and the fields, typed pairs decoded to .NET values.</summary>
        public static Dictionary<string, object> Decode(string line)
        {
            var msg = JObject.Parse(line);
            var result = new Dictionary<string, object>();
            foreach (var prop in msg.Properties())
            {
                if (prop.Name == "args")
                {
                    var args = new List<object>();
                    foreach (var arg in (JArray)prop.Value)
                        args.Add(FromTyped(arg));
                    result["args"] = args;
                }
                else if (prop.Name == "props")
                {
                    var props = new Dictionary<string, object>();
                    foreach (var p in ((JObject)prop.Value).Properties())
                        props[p.Name] = FromTyped(p.Value);
                    result["props"] = props;
                }
                else
                {
                    result[prop.Name] = prop.Value.Type == JTokenType.Null ? null : ((JValue)prop.Value).Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Only the kinds below are covered: a double goes out as a 32-bit float and null as an
        /// empty string, and an sbyte or a Vector3 throws. The KBEngine protocol has INT8, DOUBLE
        /// and vector types of its own.
        /// </summary>
        public static JToken ToTyped(object value)
        {
            switch (value)
            {
                case byte v: return new JArray("u8", v);
                case short v: return new JArray("i16", v);
                case ushort v: return new JArray("u16", v);
                case int v: return new JArray("i32", v);
                case uint v: return new JArray("u32", v);
                case ulong v: return new JArray("u64", v);
                case long v: return new JArray("i64", v);
                case float v: return new JArray("f", v);
                case double v: return new JArray("f", (float)v);
                case string v: return new JArray("s", v);
                case null: return new JArray("s", "");
                case System.Collections.IDictionary v:
                    {
                        var dict = new JObject();
                        foreach (System.Collections.DictionaryEntry entry in v)
                            dict[(string)entry.Key] = ToTyped(entry.Value);
                        return new JArray("dict", dict);
                    }
                case System.Collections.IEnumerable v:
                    {
                        var list = new JArray();
                        foreach (var item in v)
                            list.Add(ToTyped(item));
                        return new JArray("list", list);
                    }
            }
            throw new ArgumentException("no wire type for " + value.GetType());
        }

        public static object FromTyped(JToken token)
        {
            var pair = (JArray)token;
            var value = pair[1];
            switch ((string)pair[0])
            {
                case "u8": return (byte)value;
                case "i16": return (short)value;
                case "u16": return (ushort)value;
                case "i32": return (int)value;
                case "u32": return (uint)value;
                case "u64": return (ulong)value;
                case "i64": return (long)value;
                case "f": return (float)value;
                case "s": return (string)value;
                case "list":
                    {
                        var list = new List<object>();
                        foreach (var item in (JArray)value)
                            list.Add(FromTyped(item));
                        return list;
                    }
                case "dict":
                    {
                        var dict = new Dictionary<string, object>();
                        foreach (var p in ((JObject)value).Properties())
                            dict[p.Name] = FromTyped(p.Value);
                        return dict;
                    }
            }
            throw new ArgumentException("unknown wire type " + pair[0]);
        }
    }
}
