/*
 * Collects the removal, mouse, transform-change and render events of an object, each paired with
 * an internal Run method that code in the same assembly calls to raise it, while outside code can
 * only subscribe. Each Run method first checks for subscribers, so raising an event with no
 * handlers attached does nothing. For the one event that returns a value, raising it with no
 * handlers yields false.
 */
using SharpDepend;
using SharpDepend.Datatypes;
using System;

namespace ValraVo.Graphics.Components
{
    public class BaseObjectEvents
    {
        public event EventOnRemoved OnRemoved;
        /// <summary>
        /// Handlers receive the removed object itself, so one handler shared by several objects can
        /// tell which one left.
        /// </summary>
        internal void RunOnRemoved(BaseObject removedObject)
        {
            if (OnRemoved != null)
                OnRemoved(removedObject);
        }
        
        #region Mouse Events

        public event EventOnMousePressedAction OnMousePressing2;
        /// <summary>
        /// Unlike the other mouse events, this one reports back a bool; with several handlers
        /// attached, the multicast delegate returns only the last handler's result.
        /// </summary>
        internal bool RunOnMousePressing2(object sender, double x, double y, int id)
        {
            return OnMousePressing2 != null ? OnMousePressing2(sender, x, y, id) : false;
        }

        public event EventOnMouseAction OnMousePressing;
        internal void RunOnMousePressing(object sender, double x, double y, int id)
        {
            if (OnMousePressing != null)
                OnMousePressing(sender, x, y, id);
        }

        public event EventOnMouseAction OnMouseMoving;
        internal void RunOnMouseMoving(object sender, double x, double y, int id)
        {
            if (OnMouseMoving != null)
                OnMouseMoving(sender, x, y, id);
        }

        public event EventOnMouseAction OnMouseUnpressing;
        internal void RunOnMouseUnpressing(object sender, double x, double y, int id)
        {
            if (OnMouseUnpressing != null)
                OnMouseUnpressing(sender, x, y, id);
        }

        public event EventOnMouseAction OnMousePressedOnFirstPanel;
        internal void RunOnMousePressedOnFirstPanel(object sender, double x, double y, int id)
        {
            if (OnMousePressedOnFirstPanel != null)
                OnMousePressedOnFirstPanel(sender, x, y, id);
        }
        #endregion

        #region Change Events

        public event Action OnPositionChanged;
        internal void RunOnPositionChanged()
        {
            if (OnPositionChanged != null)
                OnPositionChanged();
        }

        public event Action OnRotationChanged;
        internal void RunOnRotationChanged()
        {
            if (OnRotationChanged != null)
                OnRotationChanged();
        }

        public event Action OnScaleChanged;
        internal void RunOnScaleChanged()
        {
            if (OnScaleChanged != null)
                OnScaleChanged();
        }

        #endregion

        public event Action<IGraphicsDevice, Parent> OnRender;
        /// <summary>
        /// The device and parent reach handlers unchanged; with no subscriber this call draws
        /// nothing.
        /// </summary>
        internal void RunOnRender(IGraphicsDevice canvas, Parent parent)
        {
            if (OnRender != null)
                OnRender(canvas, parent);
        }
    }
}
