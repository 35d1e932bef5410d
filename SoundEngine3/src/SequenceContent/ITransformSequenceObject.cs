namespace SoundEngine3.SequenceContent
{
    /// <summary>
    /// Position and size in a sequence; display values may differ from the real extent, so drawing
    /// should use the display values.
    /// </summary>
    public interface ITransformSequenceObject : ISequenceObject
    {
        /// <summary>
        /// Where do I start
        /// </summary>
        double Start { get; set; }

        /// <summary>
        /// Where do I end
        /// </summary>
        double Length { get; set; }


        /// <summary>
        /// Note what we say the length is, we say this since somethings we do not want to have shown where it really shuts down..
        /// Example is auotmation, we don't want to draw a whole bunch of points we only want to draw where it really chanhes
        /// </summary>
        double DisplayLength { get; set; }

        /// <summary>
        /// How high up?
        /// </summary>
        double HeightPosition { get; set; }


        /// <summary>
        /// What is the displayed height, it is used so that automation will filter out points and position them correctly
        /// </summary>
        double DisplayHeight { get; set; }
    }
}
