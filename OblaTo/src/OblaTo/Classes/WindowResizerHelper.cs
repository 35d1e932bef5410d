/*
 * Gives a window its own drag, resize and caption-button behaviour. Dragging the resize element
 * changes the window size, three buttons minimize it, toggle maximize and close it, and pressing
 * on a panel moves it. The constructor wires every handler, and the button-down, move and
 * button-up handlers share the start size, the start mouse point and the pressed flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OblaTo.Classes
{
    class WindowResizerHelper
    {
        private Window mWindow;
        private UIElement mResizeElement;

        private double mWidthStart;
        private double mHeightStart;

        private System.Windows.Point mMouseStart;

        private bool mouseDown;

        public WindowResizerHelper(UIElement resizeElement, Button min, Button max, Button close, UIElement toPanel, Window window)
        {
            mResizeElement = resizeElement;

            mWindow = window;

            resizeElement.PreviewMouseLeftButtonDown += MouseWindowDown;
            resizeElement.PreviewMouseMove += MouseWindowMove;
            resizeElement.PreviewMouseLeftButtonUp += MouseWindowUp;

            min.Click += MinButton_Click;
            max.Click += MaxButton_Click;
            close.Click += CloseButton_Click;

            toPanel.MouseLeftButtonDown += Grid_MouseLeftButtonDown;
        }

        private void MouseWindowDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mouseDown = true;
            mWidthStart = mWindow.Width;
            mHeightStart = mWindow.Height;
            mMouseStart = e.GetPosition(mWindow);
            // The flag ends up as the result of the capture, so if capture fails, moves do
            // nothing. Capture keeps move and up events arriving after the pointer leaves the
            // element.
            mouseDown = mResizeElement.CaptureMouse();
        }

        private void MouseWindowMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (mouseDown)
            {
                // Positions are relative to the window, whose top-left corner stays put as Width
                // and Height change, so the offset from the start point is the drag distance.
                // Manual sizing stops content sizing from overriding the values set below.
                System.Windows.Point mousePoint = e.GetPosition(mWindow);
                mWindow.SizeToContent = System.Windows.SizeToContent.Manual;
                // Example: start width 400 and mouse moving from x 390 to 350 gives 360. The size
                // never drops below MinWidth plus 100, which is 100 when MinWidth is 0.
                mWindow.Width = Math.Max(mWidthStart + (mousePoint.X - mMouseStart.X), mWindow.MinWidth + 100);
                mWindow.Height = Math.Max(mHeightStart + (mousePoint.Y - mMouseStart.Y), mWindow.MinHeight + 100);
            }
        }

        private void MouseWindowUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mouseDown = false;
            mResizeElement.ReleaseMouseCapture();
        }

        private void MinButton_Click(object sender, RoutedEventArgs e)
        {
            mWindow.WindowState = System.Windows.WindowState.Minimized;
        }

        private void MaxButton_Click(object sender, RoutedEventArgs e)
        {
            mWindow.WindowState = (mWindow.WindowState == System.Windows.WindowState.Maximized) ? System.Windows.WindowState.Normal : System.Windows.WindowState.Maximized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            mWindow.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mWindow.DragMove();
        }
    }
}
