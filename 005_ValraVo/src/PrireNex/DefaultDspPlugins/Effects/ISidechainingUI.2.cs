namespace PrireNex.DefaultDspPlugins.Effects
{
    /// <summary>
    /// Callbacks from the sidechaining effect to its window.
    /// </summary>
    public interface ISidechainingUI
    {
        void Update();
        void UpdateSamplesPerBar( double value );
        void RequestRender();
    }
}
