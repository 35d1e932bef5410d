/*
 * Creates a Reference to a pattern with the third constructor argument fixed to true; the method
 * is marked obsolete.
 */
using SoundEngine3.SequenceContent;

namespace SoundEngine3.Internal
{
    public class _HiddenFeatures
    {
        [System.Obsolete()]
        public static Reference CreateReference(SoundEngine soundEngine, Pattern referencedToPattern) { return new Reference(soundEngine, referencedToPattern, true); }
    }
}
