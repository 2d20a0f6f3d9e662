/*
 * Builds, reads and writes JSON trees. Parse hands text to a fresh JSONParser, which builds
 * JSONClass, JSONArray and JSONData nodes by recursive descent, and ToString walks the tree
 * through the abstract Write, where NewLine adds layout only for PrettyPrint. Reading an absent
 * key or index returns a JSONLazyCreator that holds its parent. A chain like node["a"]["b"].AsInt
 * = 1 therefore creates each level on the first write. The base class supplies defaults (no
 * children, empty Value) that each node kind overrides, and its typed getters parse the string
 * Value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ZALRAZO.Utils.JSON
{
    /// <summary>
    /// Layout of the text made by <see cref="JSONNode.ToString(JSONFormat)"/>.
    /// </summary>
    public enum JSONFormat
    {
        Compact,
        /// <summary>
        /// Puts a newline and two spaces per nesting level before each member and each non-empty
        /// closing bracket, and writes " : " between key and value.
        /// </summary>
        PrettyPrint,
    }

    /// <summary>
    /// Holder of the errors raised by JSON readers (<c>JSON.VersionException</c>).
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// Thrown by readers when a file was written by a newer version of its format.
        /// </summary>
        public class VersionException : Exception
        {
            public readonly int supportedVersion;
            public readonly int foundVersion;

            /// <summary>
            /// The message shows the found version first, then the highest supported one.
            /// </summary>
            public VersionException(int supportedVersion, int foundVersion)
                : base(string.Format("Unsupported JSON version {0} (this code reads up to version {1})", foundVersion, supportedVersion))
            {
                this.supportedVersion = supportedVersion;
                this.foundVersion = foundVersion;
            }
        }
    }

    /// <summary>
    /// A JSON tree node: an object (<see cref="JSONClass"/>), an array (<see cref="JSONArray"/>) or a
    /// leaf value (<see cref="JSONData"/>). Reading a missing key gives a stand-in node that compares
    /// equal to null and reads as empty/0/false; writing through it (a value, AsInt = ..., AsObject,
    /// AsArray) creates the key in its parent.
    /// </summary>
    public abstract class JSONNode : IEnumerable
    {
        /// <summary>
        /// The invariant culture keeps the decimal point as '.' whatever the machine's locale, so
        /// 1.5 is written and read as "1.5", never "1,5".
        /// </summary>
        internal static readonly CultureInfo culture = CultureInfo.InvariantCulture;

        #region tree
        public virtual JSONNode this[int index]
        {
            get { return null; }
            set { }
        }

        public virtual JSONNode this[string key]
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Text of a leaf. The base returns empty and ignores writes, so objects and arrays read as
        /// empty text, 0 and false.
        /// </summary>
        internal virtual string Value
        {
            get { return string.Empty; }
            set { }
        }

        public virtual int count { get { return 0; } }

        /// <summary>
        /// True for a key read but never written: such a node compares equal to null.
        /// </summary>
        internal virtual bool isMissing { get { return false; } }

        /// <summary>
        /// The base ignores adds, so adding to a leaf does nothing.
        /// </summary>
        public virtual void Add(string key, JSONNode item) { }

        public void Add(JSONNode item)
        {
            Add(null, item);
        }

        public virtual bool HasChild(string key) { return false; }

        public virtual IEnumerable<JSONNode> Childs { get { yield break; } }

        public virtual IEnumerator GetEnumerator() { yield break; }
        #endregion

        #region typed access
        public virtual int AsInt
        {
            // The (int) cast keeps only the low 32 bits in the default unchecked context, e.g.
            // 4294967297 reads as 1.
            get { return (int)AsLong; }
            set { Value = value.ToString(culture); }
        }

        public virtual uint AsUint
        {
            get { return (uint)AsLong; }
            set { Value = value.ToString(culture); }
        }

        public virtual long AsLong
        {
            get
            {
                long l;
                // The integer parse comes first so large longs keep full precision; if it fails,
                // the double path runs. "1e3" then reads as 1000, "2.7" truncates to 2, and "abc"
                // gives 0.
                if (long.TryParse(Value, NumberStyles.Integer, culture, out l))
                    return l;
                return (long)ToDouble();
            }
            set { Value = value.ToString(culture); }
        }

        public virtual float AsFloat
        {
            get { return (float)ToDouble(); }
            // "R" gives text that parses back to the same float.
            set { Value = value.ToString("R", culture); }
        }

        double ToDouble()
        {
            double d;
            // Fails on null or empty Value as well, so null leaves and containers read as 0.
            if (double.TryParse(Value, NumberStyles.Float, culture, out d))
                return d;
            return 0.0;
        }

        public virtual bool AsBool
        {
            get
            {
                bool b;
                // bool.TryParse accepts "true" or "false" in any case. Otherwise a non-zero number
                // is true: "1" gives true, while "0" and "yes" give false.
                if (bool.TryParse(Value, out b))
                    return b;
                return ToDouble() != 0.0;
            }
            set { Value = value ? "true" : "false"; }
        }

        public virtual string AsString
        {
            get { return Value; }
        }

        public virtual JSONClass AsObject { get { return this as JSONClass; } }

        public virtual JSONArray AsArray { get { return this as JSONArray; } }

        /// <summary>
        /// The value as an int, or <paramref name="defaultValue"/> when missing or not a number.
        /// </summary>
        public virtual int GetInt(int defaultValue)
        {
            double d;
            if (double.TryParse(Value, NumberStyles.Float, culture, out d))
                return (int)d;
            return defaultValue;
        }
        #endregion

        #region conversions and comparison
        /// <summary>
        /// Makes a quoted string leaf, so node["n"] = "5" is written as "5" with quotes, not as a
        /// number.
        /// </summary>
        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s);
        }

        public static implicit operator string(JSONNode d)
        {
            return (d == null) ? null : d.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && !ReferenceEquals(a, null) && a.isMissing)
                return true;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region text
        public override string ToString()
        {
            return ToString(JSONFormat.Compact);
        }

        public string ToString(JSONFormat format)
        {
            StringBuilder sb = new StringBuilder();
            Write(sb, format, 0);
            return sb.ToString();
        }

        /// <summary>
        /// Pretty-printed text, each line after the first starting with <paramref name="prefix"/>.
        /// </summary>
        public string ToString(string prefix)
        {
            // Only layout newlines are affected, since WriteString escapes newlines inside
            // strings; with prefix "  " every nested line gains two more spaces.
            return ToString(JSONFormat.PrettyPrint).Replace("\n", "\n" + prefix);
        }

        internal abstract void Write(StringBuilder sb, JSONFormat format, int indent);

        internal static void NewLine(StringBuilder sb, JSONFormat format, int indent)
        {
            // Compact appends nothing, so objects and arrays come out with no whitespace at all.
            if (format == JSONFormat.PrettyPrint)
            {
                sb.Append('\n');
                sb.Append(' ', indent * 2);
            }
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
        #endregion

        /// <summary>
        /// Parses JSON text. Returns null for null, empty or blank text; throws
        /// <see cref="FormatException"/> on malformed text.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            // Blank text gives null rather than an empty node, so callers must check the result
            // before indexing it.
            if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
                return null;
            return new JSONParser(text).ParseDocument();
        }
    }

    /// <summary>
    /// A JSON object: keys in insertion order.
    /// </summary>
    public class JSONClass : JSONNode
    {
        /// <summary>
        /// A list rather than a dictionary keeps insertion order for writing; key lookup is
        /// therefore a linear scan.
        /// </summary>
        readonly List<KeyValuePair<string, JSONNode>> _items = new List<KeyValuePair<string, JSONNode>>();

        /// <summary>
        /// String == compares ordinally and case-sensitively, so "Key" and "key" are different
        /// entries.
        /// </summary>
        int IndexOf(string key)
        {
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].Key == key)
                    return i;
            return -1;
        }

        public override JSONNode this[string key]
        {
            get
            {
                int i = IndexOf(key);
                return i >= 0 ? _items[i].Value : new JSONLazyCreator(this, key);
            }
            // Goes through Add, so a replaced key keeps its original position.
            set { Add(key, value); }
        }

        public override int count { get { return _items.Count; } }

        /// <summary>
        /// Sets <paramref name="key"/> (replacing its value if present); a null key appends under a
        /// new unique key.
        /// </summary>
        public override void Add(string key, JSONNode item)
        {
            if (item == null)
                item = new JSONData(null);
            if (key == null)
                key = Guid.NewGuid().ToString();
            int i = IndexOf(key);
            if (i >= 0)
                _items[i] = new KeyValuePair<string, JSONNode>(key, item);
            else
                _items.Add(new KeyValuePair<string, JSONNode>(key, item));
        }

        public override bool HasChild(string key)
        {
            return IndexOf(key) >= 0;
        }

        public override IEnumerable<JSONNode> Childs
        {
            get
            {
                // Enumerates a snapshot, so callers may add or replace entries while looping
                // without an InvalidOperationException.
                foreach (var item in _items.ToArray())
                    yield return item.Value;
            }
        }

        /// <summary>
        /// Enumerates the KeyValuePair&lt;string, JSONNode&gt; entries.
        /// </summary>
        public override IEnumerator GetEnumerator()
        {
            // Yields key/value pairs, not nodes, so a foreach over an object gets pairs, while
            // Childs gives only the values.
            foreach (var item in _items.ToArray())
                yield return item;
        }

        internal override void Write(StringBuilder sb, JSONFormat format, int indent)
        {
            sb.Append('{');
            // For keys a=1 and b="x", Compact gives {"a":1,"b":"x"}; an empty object writes {}
            // with no newline in either format.
            for (int i = 0; i < _items.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                NewLine(sb, format, indent + 1);
                WriteString(sb, _items[i].Key);
                sb.Append(format == JSONFormat.PrettyPrint ? " : " : ":");
                _items[i].Value.Write(sb, format, indent + 1);
            }
            if (_items.Count > 0)
                NewLine(sb, format, indent);
            sb.Append('}');
        }
    }

    /// <summary>
    /// A JSON array. Reading it by a string key gives a stand-in that appends to the array when
    /// written through (e.g. <c>array["item"].AsObject</c> appends a new object).
    /// </summary>
    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> _items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return (index < 0 || index >= _items.Count) ? new JSONLazyCreator(this) : _items[index]; }
            set
            {
                if (value == null)
                    value = new JSONData(null);
                // An out-of-range index appends in the same way.
                if (index < 0 || index >= _items.Count)
                    _items.Add(value);
                else
                    _items[index] = value;
            }
        }

        public override JSONNode this[string key]
        {
            get { return new JSONLazyCreator(this); }
            set { Add(value); }
        }

        public override int count { get { return _items.Count; } }

        public override void Add(string key, JSONNode item)
        {
            _items.Add(item ?? new JSONData(null));
        }

        public override IEnumerable<JSONNode> Childs
        {
            get
            {
                foreach (JSONNode n in _items.ToArray())
                    yield return n;
            }
        }

        public override IEnumerator GetEnumerator()
        {
            foreach (JSONNode n in _items.ToArray())
                yield return n;
        }

        internal override void Write(StringBuilder sb, JSONFormat format, int indent)
        {
            sb.Append('[');
            for (int i = 0; i < _items.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                NewLine(sb, format, indent + 1);
                _items[i].Write(sb, format, indent + 1);
            }
            if (_items.Count > 0)
                NewLine(sb, format, indent);
            sb.Append(']');
        }
    }

    /// <summary>
    /// A leaf: string, number, boolean or null. Numbers and booleans set through the typed
    /// setters are written without quotes.
    /// </summary>
    public class JSONData : JSONNode
    {
        string _value;
        /// <summary>
        /// True when _value is written raw, without quotes: numbers and true/false set through the
        /// typed setters or read by the parser.
        /// </summary>
        bool _literal;

        /// <summary>
        /// Makes a quoted string leaf; a null value makes a JSON null.
        /// </summary>
        public JSONData(string value)
        {
            _value = value;
        }

        internal JSONData(string value, bool literal)
        {
            _value = value;
            _literal = literal;
        }

        internal override string Value
        {
            get { return _value; }
            // Writing Value clears the literal flag, so Value = "5" is written as the quoted
            // string "5".
            set { _value = value; _literal = false; }
        }

        /// <summary>
        /// These override only the setters; the getters are inherited and parse Value as the base
        /// does.
        /// </summary>
        public override int AsInt { set { SetLiteral(value.ToString(culture)); } }
        public override uint AsUint { set { SetLiteral(value.ToString(culture)); } }
        public override long AsLong { set { SetLiteral(value.ToString(culture)); } }
        public override float AsFloat
        {
            set
            {
                // JSON has no NaN/Infinity: those are written as strings so they read back.
                if (float.IsNaN(value) || float.IsInfinity(value))
                    Value = value.ToString(culture);
                else
                    SetLiteral(value.ToString("R", culture));
            }
        }
        public override bool AsBool { set { SetLiteral(value ? "true" : "false"); } }

        void SetLiteral(string s)
        {
            _value = s;
            _literal = true;
        }

        internal override void Write(StringBuilder sb, JSONFormat format, int indent)
        {
            if (_value == null)
                sb.Append("null");
            else if (_literal)
                sb.Append(_value);
            else
                WriteString(sb, _value);
        }
    }

    /// <summary>
    /// What a missing key reads as. It holds its parent and key; the first write through it
    /// attaches a real node there, and later reads and writes through it go to that node.
    /// </summary>
    internal class JSONLazyCreator : JSONNode
    {
        readonly JSONNode _parent;
        readonly string _key;
        JSONNode _created;

        public JSONLazyCreator(JSONNode parent)
        {
            _parent = parent;
            _key = null;
        }

        public JSONLazyCreator(JSONNode parent, string key)
        {
            _parent = parent;
            _key = key;
        }

        /// <summary>
        /// The first call attaches node to the parent and records it, and later calls of the same
        /// kind return the recorded node. If the recorded node is of another kind, the new node
        /// replaces it and is added again: under a key it replaces the entry, under an array it
        /// appends one more element.
        /// </summary>
        T Set<T>(T node) where T : JSONNode
        {
            T created = _created as T;
            if (created != null)
                return created;
            _created = node;
            _parent.Add(_key, node);
            return node;
        }

        JSONData Leaf()
        {
            return Set(new JSONData(null));
        }

        public override JSONNode this[int index]
        {
            get { return _created != null ? _created[index] : new JSONLazyCreator(this); }
            set { Set(new JSONArray())[index] = value; }
        }

        public override JSONNode this[string key]
        {
            get { return _created != null ? _created[key] : new JSONLazyCreator(this, key); }
            set { Set(new JSONClass())[key] = value; }
        }

        public override int count { get { return _created != null ? _created.count : 0; } }

        internal override bool isMissing { get { return _created == null; } }

        public override bool HasChild(string key) { return _created != null && _created.HasChild(key); }

        public override void Add(string key, JSONNode item)
        {
            if (key == null)
                Set(new JSONArray()).Add(item);
            else
                Set(new JSONClass()).Add(key, item);
        }

        public override IEnumerable<JSONNode> Childs { get { return _created != null ? _created.Childs : base.Childs; } }

        public override IEnumerator GetEnumerator() { return _created != null ? _created.GetEnumerator() : base.GetEnumerator(); }

        internal override string Value
        {
            get { return _created != null ? _created.Value : string.Empty; }
            set { Leaf().Value = value; }
        }

        public override int AsInt { get { return _created != null ? _created.AsInt : 0; } set { Leaf().AsInt = value; } }
        public override uint AsUint { get { return _created != null ? _created.AsUint : 0; } set { Leaf().AsUint = value; } }
        public override long AsLong { get { return _created != null ? _created.AsLong : 0; } set { Leaf().AsLong = value; } }
        public override float AsFloat { get { return _created != null ? _created.AsFloat : 0f; } set { Leaf().AsFloat = value; } }
        public override bool AsBool { get { return _created != null && _created.AsBool; } set { Leaf().AsBool = value; } }

        public override JSONClass AsObject { get { return Set(new JSONClass()); } }

        public override JSONArray AsArray { get { return Set(new JSONArray()); } }

        public override int GetInt(int defaultValue) { return _created != null ? _created.GetInt(defaultValue) : defaultValue; }

        internal override void Write(StringBuilder sb, JSONFormat format, int indent)
        {
            if (_created != null)
                _created.Write(sb, format, indent);
            else
                sb.Append("null");
        }
    }

    /// <summary>
    /// Reads JSON text into nodes. Numbers, true and false become unquoted leaves, null a null leaf.
    /// </summary>
    internal class JSONParser
    {
        readonly string _text;
        /// <summary>
        /// Index of the next unread character; each parse step advances it past what it consumed.
        /// </summary>
        int _pos;

        public JSONParser(string text)
        {
            _text = text;
        }

        public JSONNode ParseDocument()
        {
            JSONNode node = ParseValue();
            SkipWhite();
            // Trailing whitespace is allowed, but "1 2" throws here after reading the 1.
            if (_pos < _text.Length)
                throw Error("unexpected text after the end");
            return node;
        }

        FormatException Error(string what)
        {
            return new FormatException(string.Format("JSON parse error at {0}: {1}", _pos, what));
        }

        void SkipWhite()
        {
            // Also skips the byte-order-mark character, anywhere between tokens.
            while (_pos < _text.Length && (char.IsWhiteSpace(_text[_pos]) || _text[_pos] == '\uFEFF'))
                _pos++;
        }

        char Peek()
        {
            // Skips whitespace first but does not consume the returned character; callers advance
            // _pos themselves.
            SkipWhite();
            if (_pos >= _text.Length)
                throw Error("unexpected end");
            return _text[_pos];
        }

        void Expect(char c)
        {
            if (Peek() != c)
                throw Error("'" + c + "' expected");
            _pos++;
        }

        JSONNode ParseValue()
        {
            char c = Peek();
            switch (c)
            {
                case '{': return ParseObject();
                case '[': return ParseArray();
                case '"':
                // Single-quoted strings are accepted as well; anything else is read as a bare
                // literal.
                case '\'': return new JSONData(ParseString());
                default: return ParseLiteral();
            }
        }

        JSONClass ParseObject()
        {
            JSONClass node = new JSONClass();
            Expect('{');
            if (Peek() == '}')
            {
                _pos++;
                return node;
            }
            while (true)
            {
                char c = Peek();
                // Keys may be unquoted bare words, so {a:1} is read as key "a".
                string key = (c == '"' || c == '\'') ? ParseString() : ParseBareWord();
                Expect(':');
                // A repeated key replaces the earlier value through Add, keeping the first
                // position.
                node.Add(key, ParseValue());
                c = Peek();
                // The separator is consumed before it is checked. With {"a":1,} the next pass
                // reads "}" as a bare word of length 0 and throws "value expected".
                _pos++;
                if (c == '}')
                    return node;
                if (c != ',')
                    throw Error("',' or '}' expected");
            }
        }

        JSONArray ParseArray()
        {
            JSONArray node = new JSONArray();
            Expect('[');
            if (Peek() == ']')
            {
                _pos++;
                return node;
            }
            while (true)
            {
                // [1,] fails the same way: ParseValue reaches ']' and the empty bare word throws.
                node.Add(ParseValue());
                char c = Peek();
                _pos++;
                if (c == ']')
                    return node;
                if (c != ',')
                    throw Error("',' or ']' expected");
            }
        }

        string ParseString()
        {
            // The closing quote must match the opening one, so a double-quoted string may hold '
            // unescaped and the other way round.
            char quote = _text[_pos++];
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                if (_pos >= _text.Length)
                    throw Error("unterminated string");
                char c = _text[_pos++];
                if (c == quote)
                    return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (_pos >= _text.Length)
                    throw Error("unterminated string");
                c = _text[_pos++];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (_pos + 4 > _text.Length)
                            throw Error("bad \\u escape");
                        // A non-hex digit throws FormatException from int.Parse without the
                        // position text; a surrogate pair arrives as two escapes and is appended
                        // as two chars.
                        sb.Append((char)int.Parse(_text.Substring(_pos, 4), NumberStyles.AllowHexSpecifier));
                        _pos += 4;
                        break;
                    // The character after the backslash is kept as it is, which covers \", \\ and
                    // \/ and turns an unknown escape such as \x into x.
                    default: sb.Append(c); break;
                }
            }
        }

        string ParseBareWord()
        {
            int start = _pos;
            // Stops before , : ] } or whitespace; '{' and '[' do not end a word.
            while (_pos < _text.Length && ",:]}".IndexOf(_text[_pos]) < 0 && !char.IsWhiteSpace(_text[_pos]))
                _pos++;
            if (_pos == start)
                throw Error("value expected");
            return _text.Substring(start, _pos - start);
        }

        JSONNode ParseLiteral()
        {
            string word = ParseBareWord();
            if (word == "null")
                return new JSONData(null);
            if (word == "true" || word == "false")
                return new JSONData(word, true);
            double d;
            // The original text is kept as a raw literal, so 1.50 is written back as 1.50;
            // NumberStyles.Float also lets in forms such as +1 or .5.
            if (double.TryParse(word, NumberStyles.Float, JSONNode.culture, out d))
                return new JSONData(word, true);
            throw Error("unknown value '" + word + "'");
        }
    }
}
