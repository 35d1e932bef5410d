/*
 * Page that mirrors the pattern list. It is told when patterns are created, updated, removed,
 * selected, highlighted, recoloured or moved to a new index, and when MIDI activity reaches a
 * pattern at a given level.
 */
using SharpDepend.Datatypes;
using SoundEngine3.SequenceContent;

namespace ValraVo.ApplicationInterface
{
    public interface IPatternsInterface : IPage
    {
        void OnCreatedPattern(Pattern pattern);
        void OnPatternUpdated(Pattern pattern);
        void OnRemovedPattern(Pattern pattern);
        void OnPatternSelected(Pattern pattern);
        void OnClearAllPatternHighlights();
        void OnPatternHighlighted(Pattern pattern, bool highlight);
        void OnPatternColorChanged(Pattern pattern, Color color);
        void OnPatternIndexChanged(Pattern pattern, int newIndex);
        void OnMidiSignaled(Pattern pattern, double level);
    }
}
