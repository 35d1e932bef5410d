/*
 * Raises each first-argument sample to the power of the matching second-argument sample, into an
 * output buffer the caller supplies.
 */
using System;

namespace RaltaTo.Core.Components.Calculator.Functions {
    /// <summary>
    /// Takes two arguments in the order of Math.Pow; argument indexes beyond 1 are ignored.
    /// </summary>
    public class FunctionPow : BaseFunction {
        double[] Arg1;
        double[] Arg2;

        public override int Arguments { get { return 2; } }
        public override string Name { get { return "pow"; } }

        public override void SetArgument(int index, double[] value) {
            switch (index) {
                case 0: this.Arg1 = value; break;
                case 1: this.Arg2 = value; break;
                default: break;
            }
        }

        /// <summary>
        /// Both arrays must be set and at least as long as output. pow(2, 3) gives 8, while a
        /// negative base with a fractional exponent, as pow(-8, 0.5), gives NaN.
        /// </summary>
        public override void Process(double[] output) {
            for (int i = 0; i < output.Length; i++) {
                output[i] = Math.Pow(Arg1[i], Arg2[i]);
            }
        }
    }
}
