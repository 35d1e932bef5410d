/*
 * Tree node that travels as a packet and holds a name, child nodes and typed properties. Because
 * it also implements IBitStreamer, nodes can be nested as list elements of other nodes. BitCount,
 * ProcessSerialize and ProcessDeserialize all walk the three fields in the same order: name,
 * children, properties. That is also the order in which InitializePayload creates them.
 */
using DataStreamer.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DataStreamer.Messages.Collections
{
    public class Node : DataPackBase, IBitStreamer
    {
        public static readonly UInt16 ID = Int16.MaxValue - 5;

        private TypeString mName;
        private TypeList<Node> mNodes;
        private TypeList<Property> mProperties;
        
        public String Name { get { return mName.Text; } set { mName.Text = value; } }
        public IList<Node> Nodes { get { return mNodes; } }
        public IList<Property> Properties { get { return mProperties; } }

        public Node() : base(ID)
        {

        }
        /// <summary>
        /// Attaches the new node to the given parent's child list.
        /// </summary>
        public Node(Node parent) : base(ID)
        {
            if (parent.Nodes.Contains(parent))
            {
                throw new InvalidOperationException("Node is already added to this parent.");
            }

            parent.Nodes.Add(this);
        }
 
        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            payload.Add((mName = new TypeString()));
            payload.Add((mNodes = new TypeList<Node>()));
            payload.Add((mProperties = new TypeList<Property>()));
        }

        /// <summary>
        /// Sum of the three field sizes; it must match what ProcessSerialize writes.
        /// </summary>
        public int BitCount
        {
            get { return mName.BitCount + mNodes.BitCount + mProperties.BitCount; }
        }

        public void ProcessSerialize(byte[] rawData, ref int bitOffset)
        {
            mName.ProcessSerialize(rawData, ref bitOffset);
            mNodes.ProcessSerialize(rawData, ref bitOffset);
            mProperties.ProcessSerialize(rawData, ref bitOffset);
        }
        /// <summary>
        /// Reads the fields in exactly the order they were written; changing one order without the
        /// other shifts every following bit.
        /// </summary>
        public void ProcessDeserialize(byte[] rawData, ref int bitOffset)
        {
            mName.ProcessDeserialize(rawData, ref bitOffset);
            mNodes.ProcessDeserialize(rawData, ref bitOffset);
            mProperties.ProcessDeserialize(rawData, ref bitOffset);
        }
    }
}
