/*
 * Saves a CustomNode tree as indented text and parses it back. Save builds the whole text in a
 * StringBuilder and writes it as UTF-8 in one call. Each node becomes "[name]" and "{", then its
 * "name = value;" lines, its children, and "}". Load reads the whole stream as UTF-8 and hands it
 * to ParseScope. ParseScope takes the node's name, finds the matching closing brace, reads
 * properties from the text ahead of the first child and recurses into each child block.
 */
using System;
using System.Linq;
using System.Text;

namespace SharpDepend.Storage.DataFormats {
    public class SimpleC : IDataFormat {
        const string TAB = "\t";
        StringBuilder data = new StringBuilder();

        public override void Save(CustomNode headNodeToSaveFrom) {
            data.Clear();
            WriteScopeStart(headNodeToSaveFrom, 0);
            WriteScopeContent(headNodeToSaveFrom, 0);
            WriteScopeEnd(0);
            Write(StrToByteArray(data.ToString()));
        }
        public override void Load(CustomNode headNodeToLoadTo) {
            data.Clear();
            // Reads from position 0, which InitFileStream set, up to Length(). An empty stream
            // leaves the node untouched.
            byte[] arr = new byte[Length()];
            Read(arr, 0, arr.Length);
            string values = ByteArrayToStr(arr);
            if (values.Length > 0)
                ParseScope(values, headNodeToLoadTo);
        }


        void WriteScopeStart(CustomNode node, int subIndex) {
            string tabs = getTabs(subIndex);

            data.Append(tabs);
            data.Append("[");
            data.Append(node.Name);
            data.Append("]\r\n");

            data.Append(tabs);
            data.Append("{\r\n");
        }
        void WriteScopeContent(CustomNode node, int subIndex) {
            string tabs = getTabs(subIndex + 1);

            for (int a = 0; a < node.Properties.Count; a++) {
                data.Append(tabs);
                data.Append(node.Properties[a].Name);
                data.Append(" = ");
                // A null value appends nothing, so it is written as "name = ;" and loads back as
                // an empty string.
                data.Append(node.Properties[a].Value);
                data.Append(";\r\n");
            }

            for (int a = 0; a < node.Nodes.Count; a++) {
                WriteScopeStart(node.Nodes[a], subIndex + 1);
                WriteScopeContent(node.Nodes[a], subIndex + 1);
                WriteScopeEnd(subIndex + 1);
            }
        }
        void WriteScopeEnd(int subIndex) {
            string tabs = getTabs(subIndex);
            data.Append(tabs);
            data.Append("}\r\n");
        }

        void ParseScope(string data, CustomNode inNode) {

            int index = data.IndexOf('[') + 1;
            int index2 = data.IndexOf(']');
            string name = data.Substring(index, index2 - index);
            inNode.Name = name;

            int startScope = data.IndexOf('{', index2) + 1;
            int endScope = -1;
            int index3 = startScope;

            // The depth starts at 1 for the '{' already passed, so depth 0 marks the '}' that
            // closes this node.
            int scopePreCheck = 1;
            while (true) {
                if (data[index3] == '{')
                    scopePreCheck++;
                else if (data[index3] == '}')
                    scopePreCheck--;

                if (scopePreCheck == 0) {
                    endScope = index3;
                    string values = data.Substring(startScope, endScope - startScope);
                    int index4 = values.IndexOf(';');
                    int index5 = values.IndexOf('[');
                    if (index4 != -1) {
                        string[] propVals = null;
                        // Properties are read only when the first ';' comes before the first '['
                        // or there is no '[' at all. If the first ';' sits inside a child, this
                        // node has no properties of its own. This depends on Save writing
                        // properties before children.
                        if (index4 < index5)
                            propVals = values.Substring(0, index5).Split(';');
                        else if (index5 == -1)
                            propVals = values.Split(';');
                        if (propVals != null)
                            foreach (string prop in propVals) {
                                string valueName = prop.Trim();
                                int indx = valueName.IndexOf('=');
                                // The piece after the last ';' holds only whitespace, so the loop
                                // stops there. For example, "a = 1;\r\n\tb = 2;\r\n" yields a =
                                // "1" and b = "2".
                                if (indx == -1)
                                    break;
                                // Splitting at the first '=' keeps any later '=' inside the value.
                                string name2 = valueName.Substring(0, indx).Trim();
                                string value = valueName.Substring(indx + 1).Trim();
                                inNode.AddProperty(name2, value);
                            }
                    }
                    //      new sub scope parser
                    int scopeStart = 0;
                    int scopeEnd = 0;
                    int scopeDepth = -1;
                    for (int a = 0; a < values.Length; a++) {
                        // A '[' starts a child only at depth -1, that is, between child blocks, so
                        // brackets inside a child are ignored until its braces balance. The block
                        // from '[' through its closing '}' is parsed recursively into a new child
                        // node.
                        if (values[a] == '[' && scopeDepth == -1) {
                            scopeStart = a;
                        } else if (values[a] == '{') {
                            if (scopeDepth == -1)
                                scopeDepth = 1;
                            else
                                scopeDepth++;
                        } else if (values[a] == '}') {
                            scopeDepth--;
                            if (scopeDepth == 0) {
                                scopeEnd = a + 1;
                                string body = values.Substring(scopeStart, scopeEnd - scopeStart);
                                CustomNode subNode = new CustomNode();
                                inNode.AddNode(subNode);
                                ParseScope(body, subNode);
                                scopeDepth = -1;
                            }
                        }
                    }
                    break;
                } else
                    index3++;
            }
        }

        string getTabs(int subIndex) {
            string str = "";
            for (int a = 0; a < subIndex; a++)
                str += TAB;
            return str;
        }

        public byte[] StrToByteArray(string str) {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetBytes(str);
        }
        public string ByteArrayToStr(byte[] bytes) {
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
    }
}
