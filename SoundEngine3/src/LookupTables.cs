namespace SoundEngine3
{
    /// <summary>
    /// Waveforms over one period at 100 entries per radian, so a phase in radians reads index
    /// (int)(phase * 100).
    /// </summary>
    public static class LookupTables
    {
        public static readonly double[] Saw = CreateSaw((int)(SoundMath.pi_360 * 100) + 1);

        private static double[] CreateSaw(int length)
        {
            double[] table = new double[length];
            for (int i = 0; i < length; i++)
            {
                double v = i / (double)length;
                table[i] = SoundMath.saw(ref v);
            }
            return table;
        }
    }
}
