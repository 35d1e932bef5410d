/*
 * Represents a tree of named nodes, each with ordered name/value string properties and ordered
 * child nodes, and converts it to and from streams through IDataFormat subclasses. GetData,
 * SetData and CustomNodeFile's Save and Load first hand the stream to the format through
 * InitFileStream, because the format reads and writes only through that stored stream. Typed reads
 * go through Cache<T>, which chooses a parser for each type in its static constructor. ReadShort
 * and ReadInt expect the high byte first, the order SelreliaBinary writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.ObjectModel;
using SharpDepend.Storage;
using SharpDepend;

namespace SharpDepend.Storage {

    public class CustomNode {

        private List<Property> mProperties;
        private List<CustomNode> mNodes;

        public string Name { get; set; }
        public ReadOnlyCollection<Property> Properties { get; private set; }
        public ReadOnlyCollection<CustomNode> Nodes { get; private set; }

        public string ReadableText {
            get {
                return ToString(true);
            }
        }

        public CustomNode() {
            mProperties = new List<Property>();
            mNodes = new List<CustomNode>();
            Properties = new ReadOnlyCollection<Property>(mProperties);
            Nodes = new ReadOnlyCollection<CustomNode>(mNodes);
            Name = string.Empty;
        }
        public CustomNode(CustomNode parent)
            : this() {
            parent.mNodes.Add(this);
        }

        public void AddNode(CustomNode node) {
            mNodes.Add(node);
        }
        public void AddProperty(Property property) {
            mProperties.Add(property);
        }
        public void AddProperty(string name, string value) {
            mProperties.Add(new Property(name, value));
        }
        /// <summary>
        /// A null name is rejected here, and a null value makes the Property constructor throw. A
        /// literal null value resolves to the string overload instead and is stored as null.
        /// </summary>
        public void AddProperty(string name, object value) {
            if (name == null)
                throw new ArgumentNullException("name");
            mProperties.Add(new Property(name, value));
        }
        public void RemoveProperty(string name) {
            if (name == null)
                throw new ArgumentNullException("name");

            // Walks backwards so that RemoveAt doesn't shift entries not yet visited. Every
            // property with this name is removed, not only the first.
            for (int a = mProperties.Count - 1; a >= 0; a--) {
                if (mProperties[a].Name.Equals(name))
                    mProperties.RemoveAt(a);
            }
        }

        /// <summary>
        /// For true, the node is serialised with SimpleC2 into a memory stream. GetData rewinds the
        /// stream to 0 afterwards, so the Read here starts at the first written byte, and the bytes
        /// are decoded as UTF-8.
        /// </summary>
        public string ToString(bool output) {
            if (!output)
                return ToString();
            string result;
            using (Stream stream = new MemoryStream()) {
                GetData(new DataFormats.SimpleC2(), stream);
                byte[] values = new byte[stream.Length];
                stream.Read(values, 0, values.Length);
                result = Encoding.UTF8.GetString(values, 0, values.Length);
            }
            return result;
        }
        public T GetPropertyValue<T>(string fromProperty) {
            string value = GetPropertyValue(fromProperty);
            if (value == null)
                throw new Exception("Property '" + fromProperty + "' not found.");
            // A missing property throws here. A present value that can't be converted makes
            // GenericParse throw FormatException, in this overload and in the one taking a
            // default.
            return Storage.Cache<T>.GenericParse(value);
        }
        public T GetPropertyValue<T>(string fromProperty, T defaultValue) {
            string value = GetPropertyValue(fromProperty);
            if (value == null)
                return defaultValue;
            return Storage.Cache<T>.GenericParse(value);
        }
        public string GetPropertyValue(string fromProperty) {
            // Searching from the end means the most recently added property wins among duplicates:
            // after AddProperty("a","1") and AddProperty("a","2"), "a" returns "2". A stored null
            // value also returns null, which the generic overloads treat as missing.
            for (int a = Properties.Count - 1; a > -1; a--) {
                if (Properties[a].Name.Equals(fromProperty))
                    return Properties[a].Value;
            }
            return null;
        }
        public CustomNode Get(string searchTree) {
            string[] arr = searchTree.Split('/');
            return Get(arr);
        }
        public CustomNode Get(string[] searchTree) {
            CustomNode result = this;
            for (int a = 0; a < searchTree.Length; a++) {
                for (int c = 0; c < result.Nodes.Count; c++) {
                    // Takes the first child with a matching name, compared exactly and
                    // case-sensitively.
                    if (result.Nodes[c].Name.Equals(searchTree[a])) {
                        result = result.Nodes[c];
                        break;
                    }
                }
            }
            // The search only moves downward, so result is still this only when no segment matched
            // any child.
            if (result == this)
                return null;
            return result;
        }

        public void GetData(IDataFormat format, Stream stream) {
            // Rewinding at both ends lets the format start at the beginning and lets the caller
            // read the result from offset 0.
            stream.Position = 0;
            format.InitFileStream(stream);
            format.Save(this);
            stream.Position = 0;
        }
        public void SetData(IDataFormat format, Stream stream) {
            stream.Position = 0;
            format.InitFileStream(stream);
            // SelreliaBinary and SimpleC set the name and append properties and children to
            // whatever the node already holds, so loading into a node that already has content
            // mixes the two.
            format.Load(this);
            stream.Position = 0;
        }

        public override string ToString() {
            return Name + " - nodes: " + Nodes.Count + ", props: " + Properties.Count;
        }

        /// <summary>
        /// Copies the name and takes over newNode's child and Property objects by reference, so
        /// afterwards both nodes share the same children and Property instances.
        /// </summary>
        public void Reset(CustomNode newNode) {
            Name = newNode.Name;
            mNodes.Clear();
            mProperties.Clear();
            foreach (CustomNode n in newNode.Nodes) {
                AddNode(n);
            }
            foreach (Property p in newNode.Properties) {
                AddProperty(p);
            }
        }
    }
    public class CustomNodeFile : CustomNode {

        public IDataFormat DataFormat { get; set; }

        public CustomNodeFile() {
            DataFormat = new DataFormats.SelreliaBinary();
        }
        public CustomNodeFile(IDataFormat readWriteTechnic) {
            DataFormat = readWriteTechnic;
        }

        public void Save(Stream stream) {
            // The writer is used only for its BaseStream, which is the stream passed in.
            // InitFileStream rewinds it to 0 before the format writes.
            StreamWriter writer = new StreamWriter(stream);
            DataFormat.InitFileStream(writer.BaseStream);
            DataFormat.Save(this);
        }
        public void Load(Stream stream) {
            StreamReader reader = new StreamReader(stream);
            DataFormat.InitFileStream(reader.BaseStream);
            DataFormat.Load(this);
        }
    }
    /// <summary>
    /// Base for stream formats. InitFileStream must be called first, because every helper here
    /// works on mFile and throws NullReferenceException until it is set.
    /// </summary>
    public abstract class IDataFormat {

        protected Stream mFile;
        public abstract void Save(CustomNode headNodeToSaveFrom);
        public abstract void Load(CustomNode headNodeToLoadTo);

        public void InitFileStream(Stream filestream) {
            filestream.Position = 0;
            mFile = filestream;
        }

        public long Length() {
            return mFile.Length;
        }
        public long Position() {
            return mFile.Position;
        }
        public void Read(byte[] bytes, int offset, int length) {
            mFile.Read(bytes, offset, length);
        }
        /// <summary>
        /// Reverses the four bytes before BitConverter, so bytes 00 00 01 02 give 258 on a
        /// little-endian machine.
        /// </summary>
        public int ReadInt() {
            byte[] a = new byte[4];
            mFile.Read(a, 0, a.Length);
            byte b = a[0], c = a[1];
            a[0] = a[3];
            a[1] = a[2];
            a[3] = b;
            a[2] = c;
            return BitConverter.ToInt32(a, 0);
        }
        /// <summary>
        /// The same swap for two bytes: 01 02 reads as 258, matching putShort's high-byte-first
        /// order.
        /// </summary>
        public short ReadShort() {
            byte[] a = new byte[2];
            mFile.Read(a, 0, a.Length);
            byte b = a[0];
            a[0] = a[1];
            a[1] = b;
            return BitConverter.ToInt16(a, 0);
        }
        public byte ReadByte() {
            return (byte)mFile.ReadByte();
        }
        public void Write(byte[] bytes) {
            mFile.Write(bytes, 0, bytes.Length);
        }
    }
    public class Property {

        public string Name;
        public string Value;

        public Property(string name, string value) {
            Name = name;
            Value = value;
        }
        public Property(string name, object value) {
            Name = name;
            Value = value.ToString();
        }

        public override string ToString() {
            return Name + " = " + Value;
        }

        public T GetValue<T>() {
            return Cache<T>.GenericParse(Value);
        }

    }
    /// <summary>
    /// Per-type parser cache. The static constructor runs once for each T, so the reflection lookup
    /// for a public static TryParse(string, out T) happens only the first time that T is used.
    /// </summary>
    static class Cache<T> {
        private delegate bool TryPattern(string s, out T value);
        private static readonly TryPattern func;

        static Cache() {
            System.Reflection.MethodInfo t = typeof(T).GetMethod("TryParse", new Type[] { typeof(string), typeof(T).MakeByRefType() });
            if (t == null) {
                // Without a TryParse, string values pass through unchanged and every other type
                // fails, which GenericParse turns into FormatException.
                if (typeof(T) == typeof(string))
                    func = (string x, out T y) => { y = (T)(object)x; return true; };
                else
                    func = (string x, out T y) => { y = default(T); return false; };
            } else
                func = (TryPattern)Delegate.CreateDelegate(typeof(TryPattern), t);
        }
        public static bool TryParse(string s, out T value) {
            return func(s, out value);
        }
        private static Decimal ParseDecimal(string value) {
            Decimal result;
            // Commas become dots before an invariant-culture parse, so "1,5" and "1.5" both give
            // 1.5. Null or unparsable text gives zero instead of an error.
            if (value == null || !Decimal.TryParse(value.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out result))
                return Decimal.Zero;
            return result;
        }
        private static Double ParseFloat(string value) {
            return Utils.Math.Parse.Double(value);
        }
        public static T GenericParse(string value) {
            try {
                // The numeric types are tried first with their own parsers. Any exception is
                // swallowed and the value falls through to the TryParse delegate. For int, "12"
                // gives 12, while "1.5" fails both int.Parse and int.TryParse and ends in
                // FormatException. Types such as bool go straight to TryParse.
                if (typeof(T) == typeof(double))
                    return (T)(object)ParseFloat(value);
                if (typeof(T) == typeof(float))
                    return (T)(object)(float)ParseFloat(value);
                if (typeof(T) == typeof(decimal))
                    return (T)(object)ParseDecimal(value);
                if (typeof(T) == typeof(byte))
                    return (T)(object)byte.Parse(value);
                if (typeof(T) == typeof(sbyte))
                    return (T)(object)sbyte.Parse(value);
                if (typeof(T) == typeof(short))
                    return (T)(object)short.Parse(value);
                if (typeof(T) == typeof(ushort))
                    return (T)(object)ushort.Parse(value);
                if (typeof(T) == typeof(int))
                    return (T)(object)int.Parse(value);
                if (typeof(T) == typeof(uint))
                    return (T)(object)uint.Parse(value);
                if (typeof(T) == typeof(long))
                    return (T)(object)long.Parse(value);
                if (typeof(T) == typeof(ulong))
                    return (T)(object)ulong.Parse(value);
            } catch (Exception) { }
            T a = default(T);
            if (!TryParse(value, out a)) {
                throw new FormatException("Could not parse value '" + value + "' to type of '" + typeof(T).Name + "'");
            }
            return a;
        }
    }
}
