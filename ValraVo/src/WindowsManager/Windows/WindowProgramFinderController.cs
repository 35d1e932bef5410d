/*
 * Controller for a searchable list of one DSP plugin's programs. Setting SelectedDsp updates the
 * view's title and current plugin. SearchPrograms refills the view with programs whose name
 * contains the search text, ignoring case, and UseProgram applies a chosen program.
 */
using System.Collections.Generic;
using SoundEngine3.DspPlugins;
using RaltaTo.Core.Utils;
namespace ValraVo.WindowsManager.Windows
{
    public class WindowProgramFinderController : Controller<IWindowProgramFinder>
    {
        private BaseDspPluginInstance mSelectedDsp;
        private List<int> mProgramHashCodes = new List<int>();
        public WindowProgramFinderController(IWindowProgramFinder viewer)
            : base(viewer)
        {
        }
        public BaseDspPluginInstance SelectedDsp
        {
            get
            {
                return mSelectedDsp;
            }
            set
            {
                // The view updates for a different plugin, or for the same plugin when
                // ProgramsEquals reports that its programs differ from the stored hash codes.
                if (mSelectedDsp != value || !ProgramsEquals(value))
                {
                    mSelectedDsp = value;
                    Viewer.Title = "Programs for " + mSelectedDsp.Name;
                    Viewer.CurrentDsp = value;
                }
            }
        }
        private bool ProgramsEquals(BaseDspPluginInstance left)
        {
            if (mProgramHashCodes.Count == left.Programs.Count)
            {
                for (int i = left.Programs.Count - 1; i >= 0; --i)
                    if (mProgramHashCodes[i] != left.Programs[i].GetHashCode())
                        return false;
                return true;
            }
            return false;
        }
        public void SearchPrograms(string search)
        {
            Viewer.OnProgramsCleared();
            string search1 = search.ToLower();
            // Searches the plugin's live program list, so SelectedDsp must be set first.
            foreach (var par in mSelectedDsp.Programs)
            {
                if (par.Name.ToLower().Contains(search1))
                    Viewer.OnProgramAdded(par);
            }
        }
        public void UseProgram(SoundEngine3.DspPlugins.Meta.Program program)
        {
            // A null program is ignored.
            if (program != null)
                program.UseProgram();
        }
    }
}
