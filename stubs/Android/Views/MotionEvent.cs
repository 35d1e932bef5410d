// Stand-in for Android.Views.MotionEvent (Mono.Android): one touch event of one or more pointers.
namespace Android.Views
{
    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float[] mX;
        readonly float[] mY;

        MotionEvent(MotionEventActions action, float[] x, float[] y)
        {
            Action = action;
            mX = x;
            mY = y;
        }

        /// <summary>
        /// A touch of one pointer at (x, y) on the screen.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
        {
            // Ignores downTime, eventTime and metaState, which Android's MotionEvent keeps and
            // reports.
            return new MotionEvent(action, new[] { x }, new[] { y });
        }

        public MotionEventActions Action { get; private set; }

        public MotionEventActions ActionMasked
        {
            get { return Action & MotionEventActions.Mask; }
        }

        public int ActionIndex
        {
            get { return ((int)Action & 0xff00) >> 8; }
        }

        public int PointerCount
        {
            get { return mX.Length; }
        }

        public int GetPointerId(int pointerIndex)
        {
            // The id equals the index here; Android keeps an id with its pointer, so ids can
            // differ from indexes.
            return pointerIndex;
        }

        public float GetX()
        {
            return mX[0];
        }

        public float GetY()
        {
            return mY[0];
        }

        public float GetX(int pointerIndex)
        {
            return mX[pointerIndex];
        }

        public float GetY(int pointerIndex)
        {
            return mY[pointerIndex];
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255
    }

    [System.Flags]
    public enum MetaKeyStates
    {
        None = 0
    }
}
