#pragma warning disable 1591

namespace jp.valtelio.driver.midi.util
{
    /// <summary>
    /// Constants for debugging
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// TAG for logs
        /// </summary>
        public const string TAG = "MIDIDriver";
    }
}
