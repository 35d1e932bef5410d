/*
 * Checks that preferences written by the preference manager read back from its save file, and that
 * a chosen graphics device is chosen again when stored settings load. The first test saves a long
 * value and then a short one, then loads, so any bytes left from the longer file would show up.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpDepend.Storage;
using ValraVo.Preference;
using Xunit;

namespace ValraVo.Tests.Core
{
    [Collection("SoundEngine")]
    public class PreferenceTests
    {
        /// <summary>
        /// Minimal preference named "Text" that stores its one string as the "Value" property, with
        /// no preview and no edit tabs.
        /// </summary>
        sealed class TextPreference : BasePreferenceObject
        {
            public string Text;
            public TextPreference(IValraVoApplication application) : base("Text", application) { }
            public override void OnSavePreference(CustomNode node) => node.AddProperty("Value", Text);
            public override void OnLoadPreference(CustomNode node) => Text = node.GetPropertyValue("Value");
            protected override IPreferencePreview OnPreviewCreate() => null;
            protected override void OnPreviewDisposed() { }
            protected override void OnEditCreate(List<IPreferenceValueEdit> tabs) { }
            protected override void OnEditDisposed(List<IPreferenceValueEdit> tabs) { }
        }

        [Fact]
        public void ShorterPreferencesSavedOverLongerOnesLeaveNothingOfTheOldFile()
        {
            using (var rig = new CoreRig())
            {
                var manager = new PreferenceManager(rig);
                // Four hundred characters make the first save far longer than the second, so a
                // leftover of it would contain a run of 'x'.
                var preference = new TextPreference(rig) { Text = new string('x', 400) };
                manager.AddPreference(preference);
                manager.Save();

                preference.Text = "short";
                manager.Save();
                // Cleared so the assertion proves Load took the value from the file.
                preference.Text = null;
                manager.Load();

                Assert.Equal("short", preference.Text);
                Assert.DoesNotContain("xxx", File.ReadAllText(rig.GetNativePath("Preferences.prefs")));
            }
        }

        [Fact]
        public void ChosenGraphicsDeviceIsTakenAgainWhenTheSettingsLoad()
        {
            using (var rig = new CoreRig())
            {
                // Picks the last graphics plugin, whose device the assertion expects to be named
                // "Second"; loading storage must then select it again.
                rig.IC.SetGraphicsDevice(rig.Core.GraphicsManager.Plugins.Last());
                rig.Core.mStorageManager.LoadStorage();

                Assert.Equal("Second", rig.Core.GraphicsManager.CurrentDevice.GraphicDevice.DeviceName);
            }
        }
    }
}
