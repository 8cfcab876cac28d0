// Stand-in for the Defective.JSON library's JSONObject (a JSON tree with ordered keys).
// Only the members the game and its data serializer (JALNERO.Core.Data.GameData) call.
// Parsing and printing are handed to Newtonsoft.Json (JsonTextReader / JsonTextWriter);
// the tree itself is kept here: OBJECT (ordered keys + list), ARRAY (list), STRING, NUMBER
// (integer or float/double), BOOL, NULL. Strings hold their decoded text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Defective.JSON
{
    /// <summary>
    /// A node of a JSON tree whose text is read token by token from Newtonsoft's reader and written
    /// by a stack walk that Print and PrintAsync share, PrintAsync pausing after every 2000 written
    /// nodes.
    /// </summary>
    public class JSONObject : IEnumerable<JSONObject>
    {
        public enum Type
        {
            NULL,
            STRING,
            NUMBER,
            OBJECT,
            ARRAY,
            BOOL,
            BAKED
        }

        // How a NUMBER was given, so it prints back the way it came in.
        private enum NumberKind { Integer, Float, Double }

        public Type type = Type.NULL;
        /// <summary>Values of an OBJECT (same order as keys) or items of an ARRAY; null otherwise.</summary>
        public List<JSONObject> list;
        /// <summary>Field names of an OBJECT in order; null otherwise.</summary>
        public List<string> keys;

        private string _string;
        private bool _bool;
        private long _long;
        private double _double;
        private NumberKind _kind;

        // ------------------------------------------------------------------ construction

        public JSONObject()
        {
        }

        public JSONObject(Type t)
        {
            type = t;
            if (t == Type.OBJECT)
            {
                keys = new List<string>();
                list = new List<JSONObject>();
            }
            else if (t == Type.ARRAY)
            {
                list = new List<JSONObject>();
            }
        }

        /// <summary>Parses JSON text. Text that is not JSON gives a NULL object and an error in the log.</summary>
        public JSONObject(string json)
        {
            if (json == null)
            {
                return;
            }
            JSONObject parsed;
            string error;
            if (TryParse(json, out parsed, out error))
            {
                CopyFrom(parsed);
            }
            else
            {
                UnityEngine.Debug.LogError("Improper JSON formatting: " + error);
            }
        }

        public JSONObject(bool b)
        {
            type = Type.BOOL;
            _bool = b;
        }

        public JSONObject(int i) : this((long)i)
        {
        }

        public JSONObject(long l)
        {
            type = Type.NUMBER;
            _kind = NumberKind.Integer;
            _long = l;
            _double = l;
        }

        public JSONObject(float f)
        {
            type = Type.NUMBER;
            _kind = NumberKind.Float;
            _double = f;
            _long = SafeLong(f);
        }

        public JSONObject(double d)
        {
            type = Type.NUMBER;
            _kind = NumberKind.Double;
            _double = d;
            _long = SafeLong(d);
        }

        public static JSONObject Create()
        {
            return new JSONObject();
        }

        public static JSONObject Create(Type t)
        {
            return new JSONObject(t);
        }

        public static JSONObject Create(bool b)
        {
            return new JSONObject(b);
        }

        public static JSONObject Create(int i)
        {
            return new JSONObject(i);
        }

        public static JSONObject Create(long l)
        {
            return new JSONObject(l);
        }

        public static JSONObject Create(float f)
        {
            return new JSONObject(f);
        }

        public static JSONObject Create(double d)
        {
            return new JSONObject(d);
        }

        /// <summary>Parses JSON text (same as the string constructor).</summary>
        public static JSONObject Create(string json)
        {
            return new JSONObject(json);
        }

        /// <summary>A STRING node holding the given text (null gives a NULL node).</summary>
        public static JSONObject CreateStringObject(string value)
        {
            JSONObject o = new JSONObject();
            if (value != null)
            {
                o.type = Type.STRING;
                o._string = value;
            }
            return o;
        }

        public static JSONObject nullObject
        {
            get { return new JSONObject(); }
        }

        public static JSONObject emptyObject
        {
            get { return new JSONObject(Type.OBJECT); }
        }

        public static JSONObject emptyArray
        {
            get { return new JSONObject(Type.ARRAY); }
        }

        private void CopyFrom(JSONObject o)
        {
            type = o.type;
            list = o.list;
            keys = o.keys;
            _string = o._string;
            _bool = o._bool;
            _long = o._long;
            _double = o._double;
            _kind = o._kind;
        }

        private static long SafeLong(double d)
        {
            if (double.IsNaN(d)) return 0;
            if (d >= long.MaxValue) return long.MaxValue;
            if (d <= long.MinValue) return long.MinValue;
            return (long)d;
        }

        // ------------------------------------------------------------------ type tests

        public bool isContainer { get { return type == Type.ARRAY || type == Type.OBJECT; } }
        public bool isNull { get { return type == Type.NULL; } }
        public bool isString { get { return type == Type.STRING; } }
        public bool isNumber { get { return type == Type.NUMBER; } }
        public bool isBool { get { return type == Type.BOOL; } }
        public bool isArray { get { return type == Type.ARRAY; } }
        public bool isObject { get { return type == Type.OBJECT; } }
        /// <summary>True for a NUMBER written without fraction or exponent.</summary>
        public bool isInteger { get { return type == Type.NUMBER && _kind == NumberKind.Integer; } }

        /// <summary>Items of an ARRAY / fields of an OBJECT; 0 for other types.</summary>
        public int count { get { return list == null ? 0 : list.Count; } }
        public int Count { get { return count; } }

        // ------------------------------------------------------------------ values

        public string stringValue
        {
            get
            {
                if (type == Type.STRING) return _string;
                return null;
            }
            set
            {
                MakeLeaf();
                if (value == null)
                {
                    type = Type.NULL;
                }
                else
                {
                    type = Type.STRING;
                    _string = value;
                }
            }
        }

        public bool boolValue
        {
            get { return type == Type.BOOL ? _bool : false; }
            set
            {
                MakeLeaf();
                type = Type.BOOL;
                _bool = value;
            }
        }

        public long longValue
        {
            get { return type == Type.NUMBER ? _long : 0; }
            set
            {
                MakeLeaf();
                type = Type.NUMBER;
                _kind = NumberKind.Integer;
                _long = value;
                _double = value;
            }
        }

        public int intValue
        {
            get
            {
                long l = longValue;
                if (l > int.MaxValue) return int.MaxValue;
                if (l < int.MinValue) return int.MinValue;
                return (int)l;
            }
            set { longValue = value; }
        }

        public double doubleValue
        {
            get { return type == Type.NUMBER ? _double : 0; }
            set
            {
                MakeLeaf();
                type = Type.NUMBER;
                _kind = NumberKind.Double;
                _double = value;
                _long = SafeLong(value);
            }
        }

        public float floatValue
        {
            get { return (float)doubleValue; }
            set
            {
                MakeLeaf();
                type = Type.NUMBER;
                _kind = NumberKind.Float;
                _double = value;
                _long = SafeLong(value);
            }
        }

        private void MakeLeaf()
        {
            list = null;
            keys = null;
        }

        // ------------------------------------------------------------------ indexers and fields

        /// <summary>Item of an ARRAY, or value of an OBJECT by position (so [0] is the first value).</summary>
        public JSONObject this[int index]
        {
            get
            {
                if (list != null && index >= 0 && index < list.Count)
                {
                    return list[index];
                }
                return null;
            }
            set
            {
                if (list != null && index >= 0 && index < list.Count)
                {
                    list[index] = value ?? new JSONObject();
                }
            }
        }

        /// <summary>Value of an OBJECT's field; null when absent. Setting adds or replaces it.</summary>
        public JSONObject this[string key]
        {
            get { return GetField(key); }
            set { SetField(key, value); }
        }

        public bool HasField(string name)
        {
            return IndexOfKey(name) >= 0;
        }

        public bool HasFields(string[] names)
        {
            for (int i = 0; i < names.Length; i++)
            {
                if (!HasField(names[i])) return false;
            }
            return true;
        }

        /// <summary>The field's value, or null when this is not an OBJECT or has no such field.</summary>
        public JSONObject GetField(string name)
        {
            int i = IndexOfKey(name);
            return i >= 0 ? list[i] : null;
        }

        private int IndexOfKey(string name)
        {
            if (type != Type.OBJECT || keys == null) return -1;
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == name) return i;
            }
            return -1;
        }

        private void EnsureObject()
        {
            if (type != Type.OBJECT)
            {
                // A NULL (or any non-object) node becomes an empty OBJECT on first AddField.
                type = Type.OBJECT;
                keys = new List<string>();
                list = new List<JSONObject>();
            }
        }

        private void EnsureArray()
        {
            if (type != Type.ARRAY)
            {
                type = Type.ARRAY;
                keys = null;
                list = new List<JSONObject>();
            }
        }

        public void AddField(string name, JSONObject obj)
        {
            EnsureObject();
            keys.Add(name);
            list.Add(obj ?? new JSONObject());
        }

        public void AddField(string name, string value)
        {
            AddField(name, CreateStringObject(value));
        }

        public void AddField(string name, bool value)
        {
            AddField(name, new JSONObject(value));
        }

        public void AddField(string name, int value)
        {
            AddField(name, new JSONObject(value));
        }

        public void AddField(string name, long value)
        {
            AddField(name, new JSONObject(value));
        }

        public void AddField(string name, float value)
        {
            AddField(name, new JSONObject(value));
        }

        public void AddField(string name, double value)
        {
            AddField(name, new JSONObject(value));
        }

        /// <summary>Replaces the field's value, or adds the field when absent.</summary>
        public void SetField(string name, JSONObject obj)
        {
            int i = IndexOfKey(name);
            if (i >= 0)
            {
                list[i] = obj ?? new JSONObject();
            }
            else
            {
                AddField(name, obj);
            }
        }

        public void SetField(string name, string value)
        {
            SetField(name, CreateStringObject(value));
        }

        public void SetField(string name, bool value)
        {
            SetField(name, new JSONObject(value));
        }

        public void SetField(string name, int value)
        {
            SetField(name, new JSONObject(value));
        }

        public void SetField(string name, long value)
        {
            SetField(name, new JSONObject(value));
        }

        public void SetField(string name, float value)
        {
            SetField(name, new JSONObject(value));
        }

        public void SetField(string name, double value)
        {
            SetField(name, new JSONObject(value));
        }

        public void RemoveField(string name)
        {
            int i = IndexOfKey(name);
            if (i >= 0)
            {
                keys.RemoveAt(i);
                list.RemoveAt(i);
            }
        }

        /// <summary>Appends to an ARRAY (a NULL node becomes an ARRAY first).</summary>
        public void Add(JSONObject obj)
        {
            EnsureArray();
            list.Add(obj ?? new JSONObject());
        }

        public void Add(string value)
        {
            Add(CreateStringObject(value));
        }

        public void Add(bool value)
        {
            Add(new JSONObject(value));
        }

        public void Add(int value)
        {
            Add(new JSONObject(value));
        }

        public void Add(long value)
        {
            Add(new JSONObject(value));
        }

        public void Add(float value)
        {
            Add(new JSONObject(value));
        }

        public void Add(double value)
        {
            Add(new JSONObject(value));
        }

        public void Clear()
        {
            if (list != null) list.Clear();
            if (keys != null) keys.Clear();
        }

        public IEnumerator<JSONObject> GetEnumerator()
        {
            if (list == null) yield break;
            for (int i = 0; i < list.Count; i++)
            {
                yield return list[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Flat OBJECT → key/text map: strings as their text, numbers and bools as printed,
        /// null as null; nested containers as their compact JSON text.
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (type != Type.OBJECT || keys == null) return result;
            for (int i = 0; i < keys.Count; i++)
            {
                JSONObject v = list[i];
                string text;
                switch (v.type)
                {
                    case Type.STRING:
                        text = v._string;
                        break;
                    case Type.NULL:
                        text = null;
                        break;
                    default:
                        text = v.Print(false);
                        break;
                }
                result[keys[i]] = text;
            }
            return result;
        }

        // ------------------------------------------------------------------ parsing (Newtonsoft)

        /// <summary>Parses JSON text; false (with a message) when the text is not JSON.</summary>
        public static bool TryParse(string json, out JSONObject result, out string error)
        {
            result = null;
            error = null;
            try
            {
                using (StringReader sr = new StringReader(json))
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    reader.MaxDepth = null;
                    if (!ReadSkippingComments(reader))
                    {
                        error = "empty text";
                        return false;
                    }
                    result = ReadValue(reader);
                    // Anything but comments after the value is an error.
                    while (reader.Read())
                    {
                        if (reader.TokenType != JsonToken.Comment)
                        {
                            error = "unexpected " + reader.TokenType + " after the value (line " + reader.LineNumber + ")";
                            result = null;
                            return false;
                        }
                    }
                    return true;
                }
            }
            catch (JsonException e)
            {
                error = e.Message;
                result = null;
                return false;
            }
        }

        private static bool ReadSkippingComments(JsonTextReader reader)
        {
            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.Comment) return true;
            }
            return false;
        }

        private static JSONObject ReadValue(JsonTextReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                {
                    JSONObject o = new JSONObject(Type.OBJECT);
                    while (true)
                    {
                        if (!ReadSkippingComments(reader)) throw new JsonReaderException("unterminated object");
                        if (reader.TokenType == JsonToken.EndObject) break;
                        if (reader.TokenType != JsonToken.PropertyName) throw new JsonReaderException("expected a field name (line " + reader.LineNumber + ")");
                        string name = (string)reader.Value;
                        if (!ReadSkippingComments(reader)) throw new JsonReaderException("unterminated object");
                        o.keys.Add(name);
                        o.list.Add(ReadValue(reader));
                    }
                    return o;
                }
                case JsonToken.StartArray:
                {
                    JSONObject a = new JSONObject(Type.ARRAY);
                    while (true)
                    {
                        if (!ReadSkippingComments(reader)) throw new JsonReaderException("unterminated array");
                        if (reader.TokenType == JsonToken.EndArray) break;
                        a.list.Add(ReadValue(reader));
                    }
                    return a;
                }
                case JsonToken.String:
                    return CreateStringObject(Convert.ToString(reader.Value, CultureInfo.InvariantCulture));
                case JsonToken.Integer:
                {
                    object v = reader.Value;
                    if (v is long) return new JSONObject((long)v);
                    if (v is int) return new JSONObject((long)(int)v);
                    // Beyond long (BigInteger): keep as a double.
                    double d;
                    if (double.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        return new JSONObject(d);
                    return new JSONObject(0L);
                }
                case JsonToken.Float:
                {
                    object v = reader.Value;
                    double d = v is double ? (double)v : Convert.ToDouble(v, CultureInfo.InvariantCulture);
                    return new JSONObject(d);
                }
                case JsonToken.Boolean:
                    return new JSONObject((bool)reader.Value);
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return new JSONObject();
                default:
                    throw new JsonReaderException("unexpected " + reader.TokenType + " (line " + reader.LineNumber + ")");
            }
        }

        // ------------------------------------------------------------------ printing (Newtonsoft)

        /// <summary>The JSON text; pretty = indented, one field per line.</summary>
        public string Print(bool pretty = false)
        {
            StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
            using (JsonTextWriter writer = NewWriter(sw, pretty))
            {
                foreach (bool unused in Write(writer, this, int.MaxValue))
                {
                }
            }
            return sw.ToString();
        }

        /// <summary>
        /// Prints in slices: each step writes part of the tree and yields; once enumerated to the
        /// end, the last Current is the whole text (earlier steps yield null).
        /// </summary>
        public IEnumerable<string> PrintAsync(bool pretty = false)
        {
            StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
            JsonTextWriter writer = NewWriter(sw, pretty);
            foreach (bool unused in Write(writer, this, 2000))
            {
                yield return null;
            }
            writer.Flush();
            writer.Close();
            yield return sw.ToString();
        }

        public override string ToString()
        {
            return Print(false);
        }

        public string ToString(bool pretty)
        {
            return Print(pretty);
        }

        private static JsonTextWriter NewWriter(TextWriter tw, bool pretty)
        {
            JsonTextWriter writer = new JsonTextWriter(tw);
            writer.Formatting = pretty ? Formatting.Indented : Formatting.None;
            writer.Indentation = 1;
            writer.IndentChar = '\t';
            writer.FloatFormatHandling = FloatFormatHandling.String;
            writer.Culture = CultureInfo.InvariantCulture;
            return writer;
        }

        // Writes the tree depth-first without recursion; yields after every sliceSize nodes.
        private static IEnumerable<bool> Write(JsonTextWriter writer, JSONObject root, int sliceSize)
        {
            Stack<KeyValuePair<JSONObject, int>> stack = new Stack<KeyValuePair<JSONObject, int>>();
            int written = 0;
            WriteNode(writer, root, stack);
            while (stack.Count > 0)
            {
                KeyValuePair<JSONObject, int> top = stack.Pop();
                JSONObject node = top.Key;
                int index = top.Value;
                int n = node.list == null ? 0 : node.list.Count;
                if (index >= n)
                {
                    if (node.type == Type.OBJECT) writer.WriteEndObject();
                    else writer.WriteEndArray();
                    continue;
                }
                stack.Push(new KeyValuePair<JSONObject, int>(node, index + 1));
                if (node.type == Type.OBJECT)
                {
                    writer.WritePropertyName(node.keys[index] ?? "");
                }
                WriteNode(writer, node.list[index], stack);
                written++;
                if (written % sliceSize == 0)
                {
                    yield return true;
                }
            }
            writer.Flush();
        }

        // Writes a leaf, or opens a container and pushes it for its children.
        private static void WriteNode(JsonTextWriter writer, JSONObject node, Stack<KeyValuePair<JSONObject, int>> stack)
        {
            if (node == null)
            {
                writer.WriteNull();
                return;
            }
            switch (node.type)
            {
                case Type.OBJECT:
                    writer.WriteStartObject();
                    stack.Push(new KeyValuePair<JSONObject, int>(node, 0));
                    break;
                case Type.ARRAY:
                    writer.WriteStartArray();
                    stack.Push(new KeyValuePair<JSONObject, int>(node, 0));
                    break;
                case Type.STRING:
                    writer.WriteValue(node._string);
                    break;
                case Type.NUMBER:
                    if (node._kind == NumberKind.Integer) writer.WriteValue(node._long);
                    else if (node._kind == NumberKind.Float) writer.WriteValue((float)node._double);
                    else writer.WriteValue(node._double);
                    break;
                case Type.BOOL:
                    writer.WriteValue(node._bool);
                    break;
                // A BAKED node is printed as null in this stub, since its text is never stored or
                // written. The JSONObject library prints a baked node's string as raw JSON
                // instead.
                default:
                    writer.WriteNull();
                    break;
            }
        }
    }
}
