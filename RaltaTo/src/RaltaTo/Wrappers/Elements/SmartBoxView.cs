/*
 * Extends BoxView with four touch events that outside code raises through public methods. Each
 * event passes the box itself as sender and 0 as its long argument.
 */
namespace RaltaTo.Wrappers.Elements
{
    using System;
    using Xamarin.Forms;

    public class SmartBoxView : BoxView
    {
        public event EventHandler<long> TouchHover;
        public event EventHandler<long> TouchLeave;
        public event EventHandler<long> TouchDown;
        public event EventHandler<long> TouchUp;

        /// <summary>
        /// Each Raise method checks for subscribers first, so calling it with no handlers does
        /// nothing.
        /// </summary>
        public void RaiseHover()
        {
            if (TouchHover != null)
            {
                TouchHover(this, 0);
            }
        }

        public void RaiseLeave()
        {
            if (TouchLeave != null)
            {
                TouchLeave(this, 0);
            }
        }

        public void RaiseDown()
        {
            if (TouchDown != null)
            {
                TouchDown(this, 0);
            }
        }

        public void RaiseUp()
        {
            if (TouchUp != null)
            {
                TouchUp(this, 0);
            }
        }

    }
}
