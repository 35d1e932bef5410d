/*
 * Keeps a row number for each child panel in a dictionary. SetRow records it and calls
 * UpdateLeyout, which walks the components and looks each one up in that dictionary.
 */
using System.Collections.Generic;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics.V2
{
    public class Grid : Panel
    {
        Dictionary<BaseObject, int> mPanelsOnRow = new Dictionary<BaseObject, int>();

        public Grid(BasicGuiManager engineCore)
            : base(engineCore)
        { }

        public void SetRow(Panel child, int row)
        {
            // Removing first lets a later call replace the row, since Add throws on a key that is
            // already present.
            if (mPanelsOnRow.ContainsKey(child))
                mPanelsOnRow.Remove(child);
            mPanelsOnRow.Add(child, row);
            UpdateLeyout();
        }

        internal void UpdateLeyout()
        {
            var w = RealWidth;
            var h = RealHeight;
            foreach (var comp in GetComponents())
                if (mPanelsOnRow.ContainsKey(comp))
                {
                }
        }
    }
}
