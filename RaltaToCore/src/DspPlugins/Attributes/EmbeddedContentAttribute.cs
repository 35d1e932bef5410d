using SoundEngine3.DspPlugins.Attributes;

namespace RaltaTo.Core.DspPlugins.Attributes
{
    /// <summary>
    /// Set while a DSP's data is saved somewhere its content files do not go along, such as a
    /// pattern preset: a DSP that uses content then writes the content into its data.
    /// </summary>
    public class EmbeddedContentAttribute : BaseValueAttribute<bool>
    {
        public override string Name
        {
            get { return "EmbeddedContent"; }
        }
    }
}
