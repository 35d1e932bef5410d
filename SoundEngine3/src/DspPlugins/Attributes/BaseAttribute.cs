/*
 * Abstract named attribute that exposes its value untyped through RawValue; Null is a shared
 * sentinel object distinct from null.
 */
namespace SoundEngine3.DspPlugins.Attributes
{
    public abstract class BaseAttribute
    {
        internal static object Null { get; } = new object();

        public abstract string Name { get; }
        public abstract object RawValue 
        {
            get;
            set;
        }
    }
}
