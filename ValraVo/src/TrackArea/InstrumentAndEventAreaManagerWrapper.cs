using ValraVo.DspPlugins;
using ValraVo.Commands;
using System;
using RaltaTo;
using ValraVo.Sequencer;
using SoundEngine3.SequenceContent;
using SharpDepend;
namespace ValraVo.TrackArea
{
    /// <summary>
    /// Manages the instrument area, midi note area and event area.
    /// </summary>
    public class InstrumentAndEventAreaManagerWrapper : IDisposable
    {
        private RaltaToCore mCore;
        /// <summary>
        /// Set once the event area's camera bound has been applied.
        /// </summary>
        private bool mFirstTime;

        #region Properties

        //Manages the areas
        public InstrumentAreaHandler InstrumentAreaManager { get; private set; }
        public EventAreaHandler EventAreaManager { get; private set; }

        ///<summary>Gets or sets the selected track that the pattern belongs to.</summary>
        public Track UseTrack
        {
            get
            {
                return InstrumentAreaManager.UseTrack;
            }
            set
            {
                InstrumentAreaManager.UseTrack = value;
            }
        }

        ///<summary>Gets or sets the selected tool.</summary>
        public ToolButton Tool
        {
            get
            {
                return InstrumentAreaManager.Tool;
            }
            set
            {
                InstrumentAreaManager.Tool = value;
                EventAreaManager.Tool = value;
            }
        }

        ///<summary>Gets or sets the current snap.</summary>
        public Snap CurrentSnap
        {
            get
            {
                return InstrumentAreaManager.CurrentSnap;
            }
            set
            {
                InstrumentAreaManager.CurrentSnap = value;
                EventAreaManager.CurrentSnap = value;
            }
        }

        ///<summary>Gets or sets the selected pattern.</summary>
        public Pattern SelectedPattern
        {
            get
            {
                return  InstrumentAreaManager.SelectedPattern;
            }
            // Both areas always receive the pattern. A pattern with notes opens the note area, and
            // one with only events opens the event area. A null or empty pattern leaves the
            // current mode unchanged.
            set
            {
                InstrumentAreaManager.SelectedPattern = value;
                EventAreaManager.SelectedPattern = value;


                if (value != null)
                {
                    if (value.NoteCount > 0)
                    {
                        EditEventParameterEdit(false);
                    }
                    else if (value.Events.Count > 0)
                    {
                        EditEventParameterEdit(true);
                    }
                }
            }
        }
        #endregion

        #region Constructors
        public InstrumentAndEventAreaManagerWrapper(RaltaToCore core)
        {
            mCore = core;

            //Instantiate instrument area and event area.
            InstrumentAreaManager = new InstrumentAreaHandler();
            EventAreaManager = new EventAreaHandler();
        }
        #endregion

        ///<summary>Edit the event of the pattern.</summary>
        ///<param name="editEvent">True, if event is shown otherwhise event is hidden and notes render.</param>
        public void EditEventParameterEdit(bool editEvent)
        {
            //Determine if event is shown. And if notes are rendered or not.
            InstrumentAreaManager.Active = !editEvent;
            // Exactly one area is active; the forwarding methods below rely on this to choose a
            // target.
            EventAreaManager.Active = editEvent;

            //Tell the host about that the event area is visible given the value of editEvent.
            if (mCore.ZSController.HostApplication.InstrumentRollInterface != null)
            {
                mCore.ZSController.HostApplication.InstrumentRollInterface.OnEventAreaVisible(editEvent);
            }

            //Tell the event area to set its camera bounds.
            if (!mFirstTime & editEvent)
            {
                mFirstTime = true;
                EventAreaManager.SetCameraBound(-100, 1536, -1, 3);
            }
        }

        /// <summary>
        /// Both areas receive the same context and undo manager so their edits share one undo
        /// history.
        /// </summary>
        internal void Initialize(HostContext hostContext, UndoRedoManager undoRedo)
        {
            InstrumentAreaManager.Initialize(hostContext, undoRedo);
            EventAreaManager.Initialize(hostContext, undoRedo);
        }

        internal void SetGraphicsHost(IGraphicsDisplay graphicsDisplay)
        {
            InstrumentAreaManager.SetGraphicsHost(graphicsDisplay);
            EventAreaManager.SetGraphicsHost(graphicsDisplay);
        }

        public void Dispose()
        {
            InstrumentAreaManager.Dispose();
            EventAreaManager.Dispose();
        }


        /// <summary>
        /// Goes to the note area when it is active, otherwise to the event area.
        /// </summary>
        internal void AnimateCameraToFillAllObjects()
        {
            if (InstrumentAreaManager.Active)
            {
                InstrumentAreaManager.AnimateCameraToFillAllObjects();
            }
            else
            {
                EventAreaManager.AnimateCameraToFillAllObjects();
            }
        }

        internal void MouseLeave()
        {
            if (InstrumentAreaManager.Active)
            {
                InstrumentAreaManager.MouseLeave();
            }
            else
            {
                EventAreaManager.MouseLeave();
            }
        }

        internal void MouseHover(double x, double y)
        {
            if (InstrumentAreaManager.Active)
            {
                InstrumentAreaManager.MouseHover(x, y);
            }
            else
            {
                EventAreaManager.MouseHover(x, y);
            }
        }

        public void AnimateCameraToToggleFillObjects()
        {
            if (InstrumentAreaManager.Active)
            {
                InstrumentAreaManager.AnimateCameraToToggleFillObjects();
            }
            else
            {
                EventAreaManager.AnimateCameraToToggleFillObjects();
            }
        }
    }
}
