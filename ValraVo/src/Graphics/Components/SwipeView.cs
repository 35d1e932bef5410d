/*
 * Implements a vertically scrolling panel that is dragged by touch or mouse and keeps sliding
 * after release. Its child components live in a private list, not in the base panel's parts, so
 * input handlers and Render walk that list themselves. Mouse moves with pointer id 0 store a
 * per-frame offset, and each Render adds it to PositionY, clamps it, then shrinks it. Each child's
 * layout is temporarily rewritten to absolute, scrolled coordinates for its own Render and
 * restored afterwards.
 */
using System;
using System.Collections.Generic;
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;
using SharpDepend;
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.Components {
    public class SwipeView : Panel {
        /// <summary>
        /// Determines if the view was moving in touch-mode.
        /// </summary>
        public bool WasMoving {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the Y-Position.
        /// </summary>
        public double PositionY;

        /// <summary>
        /// When true, percent-sized children scale both axes by the parent's width rather than
        /// width and height separately.
        /// </summary>
        public bool FormSpecial {
            get;
            set;
        }

        /// <summary>
        /// Every child added through AddComponent lives here, and this list, not the base parts,
        /// drives rendering and input forwarding.
        /// </summary>
        private List<BaseObject> m_contentComponents = new List<BaseObject>();

        /// <summary>
        /// Scratch storage for one child's X, Y, Width and Height while its layout is replaced
        /// during Render.
        /// </summary>
        private double[] org = new double[4];

        /// <summary>
        /// Press position, kept for the whole drag so the 5-unit movement threshold is measured
        /// from it.
        /// </summary>
        private double m_mouseX_FirstStart;
        private double m_mouseY_FirstStart;
        private bool m_mouse_down;
        /// <summary>
        /// Last seen pointer position, updated on every move so deltas are per event.
        /// </summary>
        private double m_mouseX_Start;
        private double m_mouseY_Start;

        /// <summary>
        /// Scroll step applied per frame, in percent of ActualHeight; Render shrinks it each frame,
        /// which gives the flick its inertia.
        /// </summary>
        private double m_offsetPixelsY;

        private double PositionY_last;

        public SwipeView(BasicGuiManager engineCore) : this(engineCore, false) { }

        public SwipeView(BasicGuiManager engineCore, bool isPart) : base(engineCore, isPart) { }

        public override bool OnMouseDown(double x, double y, int id) {
            // Walks from the last-added child down, so the child drawn on top gets the press
            // first; the first one that handles it stops the walk.
            for (int a = m_contentComponents.Count - 1; a >= 0; a--) {
                if (m_contentComponents[a].MouseDown(x, y, id)) return true;
            };

            m_mouse_down = true;
            if (id == 0) {
                m_mouseX_Start = x;
                m_mouseY_Start = y;
                m_mouseX_FirstStart = x;
                m_mouseY_FirstStart = y;
                PositionY_last = PositionY;
            }
            // The press is always consumed, even when no child took it.
            return true;
        }

        public override void OnMouseMove(double x, double y, int id) {
            for (int a = m_contentComponents.Count - 1; a >= 0; a--) {
                m_contentComponents[a].MouseMove(x, y, id);
            }

            if (m_mouse_down && id == 0) {
                // Delta since the previous move event, not since the press.
                double currentOffsetY = y - m_mouseY_Start;

                m_mouseY_Start = y;
                if (y - m_mouseY_FirstStart > 5 ||
                    y - m_mouseY_FirstStart < -5) {
                    WasMoving = true;
                }

                // Converts pixels to percent of the view's height, e.g. a 20-pixel drag on a
                // 400-high view gives 100 / 400 * 20 = 5.
                m_offsetPixelsY = 100.0 / (double)ActualHeight * currentOffsetY;
            }

            base.OnMouseMove(x, y, id);
        }

        public override void OnMouseUp(double x, double y, int id) {
            for (int a = m_contentComponents.Count - 1; a >= 0; a--) {
                m_contentComponents[a].MouseUp(x, y, id);
            }

            // The offset is left untouched, so a flick keeps scrolling after release.
            if (m_mouse_down) {
                m_mouse_down = false;
                WasMoving = false;
            }

            base.OnMouseUp(x, y, id);
        }

        public override void AddComponent(BaseObject component) {
            // A component can belong to only one parent.
            if (component.Parent != null) throw new Exception("This part has already a parent.");
            m_contentComponents.Add(component);
            component.Parent = this;
        }
        public override void RemoveComponent(BaseObject component) {
            m_contentComponents.Remove(component);
            component.Parent = null;
        }
        public override void ClearComponents() {
            for (int a = 0; a < m_contentComponents.Count; a++) {
                m_contentComponents[a].Parent = null;
            }
            m_contentComponents.Clear();
        }
        /// <summary>
        /// Returns PositionY to its value at the last id-0 press.
        /// </summary>
        public void ResetScroll() {
            PositionY = PositionY_last;
        }

        /// <summary>
        /// Lowest bottom edge (Y + Height) among children, in their own units; swipeUpdates uses it
        /// as the scroll limit.
        /// </summary>
        private double maxComponentHeightPos = 0;

        public override void Render(IGraphicsDevice canvas, Parent parent) {
            if (Visible) {
                Parent parent_panel = CalculateIntersection(this, parent);

                // With offset 5, PositionY moves by 5, then 4.55, 4.13 and so on, each frame
                // dividing by 1.1 until the step is within 0.1.
                if (this.m_offsetPixelsY > 0.1f || this.m_offsetPixelsY < -0.1f) {
                    this.PositionY += this.m_offsetPixelsY;
                    swipeUpdates();
                    this.m_offsetPixelsY /= 1.1f;
                }

                // Reset after swipeUpdates, so the clamp uses the extent measured in the previous
                // frame.
                maxComponentHeightPos = 0;
                base.Render(canvas, parent);
                for (int a = 0; a < m_contentComponents.Count; a++) {
                    Panel thisPanel;
                    // Each content component must be a Panel; the cast throws otherwise.
                    thisPanel = (Panel)m_contentComponents[a];
                    bool dimInProcent = thisPanel.DimensionInProcent;
                    // Turned off so the child's render treats the values computed below as
                    // absolute.
                    thisPanel.DimensionInProcent = false;

                    if (thisPanel.Height + thisPanel.Y > maxComponentHeightPos) maxComponentHeightPos = thisPanel.Y + thisPanel.Height;

                    org[0] = thisPanel.X;
                    org[1] = thisPanel.Y;
                    org[2] = thisPanel.Width;
                    org[3] = thisPanel.Height;
                    if (dimInProcent) {
                        if (FormSpecial) {
                            double availableWidth = parent_panel.Width;
                            thisPanel.X = availableWidth / 100 * thisPanel.X;
                            // PositionY is added before scaling, so it is in percent units; with
                            // width 300, Y 10 and PositionY -5, Y becomes 300 / 100 * 5 = 15.
                            thisPanel.Y = availableWidth / 100 * (thisPanel.Y + PositionY);
                            thisPanel.Width = availableWidth / 100 * thisPanel.Width;
                            thisPanel.Height = availableWidth / 100 * thisPanel.Height;
                        } else {
                            double availableWidth = parent_panel.Width;
                            double availableHeight = parent_panel.Height;
                            thisPanel.X = availableWidth / 100 * thisPanel.X;
                            thisPanel.Y = availableHeight / 100 * (thisPanel.Y + PositionY);
                            thisPanel.Width = availableWidth / 100 * thisPanel.Width;
                            thisPanel.Height = availableHeight / 100 * thisPanel.Height;
                        }
                    } else {
                        if (FormSpecial) {
                            thisPanel.X = thisPanel.X;
                            // In absolute units only Y is shifted by PositionY.
                            thisPanel.Y = thisPanel.Y + PositionY;
                            thisPanel.Width = thisPanel.Width;
                            thisPanel.Height = thisPanel.Height;
                        } else {
                            thisPanel.X = thisPanel.X;
                            thisPanel.Y = thisPanel.Y + PositionY;
                            thisPanel.Width = thisPanel.Width;
                            thisPanel.Height = thisPanel.Height;
                        }
                    }

                    thisPanel.Render(canvas, parent_panel);
                    // Restores the child's own layout so the next frame starts from its unscrolled
                    // values.
                    thisPanel.X = org[0];
                    thisPanel.Y = org[1];
                    thisPanel.Width = org[2];
                    thisPanel.Height = org[3];
                    thisPanel.DimensionInProcent = dimInProcent;
                }
            }
        }


        private void swipeUpdates() {
            // Going past the top pins PositionY at 0 and reverses the step at one sixteenth, e.g.
            // 8 becomes -0.5, giving a small bounce.
            if (PositionY > 0) {
                PositionY = 0;
                m_offsetPixelsY /= 16;
                m_offsetPixelsY = -m_offsetPixelsY;
            } else
            if (PositionY < -maxComponentHeightPos + 80) {
                PositionY = -maxComponentHeightPos + 80;
                m_offsetPixelsY /= 16;
                m_offsetPixelsY = -m_offsetPixelsY;
            }
        }
    }
}
