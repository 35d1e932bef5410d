/*
 * Controller for a searchable list of one DSP plugin's parameters. Setting SelectedDsp rebuilds
 * the editable listbox controls when the plugin or its parameter list changes, and the plugin's
 * OnParameterCountChanged triggers another rebuild. A list of parameter hash codes taken at each
 * rebuild lets the setter tell a changed parameter list from an unchanged one. SearchParameters
 * filters the built controls by label without rebuilding them.
 */
using System.Collections.Generic;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Core.DspHost;
using RaltaTo.Core.Utils;
namespace ValraVo.WindowsManager.Windows
{
    public class WindowParameterFinderController : Controller<IWindowParameterFinder>
    {
        private IValraVoApplication mApplication;
        private List<IParameterControl> mAllAvailableDspParameters;
        private BaseDspPluginInstance mSelectedDsp;
        /// <summary>
        /// Hash codes of the selected plugin's parameters, in list order, taken at the last
        /// rebuild.
        /// </summary>
        private List<int> mParameterHashCodes = new List<int>();
        public WindowParameterFinderController(IValraVoApplication application, IWindowParameterFinder viewer)
            : base(viewer)
        {
            mApplication = application;
            mAllAvailableDspParameters = new List<IParameterControl>(128);
        }
        public BaseDspPluginInstance SelectedDsp
        {
            get
            {
                return mSelectedDsp;
            }
            set
            {
                // Rebuilds for a different plugin, or for the same plugin when its parameters no
                // longer match the stored codes. For example, 3 stored codes against 4 parameters
                // fails the count check.
                if (mSelectedDsp != value || !ParametersEquals(value))
                {
                    if (mSelectedDsp != null)
                        mSelectedDsp.OnParameterCountChanged -= MSelectedDsp_OnParameterCountChanged;
                    mSelectedDsp = value;
                    mSelectedDsp.OnParameterCountChanged += MSelectedDsp_OnParameterCountChanged;
                    // Clears the stored codes so that ApplyParametersToUI refills them from
                    // scratch.
                    mParameterHashCodes.Clear();
                    Viewer.Title = "Parameters for " + mSelectedDsp.Name;
                    ApplyParametersToUI();
                }
            }
        }
        private void ApplyParametersToUI()
        {
            // Old controls are disposed before the view and the list are emptied, so none outlive
            // a rebuild.
            foreach (var par in mAllAvailableDspParameters)
                par.Dispose();
            Viewer.OnControlsCleared();
            mAllAvailableDspParameters.Clear();
            foreach (ParameterProperties par in mSelectedDsp.Parameters)
            {
                mParameterHashCodes.Add(par.GetHashCode());
                // Skips parameters carrying the ContentFileType flag: OR-ing the flag changes the value
                // only when it is absent. Their hash codes are still recorded, so the snapshot
                // covers the full list.
                if (par.Flags != (par.Flags | ParameterPropertiesFlags.ContentFileType))
                {
                    var control = mApplication.Core.ControlFactory.CreateControl(ParameterControl.ParameterListboxItem, par, mApplication, new ParameterListboxItemDescription() { Editable = true });
                    mAllAvailableDspParameters.Add(control);
                    Viewer.OnControlAdded(control);
                }
            }
        }
        private void MSelectedDsp_OnParameterCountChanged()
        {
            ApplyParametersToUI();
        }
        private bool ParametersEquals(BaseDspPluginInstance left)
        {
            if (mParameterHashCodes.Count == left.Parameters.Count)
            {
                // Compares position by position from the end, so a change in order also counts as
                // a change.
                for (int i = left.Parameters.Count - 1; i >= 0; --i)
                    if (mParameterHashCodes[i] != left.Parameters[i].GetHashCode())
                        return false;
                return true;
            }
            return false;
        }
        public void SearchParameters(string search)
        {
            Viewer.OnControlsCleared();
            string search1 = search.ToLower();
            foreach (var par in mAllAvailableDspParameters)
            {
                // Case-insensitive substring match on the label through ToLower, so an empty
                // search shows every control. The controls stay in mAllAvailableDspParameters,
                // which lets a cleared search bring them back.
                if (par.Parameter.Label.ToLower().Contains(search1))
                    Viewer.OnControlAdded(par);
            }
        }
        internal void InsertState(bool isInserting)
        {
            foreach (var p in mAllAvailableDspParameters)
                p.InsertParameterControlState(isInserting);
        }
    }
}
