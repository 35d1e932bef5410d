/*
 * Gives a panel a child ShinePanel that fills the whole area in a fixed blue-grey, and registers
 * it as a part.
 */
using System;
using ValraVo.Graphics.GUI;
using SharpDepend.Datatypes;
using Color = SharpDepend.Datatypes.Color;
using SharpDepend;

namespace ValraVo.Graphics.Components
{
    public class Border : Panel
    {
        ShinePanel partCenter;
        public Border(BasicGuiManager engineCore) : this(engineCore, false) { }
        public Border(BasicGuiManager engineCore, bool isPart)
            : base(engineCore, isPart)
        {
            partCenter = new ShinePanel(engineCore, true);
            partCenter.BackgroundColor = new Color(100, 110, 120);
            // Percent dimensions make Width and Height of 100 fill the parent, whatever size it
            // has.
            partCenter.DimensionInProcent = true;
            partCenter.Width = 100;
            partCenter.Height = 100;
            AddPart(partCenter);
        }
    }
}
