/*
 * Element-wise arc sine: SetArgument keeps the single argument buffer regardless of index, and
 * Process writes Math.Asin of each element, which is NaN for inputs outside -1 to 1.
 */
using System;

namespace RaltaTo.Core.Components.Calculator.Functions {
    public class FunctionAsin : BaseFunction {
        double[] Arg1;
        public override int Arguments { get { return 1; } }
        public override string Name { get { return "asin"; } }

        public override void SetArgument(int index, double[] value) {
            this.Arg1 = value;
        }

        public override void Process(double[] output) {
            for (int i = 0; i < output.Length; i++) {
                output[i] = Math.Asin(Arg1[i]);
            }
        }
    }
}
