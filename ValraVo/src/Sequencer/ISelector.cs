/*
 * Selection marker with highlight and visibility flags and a Vector4 transform.
 */
using SharpDepend.Datatypes;
using ValraVo.Graphics.Components;

namespace ValraVo.Sequencer
{
    public interface ISelector 
    {
        bool Highlight { get; set; }
        bool Visible { get; set; }
        Vector4 Transform { get; set; }
    }
}
