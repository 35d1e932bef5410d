/*
 * Assembly-internal license check with a full-version flag and a buy action.
 */
namespace ValraVo.Utils
{
    interface ILicenseManager
    {
        bool IsFullVersion { get; }

        void Buy();
    }
}
