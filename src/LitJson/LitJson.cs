/*
 * Builds and edits an in-memory JSON tree: JSONArray keeps ordered children in a list, JSONClass
 * keeps named children in a dictionary, and JSONData holds one leaf value as text. All three
 * override JSONNode members, so callers index, add, remove and enumerate any node the same way.
 * Where a class supports it, a missing position or key gives a JSONLazyCreator instead of an
 * exception. Each node renders itself as JSON text recursively, either compact or indented by a
 * growing prefix. Each node also writes a tagged binary form, where containers emit a tag, a count
 * and then their children.
 */
namespace LitJson {
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System;

    public class JSONArray : JSONNode, System.Collections.IEnumerable {
        private List<JSONNode> m_List = new List<JSONNode>();
        public override JSONNode this[int aIndex] {
            get {
                // Any index outside 0..Count-1, negatives included, gives a new JSONLazyCreator
                // bound to this array instead of throwing, and the list is left unchanged by the
                // read.
                if (aIndex < 0 || aIndex >= m_List.Count)
                    return new JSONLazyCreator(this);
                return m_List[aIndex];
            }
            set {
                // An out-of-range index appends instead of failing, so with two elements both
                // arr[5] = x and arr[-1] = x put x at position 2; only an existing position is
                // overwritten.
                if (aIndex < 0 || aIndex >= m_List.Count)
                    m_List.Add(value);
                else
                    m_List[aIndex] = value;
            }
        } // End of this int 

        /// <summary>
        /// The key is ignored: reading always gives a new JSONLazyCreator and writing appends, so
        /// object-style code can still feed values into an array.
        /// </summary>
        public override JSONNode this[string aKey] {
            get { return new JSONLazyCreator(this); }
            set { m_List.Add(value); }
        } // End of this string 


        public override int Count {
            get { return m_List.Count; }
        } // End of Count 


        public override void Add(string aKey, JSONNode aItem) {
            m_List.Add(aItem);
        } // End of Add 


        public override JSONNode Remove(int aIndex) {
            if (aIndex < 0 || aIndex >= m_List.Count)
                return null;
            JSONNode tmp = m_List[aIndex];
            m_List.RemoveAt(aIndex);
            return tmp;
        } // End of Remove 


        public override JSONNode Remove(JSONNode aNode) {
            m_List.Remove(aNode);
            return aNode;
        } // End of Remove 


        public override IEnumerable<JSONNode> Childs {
            get {
                foreach (JSONNode N in m_List)
                    yield return N;
            }
        } // End of Childs 


        public System.Collections.IEnumerator GetEnumerator() {
            foreach (JSONNode N in m_List)
                yield return N;
        }

        /// <summary>
        /// The separator is added once tmp grows past the opening "[ ", so two leaf children render
        /// as [ "1", "2" ] with no trailing comma.
        /// </summary>
        public override string ToString() {
            string tmp = "[ ";
            foreach (JSONNode N in m_List) {
                if (tmp.Length > 2)
                    tmp += ", ";
                tmp += N.ToString();
            }
            tmp += " ]";
            return tmp;
        } // End of ToString 


        /// <summary>
        /// Each child starts a new line at aPrefix plus three spaces and renders with that longer
        /// prefix, so indentation grows three spaces per level; the comma ends the previous child's
        /// line.
        /// </summary>
        public override string ToString(string aPrefix) {
            string tmp = "[ ";
            foreach (JSONNode N in m_List) {
                if (tmp.Length > 3)
                    tmp += ", ";
                tmp += "\n" + aPrefix + "   ";
                tmp += N.ToString(aPrefix + "   ");
            }
            tmp += "\n" + aPrefix + "]";
            return tmp;
        } // End of ToString 


        /// <summary>
        /// Layout is the Array tag byte, the child count as a four-byte int, then each child's own
        /// serialized form in list order, so a reader knows how many children follow.
        /// </summary>
        public override void Serialize(BinaryWriter aWriter) {
            aWriter.Write((byte)JSONBinaryTag.Array);
            aWriter.Write(m_List.Count);
            for (int i = 0; i < m_List.Count; i++)
                m_List[i].Serialize(aWriter);
        } // End of Serialize 


    } // End of JSONArray 


    public class JSONClass : JSONNode, System.Collections.IEnumerable {
        private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

        public override JSONNode this[string aKey] {
            get {
                if (m_Dict.ContainsKey(aKey))
                    return m_Dict[aKey];
                else
                    return new JSONLazyCreator(this, aKey);
            }
            set {
                if (m_Dict.ContainsKey(aKey))
                    m_Dict[aKey] = value;
                else
                    m_Dict.Add(aKey, value);
            }
        } // End of this[] 

        /// <summary>
        /// Here an index means a position in dictionary enumeration order, found by ElementAt
        /// walking the entries; an out-of-range read gives null, unlike the array, and an
        /// out-of-range write is ignored.
        /// </summary>
        public override JSONNode this[int aIndex] {
            get {
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                    return null;
                return m_Dict.ElementAt(aIndex).Value;
            }
            set {
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                    return;
                string key = m_Dict.ElementAt(aIndex).Key;
                m_Dict[key] = value;
            }
        } // End of this 


        public override int Count {
            get { return m_Dict.Count; }
        } // End of Count 


        /// <summary>
        /// A null or empty key stores the item under a new Guid string, so it gets its own entry; a
        /// repeated key overwrites its old value.
        /// </summary>
        public override void Add(string aKey, JSONNode aItem) {
            if (!string.IsNullOrEmpty(aKey))
                if (m_Dict.ContainsKey(aKey))
                    m_Dict[aKey] = aItem;
                else
                    m_Dict.Add(aKey, aItem);
            else
                m_Dict.Add(Guid.NewGuid().ToString(), aItem);
        } // End of Add 


        public override JSONNode Remove(string aKey) {
            if (!m_Dict.ContainsKey(aKey))
                return null;
            JSONNode tmp = m_Dict[aKey];
            m_Dict.Remove(aKey);
            return tmp;
        } // End of Remove 


        public override JSONNode Remove(int aIndex) {
            if (aIndex < 0 || aIndex >= m_Dict.Count)
                return null;
            var item = m_Dict.ElementAt(aIndex);
            m_Dict.Remove(item.Key);
            return item.Value;
        } // End of Remove 


        /// <summary>
        /// First throws when no value compares == to aNode, and the catch turns that into a null
        /// result; otherwise the first matching entry is removed.
        /// </summary>
        public override JSONNode Remove(JSONNode aNode) {
            try {
                var item = m_Dict.Where(k => k.Value == aNode).First();
                m_Dict.Remove(item.Key);
                return aNode;
            } catch {
                return null;
            }
        } // End of Remove 

        public override IEnumerable<JSONNode> Childs {
            get {
                foreach (KeyValuePair<string, JSONNode> N in m_Dict)
                    yield return N.Value;
            }
        } // End of Childs 


        public System.Collections.IEnumerator GetEnumerator() {
            foreach (KeyValuePair<string, JSONNode> N in m_Dict)
                yield return N;
        }

        public override string ToString() {
            string tmp = "{";
            foreach (KeyValuePair<string, JSONNode> N in m_Dict) {
                if (tmp.Length > 2)
                    tmp += ", ";
                tmp += "\"" + JSONNode.Escape(N.Key) + "\":" + N.Value.ToString();
            }
            tmp += "}";
            return tmp;
        } // End of ToString 


        public override string ToString(string aPrefix) {
            string tmp = "{ ";
            foreach (KeyValuePair<string, JSONNode> N in m_Dict) {
                if (tmp.Length > 3)
                    tmp += ", ";
                tmp += "\n" + aPrefix + "   ";
                tmp += "\"" + JSONNode.Escape(N.Key) + "\" : " + N.Value.ToString(aPrefix + "   ");
            }
            tmp += "\n" + aPrefix + "}";
            return tmp;
        } // End of ToString 


        public override void Serialize(BinaryWriter aWriter) {
            aWriter.Write((byte)JSONBinaryTag.Class);
            aWriter.Write(m_Dict.Count);
            foreach (string K in m_Dict.Keys) {
                aWriter.Write(K);
                m_Dict[K].Serialize(aWriter);
            }
        } // End of Serialize 


    } // End of JSONClass 


    public class JSONData : JSONNode {
        private string m_Data;

        public JSONData(string aData) {
            m_Data = aData;
        } // End of Value 

        /// <summary>
        /// The base class cannot reach the private field, so the As* setters used by these
        /// constructors store their text through the overridden Value.
        /// </summary>
        public JSONData(float aData) {
            AsFloat = aData;
        } // End of Value 


        public JSONData(double aData) {
            AsDouble = aData;
        } // End of Value 


        public JSONData(bool aData) {
            AsBool = aData;
        } // End of Value 


        public JSONData(int aData) {
            AsInt = aData;
        } // End of Value 


        public override string Value {
            get { return m_Data; }
            set { m_Data = value; }
        } // End of Value 


        public override string ToString() {
            return ToString("");
        } // End of ToString 


        /// <summary>
        /// The text is always quoted, so numbers and booleans come out as JSON strings, and a leaf
        /// has no use for aPrefix.
        /// </summary>
        public override string ToString(string aPrefix) {
            return "\"" + JSONNode.Escape(m_Data) + "\"";
        } // End of ToString 


        /// <summary>
        /// The binary type is chosen by round trip. The value is read with each As* getter, written
        /// back into a scratch node, and the scratch text is compared with the stored text. The
        /// first of int, float, double and bool that reproduces it exactly is written with its tag.
        /// If none does, the raw string is written under the Value tag.
        /// </summary>
        public override void Serialize(System.IO.BinaryWriter aWriter) {
            var tmp = new JSONData("");

            tmp.AsInt = AsInt;
            if (tmp.m_Data == m_Data) {
                aWriter.Write((byte)JSONBinaryTag.IntValue);
                aWriter.Write(AsInt);
                return;
            }
            tmp.AsFloat = AsFloat;
            if (tmp.m_Data == m_Data) {
                aWriter.Write((byte)JSONBinaryTag.FloatValue);
                aWriter.Write(AsFloat);
                return;
            }
            tmp.AsDouble = AsDouble;
            if (tmp.m_Data == m_Data) {
                aWriter.Write((byte)JSONBinaryTag.DoubleValue);
                aWriter.Write(AsDouble);
                return;
            }

            tmp.AsBool = AsBool;
            if (tmp.m_Data == m_Data) {
                aWriter.Write((byte)JSONBinaryTag.BoolValue);
                aWriter.Write(AsBool);
                return;
            }
            aWriter.Write((byte)JSONBinaryTag.Value);
            aWriter.Write(m_Data);
        } // End of Serialize 

    } // End of JSONData 


    public static class JSON {
        public static JSONNode Parse(string aJSON) {
            return JSONNode.Parse(aJSON);
        }
    }
}
