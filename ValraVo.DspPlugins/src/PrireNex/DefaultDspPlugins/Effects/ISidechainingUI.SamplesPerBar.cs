/*
 * Declares the sidechaining UI callback that receives an updated samples-per-bar value as a
 * double.
 */
namespace PrireNex.DefaultDspPlugins.Effects
{
    public partial interface ISidechainingUI
    {
        void UpdateSamplesPerBar( double value );
    }
}
