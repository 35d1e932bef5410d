/*
 * Envelope with two points, X1/Y1 and X2/Y2; Process writes the value for a position into its ref
 * argument.
 */
namespace SoundEngine3.AudioProcessing.Generators
{
    public interface IEnvelope
    {
        double X1 { get; set; }
        double X2 { get; set; }

        double Y1 { get; set; }
        double Y2 { get; set; }

        void Process(double position, ref double value);
    }
}
