/*
 * An entry in a folder listing: a path flagged as file or folder, where a blank path prints as the
 * parent link "../".
 */
namespace ValraVo.WindowsManager.Windows
{
    public struct OnedriveItem
    {
        public string Path;
        public bool IsFile;
        public bool IsFolder
        {
            get
            {
                return !IsFile;
            }
        }
        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(Path)) return "../";
            return Path;
        }
    }
}
