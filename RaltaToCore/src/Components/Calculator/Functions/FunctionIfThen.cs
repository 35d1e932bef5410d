namespace RaltaTo.Core.Components.Calculator.Functions {
    /// <summary>
    /// ifthen(condition, then, else): per sample, a non-zero condition picks the second argument
    /// and zero picks the third.
    /// </summary>
    public class FunctionIfThen : BaseFunction {
        double[] Arg1;
        double[] Arg2;
        double[] Arg3;

        public override int Arguments { get { return 3; } }
        public override string Name { get { return "ifthen"; } }

        public override void SetArgument(int index, double[] value) {
            switch (index) {
                case 0: this.Arg1 = value; break;
                case 1: this.Arg2 = value; break;
                case 2: this.Arg3 = value; break;
                default: break;
            }
        }

        public override void Process(double[] output) {
            for (int i = 0; i < output.Length; i++) {
                output[i] = Arg1[i] != 0.0 ? Arg2[i] : Arg3[i];
            }
        }
    }
}
