/*
 * A DSP profiler page that loads its markup and sets its name; its initialization and focus
 * handlers are empty.
 */
using System.Windows;
using System.Windows.Controls;
using ValraVo;
using ValraVo.ApplicationInterface;

namespace OblaTo.Controls {
    public partial class ZDspProfiler : UserControl, ValraVo.ApplicationInterface.IPage {
        /// <summary>
        /// No icon path is given for this page.
        /// </summary>
        public string Image { get { return null; } }
        public ZDspProfiler() {
            InitializeComponent();
            Name = "DspProfiler";
        }

        public void Initialize(ValraVo.IValraVoApplication application) {
        }

        public void OnFocus() {
        }

        public void OnUnfocus() {
        }
    }
}
