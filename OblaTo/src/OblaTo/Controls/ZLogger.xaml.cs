/*
 * Shows log text in one tab per category and becomes the host application's logger interface once
 * Initialize runs. Each CommonLog call finds or lazily creates the category's TabContainer and
 * appends, clears or replaces its text. Each container builds its own tab, a reset button above a
 * scrolling rich text box, and scrolls to the bottom after every change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValraVo;
using ValraVo.ApplicationInterface;

namespace OblaTo.Controls
{
	/// <summary>
	/// ZLogger.xaml の相互作用ロジック
	/// </summary>
	public partial class ZLogger : UserControl, ILoggerInterface, IPage {
        public string Image { get { return "Images/Icons/menu_logger.png"; } }
        private IValraVoApplication mApplication;
        /// <summary>
        /// Keyed by category with the default case-sensitive string comparison, so "Audio" and
        /// "audio" get separate tabs.
        /// </summary>
        private Dictionary<string, TabContainer> mTabs;

        public ZLogger() {
            mTabs = new Dictionary<string, TabContainer>();
            InitializeComponent();
            Name = "Logger";
        }

        /// <summary>
        /// 初期化時呼び出し
        /// </summary>
        /// <param name="application"></param>
        public void Initialize(IValraVoApplication application) {
            mApplication = application;
            // Hands this control to the host application as its logger interface.
            mApplication.Core.ZSController.HostApplication.LoggerInterface = this;
        }

        public void OnFocus() {
        }

        public void OnUnfocus() {
        }

        public void CommonLog(string category, ValraVo.LogState state, string log) {
            // The first call for a category adds its tab, even for Clear: CommonLog("Audio",
            // Append, "x") creates an "Audio" tab, then appends x, and later calls reuse it.
            if (!mTabs.ContainsKey(category)) {
                mTabs.Add(category, new TabContainer(Tab, category, true));
            }
            TabContainer tabContainer = mTabs[category];
            switch (state) {
                case ValraVo.LogState.Append:
                    tabContainer.Append(log);
                    break;
                case ValraVo.LogState.Clear:
                    tabContainer.Clear();
                    break;
                case ValraVo.LogState.Set:
                    tabContainer.Set(log);
                    break;
                // Any other state is ignored, though the tab has already been created.
                default:
                    break;
            }
        }

        class TabContainer {
            ScrollViewer mScrollViewer;
            RichTextBox mTextarea;
            public TabContainer(TabControl tab, string category, bool resetable) {
                Grid g = new Grid();
                // A fixed 24-pixel row holds the reset button, and the star row gives the rest of
                // the height to the log.
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(24, GridUnitType.Pixel) });
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                Button butt = new Button();
                butt.Content = "Reset";
                butt.Click += new RoutedEventHandler(Clear_Click);
                Grid.SetRow(butt, 0);
                g.Children.Add(butt);

                mScrollViewer = new ScrollViewer();
                mScrollViewer.CanContentScroll = false;
                Grid.SetRow(mScrollViewer, 1);
                g.Children.Add(mScrollViewer);

                mTextarea = new RichTextBox();
                mTextarea.Foreground = Brushes.White;
                mTextarea.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                // Lines wrap at this fixed page width rather than at the box width, so wider text
                // needs the horizontal scrollbar.
                mTextarea.Document.PageWidth = 1000;
                mScrollViewer.Content = mTextarea;
                // The reset handler finds the text box through this Tag.
                butt.Tag = mTextarea;

                TabItem item = new TabItem();
                item.Header = category;
                item.Content = g;
                tab.Items.Add(item);
            }

            /// <summary>
            /// Empties the log shown in this tab when its reset button is clicked.
            /// </summary>
            private void Clear_Click(object sender, RoutedEventArgs e) {
                (((Button)sender).Tag as RichTextBox).Document.Blocks.Clear();
                mScrollViewer.ScrollToBottom();
            }

            internal void Append(string log) {
                mTextarea.AppendText(log);
                mScrollViewer.ScrollToBottom();
            }

            internal void Clear() {
                mTextarea.Document.Blocks.Clear();
                mScrollViewer.ScrollToBottom();
            }

            internal void Set(string log) {
                mTextarea.Document.Blocks.Clear();
                // Replaces all text at once and turns each line feed into a carriage return first;
                // Append adds text unchanged.
                mTextarea.AppendText(log.Replace('\n', '\r'));
                mScrollViewer.ScrollToBottom();
            }
        }
    }
}
