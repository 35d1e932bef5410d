namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.GUI
{
    /// <summary>
    /// Marks a module whose purpose is a control shown on the synth's front end.
    /// </summary>
    public interface IGUIModule
    {
    }
}
