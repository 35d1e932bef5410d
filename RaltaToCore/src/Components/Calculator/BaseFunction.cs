/*
 * Contract for calculator functions: a lookup name, an argument count, argument buffers set by
 * position, and Process filling an output buffer.
 */
namespace RaltaTo.Core.Components.Calculator {
    public abstract class BaseFunction{
        public abstract string Name { get;}
        public abstract int Arguments { get;}
        public abstract void SetArgument(int index, double[] vallue);
        public abstract void Process(double[] output);
    }
}
