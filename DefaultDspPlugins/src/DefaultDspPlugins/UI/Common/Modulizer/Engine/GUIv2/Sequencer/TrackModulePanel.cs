/*
 * Presents a module as a grey block in the track sequencer by exposing its GuiPosition through the
 * sequence-object members. Start and HeightPosition are its X and Y, the lengths are its Width,
 * and DisplayHeight is its Height. The panel keeps no copy of these values, so moving or resizing
 * the block edits the module's position directly.
 */
using SoundEngine3.SequenceContent;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using SharpDepend.Datatypes;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Sequencer
{
    public class TrackModulePanel : Panel, ITransformSequenceObject
    {
        private BaseModule mModule;
        public BaseModule Module { get { return mModule; } }

        public TrackModulePanel(BaseModule module, BasicGuiManager engineCore) : base(engineCore, true)
        {
            this.mModule = module;
            this.BackgroundColor = Color.Gray;
        }

        #region ISequenceObject Members

        public double Start
        {
            get { return Module.GuiPosition.X; }
            set { Module.GuiPosition.X = value; }
        }

        public double Length
        {
            get { return Module.GuiPosition.Width; }
            set { Module.GuiPosition.Width = value; }
        }

        /// <summary>
        /// Shares Width with Length, so setting either one changes both.
        /// </summary>
        public double DisplayLength
        {
            get { return Module.GuiPosition.Width; }
            set { Module.GuiPosition.Width = value; }
        }
        public double HeightPosition
        {
            get { return Module.GuiPosition.Y; }
            set { Module.GuiPosition.Y = value; }
        }
        public double DisplayHeight
        {
            get { return Module.GuiPosition.Height; }
            set { Module.GuiPosition.Height = value; }
        }

        /// <summary>
        /// Nothing is released when the block is removed from the sequence.
        /// </summary>
        public void Removed()
        {
        }

        #endregion
    }
}
