/*
 * A one-bit Bitpack whose Value reads any nonzero raw value as true.
 */
namespace DataStreamer.Types
{
    public class TypeBoolean : Bitpack
    {
        public new bool Value
        {
            get { return this.RawValue != 0; }
            set { this.RawValue = value ? 1UL : 0UL; }
        }

        public TypeBoolean() : base(1) { }
    }
}
