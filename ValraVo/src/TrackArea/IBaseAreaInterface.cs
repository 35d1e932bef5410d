/*
 * Contracts for sequencer areas. IBaseAreaInterface exposes the host context, the selector and the
 * selectable sequence objects, converts between screen and track coordinates, and reports mouse
 * and camera state. ISquencerEditor routes tool-specific mouse input, carried as TTrackArgs, to an
 * editor of TSequenceType objects. That editor owns a SelectorHandler and is set up with the
 * application and an undo manager.
 */
using SharpDepend.Datatypes;
using ValraVo.Sequencer;
using SoundEngine3.SequenceContent;
using ValraVo.DspPlugins;
using ValraVo.TrackArea;
using ValraVo.TrackArea.Events;

namespace ValraVo.TrackArea
{
    public interface IBaseAreaInterface
    {
        HostContext HostContext { get; }
        ISelector Selector { get; }

        int SequencerObjectCount();
        ITransformSequenceObject GetSequencerObject(int index);
        void DeselectObject(ISequenceObject sequenceObject);
        void SelectObject(ISequenceObject sequenceObject);
        bool IsObjectSelected(ISequenceObject sequenceObject);
        void MouseHover(double x, double y);
        void MouseLeave();
        /// <summary>
        /// GetScreenPosition and GetTrackPosition convert in opposite directions. GetTrackPositionX
        /// takes a snap flag, while the _NoSnap and Absolute variants take none.
        /// </summary>
        double GetScreenPositionX(double trackX);
        double GetScreenPositionY(double trackY);
        double GetTrackPositionX(double screen, bool snap);
        double GetTrackPositionY(double screenY);
        double GetTrackPositionX_NoSnap(double screen);
        double GetAbsoluteTrackPositionX(double screen);
        double GetAbsoluteTrackPositionY(double screen);
        bool IsSequenceObjectVisible(ITransformSequenceObject obj);
        double GetInRangeY(double height);
        double GetInRangeX(double position);
        void AnimateCameraPositionTo(double ppq);

        bool IsMouseDown { get; }
        bool IsCameraInAnimation { get; }
    }

    public interface ISquencerEditor<TTrackArgs, TSequenceType>
        where TTrackArgs : BaseAreaArgs
        where TSequenceType : ITransformSequenceObject
    {
        bool MobileOptimisedControls { get; set; }
        SelectorHandler<TSequenceType> SelectorHandler { get; }
		void Initialize(IValraVoApplication application, ValraVo.Commands.UndoRedoManager undoRedoManager);
		void MouseDown(ToolButton tool, TTrackArgs args);
		void MouseMove(ToolButton tool, TTrackArgs args);
		void MouseUp(ToolButton tool, TTrackArgs args);
		/// <summary>
		/// The location is passed by ref, so the editor can change the caller's TouchLocation.
		/// </summary>
		void MouseWheel(ref TouchLocation location);
    }
}
