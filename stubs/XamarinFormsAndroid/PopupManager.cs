// Stand-in for the popup manager of Xamarin.Forms.Platform.Android: an activity receives the
// alerts and action sheets of its pages. No dialog is drawn here: each is written to logcat and
// left unanswered (whoever else receives the signal may answer it).
using System.Linq;
using Android.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    static class PopupManager
    {
        public static void Subscribe(Activity activity)
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(activity, Page.AlertSignalName, (page, alert) =>
                global::Android.Util.Log.Debug("Alert", alert.Title + ": " + alert.Message + " [" + Join(alert.Accept, alert.Cancel) + "]"));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(activity, Page.ActionSheetSignalName, (page, sheet) =>
                global::Android.Util.Log.Debug("ActionSheet", sheet.Title + " [" + Join(new[] { sheet.Destruction }.Concat(sheet.Buttons).Concat(new[] { sheet.Cancel }).ToArray()) + "]"));
        }

        public static void Unsubscribe(Activity activity)
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(activity, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(activity, Page.ActionSheetSignalName);
        }

        static string Join(params string[] buttons)
        {
            return string.Join(", ", buttons.Where(b => b != null));
        }
    }
}
