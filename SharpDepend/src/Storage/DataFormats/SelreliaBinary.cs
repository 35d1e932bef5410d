/*
 * Saves a CustomNode tree as compact binary and reads it back. Save first collects every node and
 * property name into stringStorage and writes them as a header table. It then writes each node
 * depth-first, parent before children, with names as two-byte indexes into that table and values
 * inline. Load rebuilds the table from the header and then restores the tree in the same order,
 * using an explicit stack instead of recursion. Multi-byte numbers are written high byte first,
 * matching IDataFormat's ReadShort.
 */
using SharpDepend.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SharpDepend.Storage.DataFormats {
    public class SelreliaBinary : IDataFormat {
        
        /// <summary>
        /// Holds each distinct string once, and its position is the index written to the file.
        /// Saving with a reused instance keeps the old entries; loading starts from an empty table.
        /// </summary>
        List<string> stringStorage = new List<string>();

        /// <summary>
        /// Linear search, so each distinct string gets one index in first-seen order. Starting from
        /// an empty table, the names "root", "a", "root" give indexes 0, 1 and 0.
        /// </summary>
        private int getString(string _string) {
            for (int a = 0; a < stringStorage.Count; a++) {
                if (stringStorage[a] == _string) {
                    return a;
                }
            }
            stringStorage.Add(_string);
            return stringStorage.Count - 1;
        }
        private string getStringFromIndex(int fromIndex) {
            return stringStorage[fromIndex];
        }
        /// <summary>
        /// Visits the node's name, then its property names, then its children depth-first. Property
        /// values are not put into the table.
        /// </summary>
        private void catchString(CustomNode node) {
            getString(node.Name);
            for (int a = 0; a < node.Properties.Count; a++) {
                getString(node.Properties[a].Name);
            }

            for (int a = 0; a < node.Nodes.Count; a++) {
                catchString(node.Nodes[a]);
            }
        }

        public override void Save(CustomNode headNodeToSaveFrom) {
            writeBinaryHeader(headNodeToSaveFrom);
            writeBinaryScope(headNodeToSaveFrom);
        }

        private void writeBinaryHeader(CustomNode node) {
            // Because every name is collected before the table is written, the later getString
            // calls in writeBinaryScope only find existing entries and never add an index that is
            // missing from the header.
            catchString(node);

            int dataLength = 0;
            dataLength += 2;

            for (int a = 0; a < stringStorage.Count; a++) {
                // One length byte per string, so a string longer than 255 UTF-8 bytes cannot be
                // stored.
                dataLength += 1;
                dataLength += Encoding.UTF8.GetByteCount(getStringFromIndex(a));
            }
            byte[] data = new byte[dataLength];
            position = 0;

            // Layout: the count as a short, then for each string one length byte followed by its
            // UTF-8 bytes. For example, the table ["root"] is 00 01 04 followed by 4 bytes, 7
            // bytes in all.
            putShort(data, (short)stringStorage.Count);

            for (int a = 0; a < stringStorage.Count; a++) {
                byte[] _string = Encoding.UTF8.GetBytes(getStringFromIndex(a));
                // The check runs after the buffer is sized but before Write, so an oversized name
                // throws without writing any of the header.
                if (_string.Length > 255)
                    throw new ArgumentException("Name is longer than 255 bytes: " + getStringFromIndex(a));
                put(data, (byte)_string.Length);
                put(data, _string);
            }
            Write(data);
        }
        /// <summary>
        /// Each node is written as its own buffer: the name index, the property count, each
        /// property's name index, length byte and value bytes, then the child count. The children
        /// follow right after it, each in the same layout.
        /// </summary>
        private void writeBinaryScope(CustomNode node) {
            int dataLength = 0;

            short nodeNameIndex = (short)getString(node.Name);
            short porpertiesCount = (short)node.Properties.Count;

            short[] propertyNameIndex = new short[porpertiesCount];
            byte[] propertyValueLengths = new byte[porpertiesCount];
            byte[][] propertyValues = new byte[porpertiesCount][];
            for (int a = 0; a < porpertiesCount; a++) {
                propertyNameIndex[a] = (short)getString(node.Properties[a].Name);
                if (node.Properties[a].Value == null) {
                    propertyValues[a] = new byte[0];
                    // 255 marks a null value, so a real value must be shorter than 255 bytes.
                    propertyValueLengths[a] = 255;
                }
                else {
                    propertyValues[a] = Encoding.UTF8.GetBytes(node.Properties[a].Value);
                    // The limit counts UTF-8 bytes, so a non-ASCII character uses up more than one
                    // of them.
                    if (propertyValues[a].Length >= 255)
                        throw new ArgumentException("Value of property " + node.Properties[a].Name + " is 255 bytes or longer.");
                    propertyValueLengths[a] = (byte)propertyValues[a].Length;
                }
            }

            short subNodesCount = (short)node.Nodes.Count;

            // string: name, properties: name,values, Nodes
            dataLength += 2; //  Length of name index
            dataLength += 2; //  Amount Of Values !without terminator!
            dataLength += 2 * propertyNameIndex.Length;
            dataLength += propertyValueLengths.Length;
            for (int a = 0; a < propertyValues.Length; a++) {
                dataLength += propertyValues[a].Length;
            }
            dataLength += 2; //  Amount Of scopes !without terminator!

            // Worked size: a node with one property "k" = "ab" and no children needs 2 + 2 + 2 + 1
            // + 2 + 2 = 11 bytes.
            byte[] data = new byte[dataLength];
            // All the put helpers share position, so it has to be reset before each new buffer is
            // filled.
            position = 0;

            putShort(data, nodeNameIndex); //  name Index!
            putShort(data, porpertiesCount); //  amount of values!
            for (int a = 0; a < porpertiesCount; a++) {
                putShort(data, propertyNameIndex[a]); //  property name index!
                put(data, propertyValueLengths[a]); //  legth of value
                put(data, propertyValues[a]); //  property value!
            }
            putShort(data, subNodesCount); //  Amount of scopes!
            Write(data);
            
            for (int a = 0; a < node.Nodes.Count; a++) {
                writeBinaryScope(node.Nodes[a]);
            }
        }

        public override void Load(CustomNode headNodeToLoadTo) {
            readBinaryHeader();
            readBinaryScope(headNodeToLoadTo);
        }
        private void readBinaryHeader() {
            // Clearing first means a reused instance maps indexes only to strings from this file.
            stringStorage.Clear();
            short length = ReadShort();
            for (int a = 0; a < length; a++) {
                byte strLength = ReadByte();
                byte[] bytes = new byte[strLength];
                Read(bytes, 0, bytes.Length);
                string readString = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                // getString appends each string, so its position in the list matches the index the
                // scopes refer to.
                getString(readString);
            }
        }
        private void readBinaryScope(CustomNode toNode) {
            // Each stack entry pairs a node with the number of its children still to be read.
            // Popping an entry with children left pushes it back with one fewer, reads the next
            // child and pushes that child on top. Children are therefore read depth-first in the
            // order writeBinaryScope wrote them. For example, root with children A (which has A1)
            // and B reads root, A, A1, then B.
            Stack<KeyValuePair<CustomNode, int>> pending = new Stack<KeyValuePair<CustomNode, int>>();
            pending.Push(new KeyValuePair<CustomNode, int>(toNode, readBinaryNode(toNode)));
            while (pending.Count > 0) {
                KeyValuePair<CustomNode, int> current = pending.Pop();
                if (current.Value <= 0)
                    continue;
                pending.Push(new KeyValuePair<CustomNode, int>(current.Key, current.Value - 1));
                CustomNode subNode = new CustomNode();
                current.Key.AddNode(subNode);
                pending.Push(new KeyValuePair<CustomNode, int>(subNode, readBinaryNode(subNode)));
            }
        }
        /// <summary>
        /// Reads one node's name and properties into toNode and returns its child count without
        /// reading the children.
        /// </summary>
        private int readBinaryNode(CustomNode toNode) {
            string nodeName = readStringFromIndex();
            toNode.Name = nodeName;

            short properiesCount = ReadShort();
            for (int a = 0; a < properiesCount; a++) {
                string propertyName = readStringFromIndex();
                byte valueLength = ReadByte();
                // No value bytes follow the 255 marker.
                if (valueLength == 255) {
                    string value = null;
                    Property property = new Property(propertyName, value);
                    toNode.AddProperty(property);
                } else {
                    byte[] valueBytes = new byte[valueLength];
                    Read(valueBytes, 0, valueBytes.Length);
                    string valueAsString = Encoding.UTF8.GetString(valueBytes, 0, valueBytes.Length);

                    Property property = new Property(propertyName, valueAsString);
                    toNode.AddProperty(property);
                }
            }

            return ReadShort();
        }
        private string readStringFromIndex() {
            short index = ReadShort();
            // Indexes outside the header table raise FormatException instead of an index error.
            if (index < 0 || index >= stringStorage.Count)
                throw new FormatException("String index " + index + " is out of range.");
            return stringStorage[index];
        }
        void put(byte[] data, int value) {
            data[position++] = (byte)(value >> 24);
            data[position++] = (byte)(value >> 16);
            data[position++] = (byte)(value >> 8);
            data[position++] = (byte)value;
        }
        void putShort(byte[] data, short value) {
            data[position++] = (byte)(value >> 8);
            data[position++] = (byte)value;
        }
        void put(byte[] data, byte value) {
            data[position++] = value;
        }
        void put(byte[] data, int[] value) {
            for (int a = 0; a < value.Length; a++) {
                data[position++] = (byte)(value[a] >> 24);
                data[position++] = (byte)(value[a] >> 16);
                data[position++] = (byte)(value[a] >> 8);
                data[position++] = (byte)value[a];
            }
        }
        void put(byte[] data, byte[] value) {
            for (int a = 0; a < value.Length; a++) {
                data[position++] = value[a];
            }
        }
        /// <summary>
        /// Write cursor into the current buffer, used by the put helpers.
        /// </summary>
        int position = 0;
    }
}
