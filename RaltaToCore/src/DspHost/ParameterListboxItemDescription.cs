/*
 * Wraps a BitVector8 of flags, with implicit conversions both ways so it can be passed wherever a
 * BitVector8 is used; Editable maps to its Value0 flag. As a struct, setting Editable changes only
 * this copy.
 */
using SharpDepend.Datatypes;



namespace RaltaTo.Core.DspHost {
    public struct ParameterListboxItemDescription {
        BitVector8 mParameters;
        public static implicit operator ParameterListboxItemDescription(BitVector8 value) {
            return new ParameterListboxItemDescription() { mParameters = value };
        }

        public static implicit operator BitVector8(ParameterListboxItemDescription value) {
            return value.mParameters;
        }

        public bool Editable {
            get { return mParameters.Value0; }
            set { mParameters.Value0 = value; }
        }
    }
}
