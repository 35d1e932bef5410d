/*
 * Typed attribute whose RawValue boxes Value; setting RawValue casts, so a value of the wrong type
 * throws InvalidCastException.
 */
namespace SoundEngine3.DspPlugins.Attributes
{
    public abstract class BaseValueAttribute<T> : BaseAttribute
    {
        public virtual T Value { get; set; }
        public override object RawValue { get { return Value; } set { Value = (T)value; } }
    }
}
