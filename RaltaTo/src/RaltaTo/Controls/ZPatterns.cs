/*
 * Shows every pattern as a row in a scrolling list, with a name entry and an add button above it.
 * Clicking add only asks the core to create a pattern; the row appears when the core calls
 * OnCreatedPattern. Two dictionaries, view to pattern and pattern to view, are updated together on
 * every add and remove. All later callbacks look rows up by pattern through the second one. A
 * focus flag gates MIDI level updates, so rows animate only while this page is active.
 */
using System;
using System.Collections.Generic;
using static SharpDepend.Manager;
using SharpDepend;
using ValraVo.ApplicationInterface;
using Xamarin.Forms;
using ValraVo;
using RaltaTo.Classes.Primitives;
using RaltaTo.Classes;
using RaltaTo.Controls.Sub;
using SoundEngine3.SequenceContent;

namespace RaltaTo.Controls
{
       internal class ZPatterns : 
            Grid, 
            IPatternsInterface
    {
        private IValraVoApplication mApplication;

        private StackLayout patters;
        
        private Dictionary<ZPattern, Pattern> mAllPatterns;
        /// <summary>
        /// Kept in step with mAllPatterns; the lookups below use the Dictionary indexer, so a
        /// pattern not created through OnCreatedPattern throws KeyNotFoundException.
        /// </summary>
        private Dictionary<Pattern, ZPattern> mAllPatternsInv;

        /// <summary>
        /// Set and cleared by OnFocus and OnUnfocus; only OnMidiSignaled reads it.
        /// </summary>
        private bool mFocus;

        internal ZEntry NewPatternName;

        public ZPatterns()
        {
            // Row 0 holds the entry and add button at a fixed scaled height; row 1 is the scroll
            // area taking the rest.
            RowDefinitions.Add(new RowDefinition() { Height = XExt.XSize(60d) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            mAllPatterns = new Dictionary<ZPattern, Pattern>();
            mAllPatternsInv = new Dictionary<Pattern, ZPattern>();

            {
                var sl = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal
                };
                Children.Add(sl);

                NewPatternName = new ZEntry()
                {
                    Text = "New pattern",
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                sl.Children.Add(NewPatternName);

                var add = new ZButton()
                {
                    ZBackgroundColor = GlobalColors.GreenButtonColor,
                    Text = "Add pattern"
                };
                add.Clicked += add_Clicked;
                add.WidthRequest = XExt.XSize(200d);
                sl.Children.Add(add);
            }

            {
                var scroll = new ScrollView() { Orientation = ScrollOrientation.Vertical };
                patters = new StackLayout();
                scroll.Content = patters;
                scroll.SetValue(Grid.RowProperty, 1);
                Children.Add(scroll);
            }

        }

        public string Name
        {
            get { return "Patterns"; }
        }

        public string Image
        {
            get { return "Images/Icons/menu_patterns.png"; }
        }

        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            mApplication.Core.ZSController.HostApplication.PatternsInterface = this;
        }

        public void OnFocus()
        {
            mFocus = true;
        }

        public void OnUnfocus()
        {
            mFocus = false;
        }

        void add_Clicked(object sender, EventArgs e)
        {
            // Uses whatever text the entry holds, which starts as "New pattern".
            mApplication.Core.ZSController.CreatePattern(NewPatternName.Text);
        }
        
        public void OnCreatedPattern(Pattern pattern)
        {
            var p = new ZPattern(mApplication, pattern);
            p.HeightRequest = XExt.XSize(60d);
            // Newest patterns go on top, so rows appear in reverse index order; both dictionaries
            // use Add, so creating the same pattern twice throws.
            patters.Children.Insert(0, p);
            mAllPatterns.Add(p, pattern);
            mAllPatternsInv.Add(pattern, p);
        }

        public void OnPatternUpdated(Pattern pattern)
        {
            mAllPatternsInv[pattern].Update();
        }

        public void OnRemovedPattern(Pattern pattern)
        {
            var p = mAllPatternsInv[pattern];
            patters.Children.Remove(p);
            mAllPatterns.Remove(p);
            mAllPatternsInv.Remove(pattern);
        }

        public void OnMidiSignaled(Pattern pattern, double level)
        {
            if (mFocus)
            {
                // MIDI levels are dropped while unfocused.
                mAllPatternsInv[pattern].MidiSignaled(level);
            }
        }

        public void OnClearAllPatternHighlights()
        {
            foreach (var pair in mAllPatternsInv)
            {
                pair.Value.Highlight = false;
            }
        }

        public void OnPatternHighlighted(Pattern pattern, bool highlight)
        {
            mAllPatternsInv[pattern].Highlight = highlight;
        }

        public void OnPatternSelected(Pattern pattern)
        {
            // A null pattern selects nothing, and the loop then deselects every row.
            if (pattern != null)
                mAllPatternsInv[pattern].Selected = true;

            foreach (var pair in mAllPatternsInv)
            {
                if (pair.Value.Pattern != pattern)
                    pair.Value.Selected = false;
            }
        }

        public void OnPatternColorChanged(Pattern pattern, SharpDepend.Datatypes.Color color)
        {
            mAllPatternsInv[pattern].Update();
        }

        public void OnPatternIndexChanged(Pattern pattern, int newIndex)
        {
            // Throws away the old row and builds a new one rather than moving it.
            OnRemovedPattern(pattern);

            var p = new ZPattern(mApplication, pattern);
            p.HeightRequest = XExt.XSize(60d);
            // Count minus newIndex keeps the reverse order: with three rows, removal leaves two,
            // and newIndex 2 inserts at position 0, the top.
            patters.Children.Insert(patters.Children.Count -newIndex, p);
            mAllPatterns.Add(p, pattern);
            mAllPatternsInv.Add(pattern, p);

            p.Update();
        }
    }
}
