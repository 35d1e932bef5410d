/*
 * Element-wise absolute value: SetArgument keeps a reference to one argument buffer whatever the
 * index, and Process writes |x| into each output slot, reading as many argument elements.
 */
using System;

namespace RaltaTo.Core.Components.Calculator.Functions {
    public class FunctionAbs : BaseFunction {
        double[] Arg1;
        public override int Arguments { get { return 1; } }
        public override string Name { get { return "abs"; } }

        public override void SetArgument(int index, double[] value) {
            this.Arg1 = value;
        }

        public override void Process(double[] output) {
            for (int i = 0; i < output.Length; i++) {
                output[i] = Math.Abs(Arg1[i]);
            }
        }
    }
}
