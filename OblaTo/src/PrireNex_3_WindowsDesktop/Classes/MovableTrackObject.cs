/*
 * Reports mouse drags on an element as positions and offsets relative to a parent element, without
 * moving anything itself. The constructor hooks preview mouse down, move and up, plus the wheel,
 * on the element. Mouse down captures the mouse and resets the running offset. Each move adds its
 * step to that offset and raises OnMouseMove with the total and the current point. Mouse up
 * releases capture and reports the total. Stylus-promoted input is ignored, and subscribers do the
 * actual repositioning.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SoundEngine3.Debug;

namespace PrireNex_3_WindowsDesktop.Classes
{
  /// <summary>
  /// Represents an UI Element which can be moved in a parent canvas.  
  /// </summary>
  public class MovableTrackObject
  {
    private UIElement mParentElement;
    private UIElement mElement;

    /// <summary>
    /// True only between a successful capture on mouse down and the next mouse up; moves outside
    /// that span are ignored.
    /// </summary>
    private bool mMoving;
    private Point mLastMousePoint;
    /// <summary>
    /// Offset accumulated since the last press, e.g. moves from (10,10) to (13,10) to (13,15) give
    /// (3,5).
    /// </summary>
    private Point mDeltaPoint;

    public event Action<Point, MouseWheelEventArgs> OnMouseWheel;
    public event Action<Point, MouseEventArgs> OnMouseDown;
    public event Action<Point, Point, MouseEventArgs> OnMouseMove;
    public event Action<Point, Point, MouseEventArgs> OnMouseUp;

    public MovableTrackObject(UIElement parentElement, UIElement element)
    {
      mParentElement = parentElement;
      mElement = element;

      mElement.PreviewMouseDown += ZReference_MouseDown;
      mElement.PreviewMouseMove += ZReference_MouseMove;
      mElement.PreviewMouseUp += ZReference_MouseUp;

      mElement.MouseWheel += mElement_MouseWheel;
    }

    private void mElement_MouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (OnMouseWheel != null)
      {
        var position = e.GetPosition(mParentElement);
        OnMouseWheel.Invoke(position, e);
      }
    }

    private void ZReference_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.StylusDevice == null)
      {
        // If the subtree capture fails, a warning is logged and no drag starts, so mMoving keeps
        // its previous value.
        if (!Mouse.Capture(mElement, CaptureMode.SubTree))
        {
          Log.Warning(this, "A UIElement (" + mElement.GetType().Name + ") was not able to be movable.");
          return;
        }

        if ((mMoving = mElement.CaptureMouse()))
        {
          mLastMousePoint = e.GetPosition(mParentElement);

          mDeltaPoint.X = 0;
          mDeltaPoint.Y = 0;

          if (OnMouseDown != null)
            OnMouseDown.Invoke(mLastMousePoint, e);
        }
        else
        {
          Log.Warning(this, "A UIElement (" + mElement.GetType().Name + ") was not able to move on mouse down.");
        }
      }
    }

    private void ZReference_MouseMove(object sender, MouseEventArgs e)
    {
      if (e.StylusDevice == null)
      {
        if (mMoving)
        {
          var newPoint = e.GetPosition(mParentElement);

          var delta = newPoint - mLastMousePoint;
          mDeltaPoint += delta;

          if (OnMouseMove != null)
            OnMouseMove.Invoke(mDeltaPoint, newPoint, e);

          // Updated after the event so the next step is measured from this point.
          mLastMousePoint = newPoint;
        }
      }
    }

    private void ZReference_MouseUp(object sender, MouseButtonEventArgs e)
    {
      if (e.StylusDevice == null)
      {
        // Capture is released and the drag ends even if none started; OnMouseUp receives whatever
        // offset remains from the last press.
        mElement.ReleaseMouseCapture();
        mMoving = false;

        if (OnMouseUp != null)
        {
          var newPoint = e.GetPosition(mParentElement);
          OnMouseUp.Invoke(mDeltaPoint, newPoint, e);
        }
      }
    }
  }
}
