/*
 * Contract a sampler synth UI implements to expose the loop toggle and to add or remove per-note
 * labels.
 */
namespace ValraVo.DspPlugins.Synthesizers
{
    public interface ISamplerSynthUI
    {
        bool LoopIsActivated { get; set; }

        void RemoveLabelInNote( int note );
        void InsertLabelInNote( int note );
    }
}
