/*
 * Generic packet carrying a 4-bit tag followed by a raw byte block. Its ID is 32764
 * (Int16.MaxValue minus 3), just below the IDs of the handshake and security packets.
 */
using DataStreamer.Types;
using System;
using System.Collections.Generic;

namespace DataStreamer.Messages
{
   public class BinaryMessage : DataPackBase
    {
       public static readonly UInt16 ID = Int16.MaxValue-3;

       public TypeUInteger4 Tag { get; private set; }
       public TypeBinary Binary { get; private set; }

       public BinaryMessage() :base(ID){ 
       
       }

        protected override void InitializePayload(System.Collections.Generic.List<IBitStreamer> payload)
        {
            payload.Add((Tag = new TypeUInteger4()));
            payload.Add((Binary = new TypeBinary()));
        }
    }
}
