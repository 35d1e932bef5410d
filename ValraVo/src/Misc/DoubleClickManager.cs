/*
 * A value type that tracks clicks against a time window. Click records the time of a click that
 * lands outside the window and flags a double click for one that lands inside it. IsDoubleClicked
 * reports that flag only while the window from the recorded click is still open.
 */
using System;
namespace ValraVo.Misc
{
    public struct DoubleClickManager
    {
        private DateTime m_clicked1;

        /// <summary>
        /// Set by Click, and read through IsDoubleClicked only while the window is open.
        /// </summary>
        private bool m_doubleClicked;

        /// <summary>
        /// Gets if the object was double clicked
        /// </summary>
        public bool IsDoubleClicked
        {
            get
            {
                if (!IsFirstClicked)
                {
                    return false;
                }

                return m_doubleClicked;
            }
        }

        /// <summary>
        /// Gets if this was the first click
        /// </summary>
        public bool IsFirstClicked
        {
            get
            {
                return (DateTime.Now - m_clicked1) < MaxTimeIntervall;
            }
        }

        public TimeSpan MaxTimeIntervall { get; set; }

        public DoubleClickManager(int maxTimeInterval)
        {
            m_clicked1 = DateTime.MinValue;
            m_doubleClicked = false;
            // maxTimeInterval is in milliseconds; a default-constructed struct has a zero window,
            // so IsFirstClicked stays false.
            MaxTimeIntervall = new TimeSpan(0, 0, 0, 0, maxTimeInterval);
        }

        public void Click()
        {
            if (IsFirstClicked)
            {
                m_doubleClicked = true;
            }
            else
            {
                m_doubleClicked = false;
                m_clicked1 = DateTime.Now;
            }
        }
    }
}
