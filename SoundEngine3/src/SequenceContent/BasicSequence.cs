/*
 * Plain sequence object that stores start, length, display length, height position and display
 * height as settable values.
 */
namespace SoundEngine3.SequenceContent
{
    public class BasicSequence : ITransformSequenceObject
    {
        public double DisplayLength { get; set; }
        public double HeightPosition { get; set; }
        public double Length { get; set; }
        public double Start { get; set; }

        public double DisplayHeight { get; set; }

        public void Removed()
        {
        }
    }
}
