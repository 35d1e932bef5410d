using System;

namespace RaltaTo.Core.Components.Calculator.Functions {
    /// <summary>
    /// Applies Math.Log10 to each sample; Arg1 must be at least as long as output. The name has no digits, since digits in a name would be split off as function characters.
    /// </summary>
    public class FunctionLog10 : BaseFunction {
        double[] Arg1;
        public override int Arguments { get { return 1; } }
        public override string Name { get { return "logten"; } }

        public override void SetArgument(int index, double[] value) {
            this.Arg1 = value;
        }

        public override void Process(double[] output) {
            for (int i = 0; i < output.Length; i++) {
                output[i] = Math.Log10(Arg1[i]);
            }
        }
    }
}
