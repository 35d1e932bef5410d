/*
 * Holds selection display state (highlight, visibility, transform), a settings object that raises
 * an internal event when its one setting is assigned, and an abstract handler base whose static
 * property hands every caller the same settings instance, so a change there reaches every
 * subscriber.
 */
using System;
using ValraVo.Sequencer;
using SharpDepend.Datatypes;
using RaltaTo.Core;
using RaltaTo.Core.Utils;

namespace ValraVo.TrackArea
{
    public class TrackAreaHandlerSelector : ISelector
    {
        public bool Highlight { get; set; }
        public bool Visible { get; set; }
        public Vector4 Transform { get; set; }
    }
    /// <summary>
    /// Settings shared by every area handler through the static BaseAreaHandler.GlobalSettings.
    /// </summary>
    public class GlobalSettings
    {

        /// <summary>
        /// Internal, so only code in the same assembly can subscribe.
        /// </summary>
        internal event Action OnSettingChanged;
        void RaiseOnSettingChanged()
        {
            if (OnSettingChanged != null) OnSettingChanged();
        }
        bool mMobileOptimisedControls = false;
        public bool MobileOptimisedControls
        {
            get
            {
                return mMobileOptimisedControls;
            }
            // OnSettingChanged is raised on every assignment, even when the value is unchanged.
            set
            {
                mMobileOptimisedControls = value;
                RaiseOnSettingChanged();
            }
        }
    }
    public abstract class BaseAreaHandler
    {

        
        protected BaseAreaHandler()
        {
        }

        /// <summary>
        /// Get-only with an initializer, so the instance is created once and never replaced;
        /// subscriptions to its event last for the program's life.
        /// </summary>
        public static GlobalSettings GlobalSettings { get; } = new GlobalSettings();
    }
}
