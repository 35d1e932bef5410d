/*
 * Event arguments that carry one text message, which is set by the constructor and cannot be
 * changed from outside this class.
 */
using System;

namespace OblaTo.SoundEngine.Classes
{
    internal class PluginCalledEventArgs : EventArgs
    {
        #region CONSTRUCTORS

        public PluginCalledEventArgs(string message)
        {
            Message = message;
        }

        #endregion

        #region PROPERTIES

        public string Message { get; private set; }

        #endregion
    }
}
