/*
 * Element-wise arc tangent: SetArgument keeps the single argument buffer regardless of index, and
 * Process writes Math.Atan of each element, a result between -π/2 and π/2.
 */
using System;

namespace RaltaTo.Core.Components.Calculator.Functions {
    public class FunctionAtan : BaseFunction {
        double[] Arg1;
        public override int Arguments { get { return 1; } }
        public override string Name { get { return "atan"; } }

        public override void SetArgument(int index, double[] value) {
            this.Arg1 = value;
        }

        public override void Process(double[] output) {
            for (int i = 0; i < output.Length; i++) {
                output[i] = Math.Atan(Arg1[i]);
            }
        }
    }
}
