/*
 * Edits a script's metadata (name, version and menu path) for a view. Setting Script copies the
 * current values into the Ready properties and pushes them to the viewer. SetVersion then
 * validates one typed version part at a time, rebuilds ReadyVersion with that part and records in
 * mSuccess whether the part passed. Save copies the Ready values into the metadata and persists
 * it, but only while no part has failed. Script must be set before any other member is used, since
 * every getter and Save go through mScript.
 */
using SharpDepend.Datatypes;
using RaltaTo.Core.Utils;
using ValraVo.Scripts;
namespace ValraVo.WindowsManager.Windows
{
    public class ScriptMetaPropertiesController : Controller<IScriptMetaProperties>
    {
        /// <summary>
        /// One flag per version part, Value0 for major through Value3 for revision; Save proceeds
        /// only when every flag is set.
        /// </summary>
        private BitVector8 mSuccess = new BitVector8(true);
        /// <summary>
        /// Stays null until the Script setter runs, so reading ScriptName, Version or MenuItemPath
        /// before then throws a NullReferenceException.
        /// </summary>
        private Script mScript;
        public System.Version ReadyVersion { get; set; }
        public string ReadyScriptName { get; set; }
        public string ReadyMenuItemPath { get; set; }
        public string ScriptName
        {
            get
            {
                return mScript.MetaData.Name;
            }
        }
        public System.Version Version
        {
            get
            {
                return mScript.MetaData.Version;
            }
            set
            {
                mScript.MetaData.Version = value;
            }
        }
        public string MenuItemPath
        {
            get
            {
                return mScript.MetaData.MenuItemPath;
            }
            set
            {
                mScript.MetaData.MenuItemPath = value;
            }
        }
        /// <summary>
        /// Setting a script copies its metadata into the Ready values, which hold edits until Save
        /// writes them back.
        /// </summary>
        public Script Script
        {
            get
            {
                return mScript;
            }
            set
            {
                mScript = value;
                // mScript is assigned first because these getters read from it.
                ReadyScriptName = ScriptName;
                ReadyVersion = Version;
                ReadyMenuItemPath = MenuItemPath;
                Viewer.OnVersionSet(value.MetaData.Version);
                Viewer.OnScriptNameSet(value.MetaData.Name);
                Viewer.OnScriptMenuPathSet(value.MetaData.MenuItemPath);
            }
        }
        public ScriptMetaPropertiesController(IScriptMetaProperties viewer)
            : base(viewer)
        {
        }
        public void SetIcon(string path)
        {
        }
        public bool Save()
        {
            if (mSuccess.IsAllTrue)
            {
                // Only version and menu path are written back; the script name is shown but not
                // saved here.
                Version = ReadyVersion;
                MenuItemPath = ReadyMenuItemPath;
                mScript.MetaData.Save();
                return true;
            }
            return false;
        }
        public void SetVersion(string text, VersionPart verionPart)
        {
            int res;
            if (ValidateVersionPart(text, out res))
            {
                Viewer.OnVersionSuccess(true, verionPart);
                switch (verionPart)
                {
                    case VersionPart.Major:
                        // System.Version is immutable, so a whole new value is built and the other
                        // three parts are copied from the current ReadyVersion.
                        ReadyVersion = new System.Version(res, ReadyVersion.Minor, ReadyVersion.Build, ReadyVersion.Revision);
                        mSuccess.Value0 = true;
                        break;
                    case VersionPart.Minor:
                        ReadyVersion = new System.Version(ReadyVersion.Major, res, ReadyVersion.Build, ReadyVersion.Revision);
                        mSuccess.Value1 = true;
                        break;
                    case VersionPart.Build:
                        ReadyVersion = new System.Version(ReadyVersion.Major, ReadyVersion.Minor, res, ReadyVersion.Revision);
                        mSuccess.Value2 = true;
                        break;
                    case VersionPart.Revision:
                        ReadyVersion = new System.Version(ReadyVersion.Major, ReadyVersion.Minor, ReadyVersion.Build, res);
                        mSuccess.Value3 = true;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // On failure ReadyVersion keeps the last valid value for this part. Only the flag
                // is cleared, so Save refuses until this part is entered again with a valid
                // number.
                switch (verionPart)
                {
                    case VersionPart.Major:
                        mSuccess.Value0 = false;
                        break;
                    case VersionPart.Minor:
                        mSuccess.Value1 = false;
                        break;
                    case VersionPart.Build:
                        mSuccess.Value2 = false;
                        break;
                    case VersionPart.Revision:
                        mSuccess.Value3 = false;
                        break;
                    default:
                        break;
                }
                Viewer.OnVersionSuccess(false, verionPart);
            }
        }
        /// <summary>
        /// Accepts whole numbers from 0 to 65535 only; unparsable, negative or larger input fails.
        /// </summary>
        private bool ValidateVersionPart(string number, out int result)
        {
            // int.TryParse also accepts surrounding whitespace and a sign, so " +5" passes. "-1"
            // parses but fails the range test, and "70000" fails because it is above 65535.
            if (int.TryParse(number, out result))
            {
                if (result >= 0 && result <= 65535)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
