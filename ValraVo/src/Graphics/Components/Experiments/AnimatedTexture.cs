/*
 * Plays a sprite-sheet animation by sliding one oversized child texture panel behind this panel so
 * that one cell of the sheet lines up with it at a time. Frame count and row count size the child
 * in percent, and the current frame and current row shift it by negative whole-panel steps. Each
 * Render call adds to a timer while running and steps the frame forward once the timer passes
 * Delay. UpdateFrame either wraps or clamps the frame index, depending on Loop. A static
 * constructor registers the editable properties and the Start, Stop and frame-step event inputs,
 * whose static handlers cast the object back to this type.
 */
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;
using SharpDepend;
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.Components.Experiments
{
    public class AnimatedTexture : Panel
    {
        #region Properties
        /// <summary>
        /// Child panel that holds the whole sheet; its size and offsets are in percent of this
        /// panel, so 100 equals one panel width or height.
        /// </summary>
        private TexturePanel drawArea;
        private string ImagePath;

        /// <summary>
        /// FrameCount and Rows start at 1, so a new instance shows the sheet unscaled as a single
        /// cell.
        /// </summary>
        private int FrameCount = 1;
        private int FrameStart;
        private int FrameCurrent;
        private int Rows = 1;
        private int RowCurrent;

        /// <summary>
        /// Delay is compared against Timer, which grows by a fixed 10 on each Render call while
        /// running, so the frame rate follows how often Render is called.
        /// </summary>
        private double Delay = 100;
        private double Timer;

        private bool Loop;
        private bool Running;
        #endregion
        #region Initializing - Constructors
        /// <summary>
        /// A basic pixel element.
        /// </summary>
        /// <param name="engineCore">The LyaEngine object.</param>
        public AnimatedTexture(BasicGuiManager engineCore)
            : this(engineCore, false)
        {
        }

        /// <summary>
        /// A basic pixel element.
        /// </summary>
        /// <param name="engineCore">The LyaEngine object.</param>
        /// <param name="isPart">Should this object be a child element (acts as an transparent lookup for this parent object).</param>
        public AnimatedTexture(BasicGuiManager engineCore, bool isPart)
            : base(engineCore, isPart)
        {
            this.BackgroundColor = Color.Transparent;
            this.drawArea = new TexturePanel(EngineCore, true);
            this.drawArea.DimensionInProcent = true;
            this.drawArea.BackgroundColor = Color.White;
            this.drawArea.Width = 100;
            this.drawArea.Height = 100;
            // Added as a part (isPart true), so the sheet behaves as a child of this element
            // rather than a standalone object.
            this.AddPart(this.drawArea);
        }
        #endregion

        public override void LoadEntityProperties()
        {
            base.LoadEntityProperties();
        }

        public override void LoadEvents()
        {
            base.LoadEvents();
        }

        /// <summary>
        /// Runs after every change to FrameCurrent to bring it back into 0..FrameCount-1 and
        /// reposition the sheet. With FrameCount 4 and FrameCurrent 4, Loop sets it to 0; without
        /// Loop it stays at 3 and Running turns off. Any overshoot wraps to 0 or FrameCount-1, not
        /// by a modulo.
        /// </summary>
        private void UpdateFrame()
        {
            if (FrameCurrent >= FrameCount)
            {
                if (Loop)
                    FrameCurrent = 0;
                else
                {
                    FrameCurrent = FrameCount - 1;
                    Running = false;
                }
            }
            else if (FrameCurrent < 0)
            {
                if (Loop)
                    FrameCurrent = FrameCount - 1;
                else
                {
                    FrameCurrent = 0;
                    Running = false;
                }
            }

            // Moves the sheet left by one panel width per frame, so frame 3 puts X at -300 and
            // column 3 sits at this panel's origin.
            this.drawArea.X = (100 * FrameCurrent) * -1;
        }


        #region Property Methods
        private void SetRows(int callbackData)
        {
            Rows = callbackData;
            // A zero or negative row count is raised to 1, so the sheet height never drops below
            // one panel.
            if (Rows <= 0)
                Rows = 1;

            // Two rows make the sheet 200 percent tall, so each row fills exactly one panel
            // height.
            this.drawArea.Height = 100 * Rows;
        }

        private int GetRows()
        {
            return Rows;
        }


        private void SetStartFrame(int callbackData)
        {
            FrameStart = callbackData;
            if (FrameStart < 0)
                FrameStart = 0;
        }

        private int GetStartFrame()
        {
            return FrameStart;
        }


        private void SetFrameCount(int callbackData)
        {
            FrameCount = callbackData;

            // Eight frames make the sheet 800 percent wide. FrameCount itself is stored as given,
            // with no lower bound.
            this.drawArea.Width = 100 * FrameCount;
        }

        private int GetFrameCount()
        {
            return FrameCount;
        }

        private void SetCurrentFrame(int callbackData)
        {
            FrameCurrent = callbackData;
            // Going through UpdateFrame means an out-of-range value is wrapped or clamped and may
            // stop playback, just as with stepping.
            UpdateFrame();
        }

        private int GetCurrentFrame()
        {
            return FrameCurrent;
        }

        private void SetCurrentRow(int callbackData)
        {
            RowCurrent = callbackData;
            // Same scheme as the frame offset, vertically: row 2 puts Y at -200.
            this.drawArea.Y = (100 * RowCurrent) * -1;
        }

        private int GetCurrentRow()
        {
            return RowCurrent;
        }


        private void SetDelay(ref object callbackData)
        {
            // The boxed value is unboxed as float, then stored in the double field. Anything under
            // 1 is raised to 1.
            this.Delay = (float)callbackData;
            if (Delay < 1)
                this.Delay = 1;
        }

        private object GetDelay()
        {
            return (float)this.Delay;
        }


        private void SetLoop(ref object callbackData)
        {
            this.Loop = (bool)callbackData;
        }

        private object GetLoop()
        {
            return this.Loop;
        }

        #endregion

        #region Methods
        public void SetImage(ref object callbackData)
        {
            // A null path shows the plain white texture and leaves ImagePath as it was, so
            // GetImage still returns the earlier path.
            if (callbackData == null)
            {
                this.drawArea.Texture = Factory.TextureWhite;
                return;
            }

            this.ImagePath = (string)callbackData;
            this.drawArea.Texture = EngineCore.FileManager.LoadTexture2(this.ImagePath);
        }

        public object GetImage()
        {
            return this.ImagePath;
        }


        public void FrameForward()
        {
            FrameForward(1);
        }

        public void FrameForward(int by)
        {
            // Negative steps are ignored instead of reversing; use FrameBackward to go back.
            if (by < 0)
                return;

            FrameCurrent += by;
            UpdateFrame();
        }


        public void FrameBackward()
        {
            FrameBackward(1);
        }

        public void FrameBackward(int by)
        {
            if (by < 0)
                return;

            FrameCurrent -= by;
            UpdateFrame();
        }


        public void Start()
        {
            // Begins from FrameStart, and UpdateFrame wraps or clamps it if FrameStart is at or
            // beyond FrameCount.
            FrameCurrent = FrameStart;
            Running = true;
            UpdateFrame();
        }

        public void Stop()
        {
            // Stopping always rewinds to frame 0, not to FrameStart.
            FrameCurrent = 0;
            Running = false;
            UpdateFrame();
        }
        #endregion

        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            if (Running)
            {
                // With Delay 100 and Timer starting at 0, the eleventh call reaches 110, steps one
                // frame and leaves 10. Each later step then comes every ten calls. Subtracting
                // Delay instead of zeroing keeps the remainder.
                Timer += 10;

                if (Timer > Delay)
                {
                    FrameForward();
                    Timer -= Delay;
                }
            }
            else
                Timer = 0;

            base.Render(canvas, parent);
        }

        static AnimatedTexture()
        {
            // The texture, Delay and Loop entries use object-based getters and setters with string
            // converters. The integer entries use typed EntityInteger wrappers, so their handlers
            // take AnimatedTexture directly.
            DefinedProperties.AddProperty(typeof(AnimatedTexture), "Texture Sheet", BaseObject_Set_TextureSheet, BaseObject_Get_TextureSheet, EntityFile.ToString, EntityFile.Parse);

            DefinedProperties.AddProperty("Frame Count", new EntityInteger<AnimatedTexture>(BaseObject_Set_FrameCount, BaseObject_Get_FrameCount));
            DefinedProperties.AddProperty("Rows", new EntityInteger<AnimatedTexture>(BaseObject_Set_Rows, BaseObject_Get_Rows));
            DefinedProperties.AddProperty("Start Frame", new EntityInteger<AnimatedTexture>(BaseObject_Set_StartFrame, BaseObject_Get_StartFrame));
            DefinedProperties.AddProperty("Current Frame", new EntityInteger<AnimatedTexture>(BaseObject_Set_CurrentFrame, BaseObject_Get_CurrentFrame));
            DefinedProperties.AddProperty("Current Row", new EntityInteger<AnimatedTexture>(BaseObject_Set_CurrentRow, BaseObject_Get_CurrentRow));

            DefinedProperties.AddProperty(typeof(AnimatedTexture), "Delay(ms)", BaseObject_Set_Delay, BaseObject_Get_Delay, EntityFloat.ToString, EntityFloat.Parse);
            DefinedProperties.AddProperty(typeof(AnimatedTexture), "Loop", BaseObject_Set_Loop, BaseObject_Get_Loop, EntityBoolean.ToString, EntityBoolean.Parse);

            DefinedEvents.AddEventInput(typeof(AnimatedTexture), "Frame forward", BaseObject_Event_FrameForward);
            DefinedEvents.AddEventInput(typeof(AnimatedTexture), "Frame backward", BaseObject_Event_FrameBackward);
            DefinedEvents.AddEventInput(typeof(AnimatedTexture), "Start", BaseObject_Event_Start);
            DefinedEvents.AddEventInput(typeof(AnimatedTexture), "Stop", BaseObject_Event_Stop);
        }

        /// <summary>
        /// The event and object-based property handlers receive a BaseObject and cast it to
        /// AnimatedTexture before forwarding to the instance method.
        /// </summary>
        static void BaseObject_Event_FrameForward(BaseObject obj)
        {
            ((AnimatedTexture)obj).FrameForward();
        }

        static void BaseObject_Event_FrameBackward(BaseObject obj)
        {
            ((AnimatedTexture)obj).FrameBackward();
        }

        static void BaseObject_Event_Start(BaseObject obj)
        {
            ((AnimatedTexture)obj).Start();
        }

        static void BaseObject_Event_Stop(BaseObject obj)
        {
            ((AnimatedTexture)obj).Stop();
        }

        static void BaseObject_Set_TextureSheet(BaseObject obj, object value)
        {
            ((AnimatedTexture)obj).SetImage(ref value);
        }

        static object BaseObject_Get_TextureSheet(BaseObject obj)
        {
            return ((AnimatedTexture)obj).GetImage();
        }

        /// <summary>
        /// Typed handlers for the EntityInteger properties forward straight to the private setters
        /// and getters.
        /// </summary>
        static void BaseObject_Set_FrameCount(AnimatedTexture obj, int value)
        {
            obj.SetFrameCount(value);
        }

        static int BaseObject_Get_FrameCount(AnimatedTexture obj)
        {
            return obj.GetFrameCount();
        }

        static void BaseObject_Set_Rows(AnimatedTexture obj, int value)
        {
            obj.SetRows(value);
        }

        static int BaseObject_Get_Rows(AnimatedTexture obj)
        {
            return obj.GetRows();
        }

        static void BaseObject_Set_StartFrame(AnimatedTexture obj, int value)
        {
            obj.SetStartFrame(value);
        }

        static int BaseObject_Get_StartFrame(AnimatedTexture obj)
        {
            return obj.GetStartFrame();
        }

        static void BaseObject_Set_CurrentFrame(AnimatedTexture obj, int value)
        {
            obj.SetCurrentFrame(value);
        }

        static int BaseObject_Get_CurrentFrame(AnimatedTexture obj)
        {
            return obj.GetCurrentFrame();
        }

        static void BaseObject_Set_CurrentRow(AnimatedTexture obj, int value)
        {
            obj.SetCurrentRow(value);
        }

        static int BaseObject_Get_CurrentRow(AnimatedTexture obj)
        {
            return obj.GetCurrentRow();
        }


        static void BaseObject_Set_Delay(BaseObject obj, object value)
        {
            ((AnimatedTexture)obj).SetDelay(ref value);
        }

        static object BaseObject_Get_Delay(BaseObject obj)
        {
            return ((AnimatedTexture)obj).GetDelay();
        }


        static void BaseObject_Set_Loop(BaseObject obj, object value)
        {
            ((AnimatedTexture)obj).SetLoop(ref value);
        }

        static object BaseObject_Get_Loop(BaseObject obj)
        {
            return ((AnimatedTexture)obj).GetLoop();
        }
    }
}
