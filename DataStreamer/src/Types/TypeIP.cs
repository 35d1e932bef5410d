/*
 * Stores an IPv4 address as a 32-bit Bitpack, with the first octet in the top byte. The setter
 * parses text and the getter formats it back.
 */
using System.Net;
using System.Net.Sockets;

namespace DataStreamer.Types
{
    /// <summary>
    /// An IPv4 address, given as text ("192.168.0.2"), sent as its 32 bits.
    /// </summary>
    public class TypeIP : Bitpack
    {
        public new string Value
        {
            get
            {
                // Example: a raw value of 0xC0A80002 yields the bytes 192, 168, 0, 2.
                uint raw = (uint)this.RawValue;
                return new IPAddress(new byte[] { (byte)(raw >> 24), (byte)(raw >> 16), (byte)(raw >> 8), (byte)raw }).ToString();
            }
            set
            {
                IPAddress address = IPAddress.Parse(value);
                if (address.AddressFamily != AddressFamily.InterNetwork)
                {
                    // MapToIPv4 turns a non-IPv4 address into an IPv4 one, so GetAddressBytes
                    // returns four bytes.
                    address = address.MapToIPv4();
                }
                byte[] b = address.GetAddressBytes();
                this.RawValue = ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
            }
        }

        public TypeIP() : base(32) { }
    }
}
