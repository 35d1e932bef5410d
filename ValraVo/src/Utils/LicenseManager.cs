/*
 * Holds one license object for the app plus the application reference. Initialize must run first,
 * because it supplies a fallback license and the application that the buy prompt needs. If the
 * license is not a full version, TellUserToBuyIfNoFullVersion queues a demo dialog through
 * ZSController.InvokeNowOrLater, and clicking OK queues License.Buy the same way.
 */
using System;
using RaltaTo.Core;
using static SharpDepend.Manager;

namespace ValraVo.Utils
{
    /// <summary>
    /// Fallback license: it never reports a full version, and Buy does nothing.
    /// </summary>
    class InternalLisence : ILicenseManager
    {
        public bool IsFullVersion { get { return false; } }
        public void Buy(){}
    }

    static class LicenseManager
    {
        static IValraVoApplication mApplication;
        static ILicenseManager mLicense;
        public static ILicenseManager License
        {
            get
            {
                return mLicense;
            }
            // The first value assigned is always kept. After that, a new value replaces it only if
            // it is an InternalLisence.
            set
            {
                if (mLicense == null)
                {
                    mLicense = value;
                }
                else
                {
                    if (mLicense != null && value is InternalLisence)
                    {
                        mLicense = value;  
                    }
                }
            }
        }

        internal static void Initialize(IValraVoApplication application)
        {
            if (License == null)
            {
                License = new InternalLisence();
            }
            mApplication = application;
        }

        internal static bool IsFullVersion
        {
            get
            {
                return License.IsFullVersion;
            }
        }

        internal static void TellUserToBuyIfNoFullVersion()
        {
            if (!IsFullVersion)
            {
                mApplication.Core.ZSController.InvokeNowOrLater(new Action(
                delegate()
                {
                    DialogManager.Show("This is demo version of Caltenex Studio.\nYou have to buy the full version to continue with the feature.",
                    "Demo", SharpDepend.DialogButtons.OK, SharpDepend.DialogIcon.None, UserWantToBuy);
                }));
            }
        }
        static void UserWantToBuy(SharpDepend.DialogButtonResult clickedButton, object parameter)
        {
            if (clickedButton == SharpDepend.DialogButtonResult.OK)
            {
                mApplication.Core.ZSController.InvokeNowOrLater(new Action(
                delegate()
                {
                    License.Buy();
                }));
            }
        }
    }
}
