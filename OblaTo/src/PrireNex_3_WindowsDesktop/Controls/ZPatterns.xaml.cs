/*
 * Hosts the list of pattern controls and keeps it in step with the controller.
 * Initialize(application) registers this object as the controller's patterns interface, and from
 * then on the controller drives it through the On* callbacks. mAllPatterns maps each Pattern to
 * its ZPattern and has to match PatternsPlaceholder's children, so AddPattern, RemovePattern and
 * OnPatternIndexChanged each update both. Most callbacks index the dictionary directly, so they
 * expect a pattern that was added through OnCreatedPattern and not yet removed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ValraVo;
using RaltaTo.Core.Utils;
using SoundEngine3.SequenceContent;
using ValraVo.ApplicationInterface;
using OblaTo.Controls;

namespace PrireNex_3_WindowsDesktop.Controls
{
    public partial class ZPatterns : IPatternsInterface
    {
        public string Image
        {
            get
            {
                return "Images/Icons/menu_patterns.png";
            }
        }

        private IValraVoApplication mApplication;

        private Dictionary<Pattern, ZPattern> mAllPatterns;
        private List<RadioButton> mHighlightedTracks;

        private ZInstrumentRoll mDockInstrumentRoll;

        private int mNewPatternNumber;
        private Pattern mLastPattern;

        public ZPatterns()
        {
            this.InitializeComponent();

            this.Name = "Patterns";

            this.mAllPatterns = new Dictionary<Pattern, ZPattern>();
            this.mHighlightedTracks = new List<RadioButton>(64);
            this.mNewPatternNumber = 0;
        }

        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            mApplication.Core.ZSController.HostApplication.PatternsInterface = this;
        }
        public void OnFocus()
        {
        }
        public void OnUnfocus()
        {
        }
        
        private void Button_AddPattern_Click(object sender, RoutedEventArgs e)
        {
            // The post-increment uses the current number and then advances it. The first click
            // creates "New sampler 0" and the next "New sampler 1", and removing patterns never
            // frees a number for reuse.
            mApplication.Core.ZSController.CreatePattern("New sampler " + mNewPatternNumber++);
        }

        /// <summary>
        /// This parameterless overload reads HostWindow through mApplication, so
        /// Initialize(application) must have run first.
        /// </summary>
        public void Initialize()
        {
            mDockInstrumentRoll = mApplication.HostWindow.GetBaseDock<ZInstrumentRoll>();
        }
        public void OnCreatedPattern(Pattern pattern)
        {
            AddPattern(pattern);
        }
        public void OnPatternUpdated(Pattern pattern)
        {
            ChangePattern(pattern);
        }
        public void OnRemovedPattern(Pattern pattern)
        {
            RemovePattern(pattern);
        }
        /// <summary>
        /// Clears every control's selection first, then marks only the given pattern. Null leaves
        /// nothing selected, and a pattern without a control throws KeyNotFoundException.
        /// </summary>
        public void OnPatternSelected(Pattern pattern)
        {
            foreach(var button in this.mAllPatterns)
            {
                button.Value.PatternSelected = false;
            }

            if (pattern != null)
            {
                mAllPatterns[pattern].PatternSelected = true;
            }
        }
        public void OnClearAllPatternHighlights()
        {
            foreach(var pattern in mAllPatterns)
            {
                pattern.Value.Highlight = false;
            }
        }
        public void OnPatternHighlighted(Pattern pattern, bool highlight)
        {
            // The condition fails only when both this pattern and the previous one are null. A
            // null that follows a non-null pattern changes no control but records null as the last
            // pattern.
            if (pattern != mLastPattern || pattern != null)
            {
                if (pattern != null)
                {
                    mAllPatterns[pattern].Highlight = highlight;
                }

                mLastPattern = pattern;
            }
        }
        public void OnPatternColorChanged(Pattern pattern, SharpDepend.Datatypes.Color color)
        {
            mAllPatterns[pattern].UpdateColor();
        }

        #region Internal Events
        /// <summary>
        /// The control joins the panel and the dictionary, and the new pattern then becomes the
        /// controller's selected pattern straight away. Dictionary.Add throws if the pattern
        /// already has a control.
        /// </summary>
        private void AddPattern(Pattern pattern)
        {
            ZPattern button = new ZPattern(mApplication, pattern);

            PatternsPlaceholder.Children.Add(button);
            mAllPatterns.Add(pattern, button);
            button.OnPatternSelected += button_OnPatternSelected;

            button_OnPatternSelected(pattern);
        }
        private void ChangePattern(Pattern pattern)
        {
            var button = mAllPatterns[pattern];
            button.ButtonSelector.Content = pattern.Name;
            button.UpdateColor();
        }
        private void button_OnPatternSelected(Pattern selectedPattern)
        {
            mApplication.Core.ZSController.SelectedPattern = selectedPattern;
        }
        private void RemovePattern(Pattern pattern)
        {
            var button = mAllPatterns[pattern];
            // Unsubscribed before the control is dropped, so the removed control keeps no handler
            // pointing back into this list.
            button.OnPatternSelected -= button_OnPatternSelected;

            PatternsPlaceholder.Children.Remove(button);
            mAllPatterns.Remove(pattern);
        }
        #endregion

        public void OnPatternIndexChanged(Pattern pattern, int newIndex)
        {
            var button = mAllPatterns[pattern];
            // Removal comes first, so newIndex counts positions among the remaining children.
            // Moving the first of four controls to index 2 puts it third.
            PatternsPlaceholder.Children.Remove(button);
            PatternsPlaceholder.Children.Insert(newIndex, button);
        }

        public void OnMidiSignaled(Pattern pattern, double level)
        {
            // Unlike the other callbacks, this one accepts unknown patterns and silently drops
            // their level.
            if (mAllPatterns.ContainsKey(pattern))
            {
                mAllPatterns[pattern].MidiLevel = level;
            }
        }
    }
}
