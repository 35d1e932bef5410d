/*
 * Test packet with ID 32767 (Int16.MaxValue) carrying a 4-bit value, a 16-bit value, a string and
 * a flag; ToString shows only the string.
 */
using DataStreamer.Types;
using System;

namespace DataStreamer.Messages
{
    public class Hartbeat : DataPackBase
    {
        public static readonly UInt16 ID = (UInt16)Int16.MaxValue;

        public TypeUInteger4 TestValue4 { get; private set; }
        public TypeUInteger16 TestValue16 { get; private set; }
        public TypeBoolean TestBool { get; private set; }
        public TypeString TestString { get; private set; }

        public Hartbeat() :
            base(ID)
        {
            
        }
        protected override void InitializePayload(System.Collections.Generic.List<IBitStreamer> payload)
        {
            // Wire order follows the order of the calls here, with the string before the flag, not
            // the order in which the properties are declared.
            payload.Add((TestValue4 = new TypeUInteger4()));
            payload.Add((TestValue16 = new TypeUInteger16()));
            payload.Add((TestString = new TypeString()));
            payload.Add((TestBool = new TypeBoolean()));
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return this.TestString.Value;
        }
    }
}
