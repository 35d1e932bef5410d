/*
 * Approximate element-wise arc cosine from a table of Math.Acos sampled every 0.01, built once by
 * the static constructor; Process interpolates linearly between neighbouring entries and uses
 * acos(-x) = π − acos(x) for negative inputs.
 */
using System;

namespace RaltaTo.Core.Components.Calculator.Functions {
    public class FunctionFAcos : BaseFunction {
        double[] Arg1;
        public override int Arguments { get { return 1; } }
        public override string Name { get { return "facos"; } }

        public override void SetArgument(int index, double[] value) {
            this.Arg1 = value;
        }

        static double[] acos;
        
        static FunctionFAcos() {

            acos = new double[314];
            for (int i = 0; i < acos.Length; i++) {
                acos[i] = Math.Acos(i / 100.0);
            }
        }

        public override void Process(double[] output) {
            for (int i = 0; i < output.Length; i++) {

                // Example: x = -0.5 gives d = 50 and f = 0, so r is the table's acos(0.5) = π/3
                // and the output is π − π/3 = 2π/3; indices wrap modulo the table length.
                double d = (Math.Abs(Arg1[i]) * 100.0);
                double d1 = FunctionFAcos.acos[((int)d) % FunctionFAcos.acos.Length];
                double d2 = FunctionFAcos.acos[((int)(d + 1.0)) % FunctionFAcos.acos.Length];

                double f = (d-((int)d));
                double r = (f == 0.0) ? d1 : d1 + (d2 - d1) * f;
                output[i] = (Arg1[i] < 0.0) ? Math.PI - r : r;

            }
        }
    }
}
