/*
 * A Panel subclass whose constructor only forwards the manager to Panel.
 */
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics.GUI
{
    public class SyntaxEditor : Panel
    {
        public SyntaxEditor(BasicGuiManager engineCore)
            : base(engineCore)
        {            
        }
    }
}
