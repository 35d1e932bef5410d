using System;

namespace OblaTo.SoundEngine.Classes
{
    /// <summary>
    /// Delegate method that is fired when a parameter Value just changed
    /// e.g.: could be used to update a GUI slider
    /// </summary>
    /// <param name="index">the index at which the changed parameter resides</param>
    /// <param name="newValue">the new parameter Value</param>
    public delegate void EventVstParameterChanged(int index, float newValue);
}
