/*
 * Draws the sidechain editor, which has a bottom strip of four parameter dials, an envelope plot
 * repeated four times across the canvas, and a thin vertical marker that tracks the play position
 * within a span of four quarter notes. OnSetDspPlugin stores the Sidechaining instance and
 * registers this UI with it, and it must precede InitializeGuiComponents, which reads the envelope
 * manager and parameters from that instance. Sizes come from the engine's PPQ-to-samples
 * conversion, and Update re-derives them. A nested AreaHandler is drawn with a fixed camera bound;
 * it holds no sequence objects, and its editor rejects every edit.
 */
using System;
using System.Collections.Generic;
using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins;
using SoundEngine3.SequenceContent;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspHost;
using ValraVo.DspPlugins;
using ValraVo.DspPlugins.Classes;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.Components.Interfaces;
using ValraVo.Graphics.GUI;
using ValraVo.TrackArea;
using ValraVo.TrackArea.Events;

namespace PrireNex.DefaultDspPlugins.Effects
{
    internal class SidechainingUI : GuiDspPlugin, ISidechainingUI
    {
        private SideChainigGrid2 mGridSystem;
        private EnvelopeVisualizer mSideChainingDisplay;
        private Panel mSideChainingTimeline;
        /// <summary>
        /// This is 100 divided by the sample length of PpqResolution*4 ticks. Multiplying a sample
        /// offset by it gives a percentage of that span, which matches the marker panel's
        /// percent-based X.
        /// </summary>
        private double samplesPerBar_100;
        private Sidechaining mSidechainig;

        protected override void OnSetDspPlugin(BaseDspPluginInstance dsp)
        {
            // Any instance that is not a Sidechaining throws InvalidCastException here. The
            // processor receives this UI before base setup runs.
            mSidechainig = (Sidechaining)dsp;
            mSidechainig.SetUI(this);
            base.OnSetDspPlugin(dsp);
        }

        protected override void InitializeGuiComponents(Panel gui)
        {
            mSideChainingDisplay = new EnvelopeVisualizer(mSidechainig.EnvelopeManager, Application.SoundEngineContext, Gui);
            mSideChainingDisplay.LineColor = Color.LightBlue;
            // This is called after the display exists, so the null check inside passes and the
            // buffer size is set. samplesPerBar_100 is computed here as well.
            SetSizeChainingSize();
            // The sequence object height is 1. The handler's constructor also sets
            // MaxHeightIndexes to 100.
            mGridSystem = new SideChainigGrid2(1, this);
            mGridSystem.SetGraphicsHost(Gui.Display);
            mGridSystem.Initialize(Application, UndoRedo);

            gui.BackgroundColor = Color.Transparent;

            // This is a percent-based strip across the full width and the lowest 25% of the GUI.
            // It holds the four dials at X 0, 25, 50 and 75, each a quarter wide.
            var panel = new Panel(Gui);
            panel.DimensionInProcent = true;
            panel.BackgroundColor = new Color(127, 177, 177, 177);
            panel.Width = 100;
            panel.Height = 25;
            panel.Y = 75;
            gui.AddPart(panel);

            var dialWet = new ParameterDialButton(Gui);
            dialWet.SetParameter(mSidechainig.volyme, this);
            dialWet.DimensionInProcent = true;
            dialWet.Height = 100;
            dialWet.Width = 25;
            panel.AddPart(dialWet);

            var dialFallback = new ParameterDialButton(Gui);
            dialFallback.SetParameter(mSidechainig.fallback, this);
            dialFallback.DimensionInProcent = true;
            dialFallback.Height = 100;
            dialFallback.Width = 25;
            dialFallback.X = 25;
            panel.AddPart(dialFallback);

            var dialCurve = new ParameterDialButton(Gui);
            dialCurve.SetParameter(mSidechainig.fallbackCurve, this);
            dialCurve.DimensionInProcent = true;
            dialCurve.Height = 100;
            dialCurve.Width = 25;
            dialCurve.X = 50;
            panel.AddPart(dialCurve);

            var dialFallbackDistance = new ParameterDialButton(Gui);
            dialFallbackDistance.SetParameter(mSidechainig.fallbackDistance, this);
            dialFallbackDistance.DimensionInProcent = true;
            dialFallbackDistance.Height = 100;
            dialFallbackDistance.Width = 25;
            dialFallbackDistance.X = 75;
            panel.AddPart(dialFallbackDistance); 

            // The position marker is 1% wide and 75% tall, covering the area above the dial strip.
            // OnRender moves its X on every call.
            mSideChainingTimeline = new Panel(Gui, true);
            mSideChainingTimeline.BackgroundColor = new Color(127, 255, 255, 255);
            mSideChainingTimeline.DimensionInProcent = true;
            mSideChainingTimeline.Width = 1;
            mSideChainingTimeline.Height = 75;
            gui.AddPart(mSideChainingTimeline);

            BindParameter(mSidechainig.volyme, dialWet);
            BindParameter(mSidechainig.fallback, dialFallback);
            BindParameter(mSidechainig.fallbackCurve, dialCurve);
            BindParameter(mSidechainig.fallbackDistance, dialFallbackDistance);

        }

        private void SetSizeChainingSize()
        {
            // PPQ_To_Samples returns a non-integer here (see the int cast below), so this is
            // floating division. For example, if four quarter notes span 88200 samples, the factor
            // is 100/88200, and an offset of 44100 samples puts the marker at X 50.
            samplesPerBar_100 = 100/ Application.SoundEngineContext.PPQ_To_Samples(Application.SoundEngineContext.PpqResolution * 4);

            
            var size = Application.SoundEngineContext.PPQ_To_Samples(Application.SoundEngineContext.PpqResolution);

            if (mSideChainingDisplay != null)
            {
                // The buffer holds one quarter note (PpqResolution ticks) of samples, truncated to
                // int. This step is skipped until the display exists.
                mSideChainingDisplay.SetBufferSize((int)size);
            }
        }

        protected override void OnRender(IGraphicsDevice canvas)
        {
            // PpqPosition modulo four quarter notes gives the position inside the current span,
            // which is then converted to samples.
            var offset = Application.SoundEngineContext.PPQ_To_Samples(Application.SoundEngineContext.PpqPosition%(Application.SoundEngineContext.PpqResolution*4));

            // The result runs from 0 at the span start toward 100 at its end, in the panel's
            // percent units.
            mSideChainingTimeline.X = samplesPerBar_100 * offset;
            
            // The bound is the same on every call: 0, 1536 (1024 * 3 / 2 in integer arithmetic), 0
            // and 8.
            mGridSystem.SetCameraBound(0, 1024 * 3/2, 0, 8);
            mGridSystem.Draw();

            var vector = Vector2.Zero;
            var skipWidth = canvas.RenderWidth / 4;

            // The envelope is drawn into four equal quarter-width slices up to the marker's
            // height. The Vector2 returned by each call is passed into the next, starting from
            // zero.
            for (int i = 0; i < 4; i++)
            {
                var renderBound = new Vector4(skipWidth * i, 0, skipWidth * i + skipWidth, mSideChainingTimeline.RealHeight);
                vector = mSideChainingDisplay.Render(canvas, vector, renderBound);
            }



            // Base rendering runs last, after the grid and the envelope.
            base.OnRender(canvas);
        }

        /// <summary>
        /// The argument is not used. The factor is recomputed from the engine context exactly as in
        /// SetSizeChainingSize.
        /// </summary>
        public void UpdateSamplesPerBar(double value)
        {
            samplesPerBar_100 = 100 / Application.SoundEngineContext.PPQ_To_Samples(Application.SoundEngineContext.PpqResolution * 4);
        }

        /// <summary>
        /// Recomputes both the percent factor and the envelope buffer size from the current engine
        /// context.
        /// </summary>
        public void Update()
        {
            SetSizeChainingSize();
        }

        public void RequestRender()
        {
           
        }

        /// <summary>
        /// A minimal area handler drawn through Draw. It reports zero sequence objects, its render
        /// and hover hooks are empty, and it only records a press.
        /// </summary>
        private class SideChainigGrid2 : AreaHandler<TrackAreaArgs, BasicSequence, BasicSequenceState>
        {
            private SidechainingUI mSidechaining;
            private TouchLocation mTouchDown;
            private bool mDown;

            public SideChainigGrid2(double sequenceObjectHeight, SidechainingUI sidechaining) : base(sequenceObjectHeight)
            {
                MaxHeightIndexes = 100.0;
                mSidechaining = sidechaining;
            }


            public override ITransformSequenceObject GetSequencerObject(int index)
            {
                return null;
            }

            public override void MouseHover(double x, double y)
            {
            }

            public override void MouseLeave()
            {
            }

            /// <summary>
            /// Records the press location and the down state, and returns true to claim the press.
            /// </summary>
            public override bool OnMouseDown(ref TouchLocation location, int id, int touchCount)
            {
                mTouchDown = location;
                mDown = true;
                return true;
            }

            public override void OnMouseMove(ref TouchLocation location, int id, int touchCount)
            {
            }

            public override void OnMouseUp(ref TouchLocation location, int id, int touchCount)
            {
                mDown = false;
            }

            public override void OnMouseWheel(ref TouchLocation location)
            {

            }
            public override int SequencerObjectCount()
            {
                return 0;
            }


            protected override void OnAreaRender()
            {
            }

            protected override void OnSelectorInitialized()
            {
            }

            protected override void OnUpdatedAfterMouseMove()
            {
            }

            protected override void RenderTimelines()
            {
            }

            /// <summary>
            /// The editor's clone, create, transform-command and remove hooks all throw
            /// InvalidOperationException, so any edit that reaches it fails.
            /// </summary>
            protected override BaseSequencerEditor<TrackAreaArgs, BasicSequence, BasicSequenceState> OnCreateEditorInstance()
            {
                return new DummyEditor(this, 1);
            }

            internal class DummyEditor : BaseSequencerEditor<TrackAreaArgs, BasicSequence, BasicSequenceState>
            {
                private AreaHandler<TrackAreaArgs, BasicSequence, BasicSequenceState> mBaseArea;

                public DummyEditor(AreaHandler<TrackAreaArgs, BasicSequence, BasicSequenceState> baseArea, double sequenceObjectHeight) : base(baseArea, sequenceObjectHeight)
                {
                    // Null is rejected only after the base constructor has already received it.
                    if (baseArea == null)
                        throw new ArgumentNullException(nameof(baseArea));

                    mBaseArea = baseArea;
                }

                protected override IEnumerable<BasicSequence> OnCloned(IEnumerable<BasicSequence> objects)
                {
                    throw new System.InvalidOperationException();
                }

                protected override BasicSequence OnCreatedObject(double x, double y)
                {
                    throw new System.InvalidOperationException();
                }

                protected override BaseTransformCommand<BasicSequence, BasicSequenceState> OnCreatedTransforCommandObject(IEnumerable<BasicSequence> objects)
                {
                    throw new System.InvalidOperationException();
                }

                protected override void OnInitialized()
                {
                } 
                protected override void OnRemovedObject(BasicSequence obj)
                {
                    throw new System.InvalidOperationException();
                }
            }
        }
    }

  

}
