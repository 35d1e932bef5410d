/*
 * A Panel-based slider whose draggable button maps Value within MinValue..MaxValue along a track
 * panel, laid out in percentages either horizontally or vertically. Pointer moves on the button
 * change Value by the pixel delta scaled to the range, clamp it, raise OnValueChanged and relayout
 * through UpdateSliderMovement. Editable properties are registered in the static constructor and
 * routed through static wrappers to private setters. Some of those setters only raise request
 * flags that Render acts on later: it loads the on/off track images once both file names are
 * known, then relayouts. With images loaded, UpdateSliderMovement paints the track by drawing a
 * white rectangle on a TexturePanel and choosing each pixel from the on or off image. Render also
 * counts a press in steps of 10 per frame and raises OnLongClick past LongClickIntervall.
 */
#region USING_DIRECTIVES

using System;
using ValraVo.Touch;
using SharpDepend;
using SharpDepend.Datatypes;
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.Components.Interfaces;
using ValraVo.Graphics.GUI;
using ValraVo.Touch.Events;
using static SharpDepend.Utils.Math;

#endregion

namespace ValraVo.Graphics.Components
{
    public partial class Slider : Panel, IMinMaxValueControl
    {
        #region PUBLIC_VARIABLES

        /// <summary>
        /// Track panel sized in percent of the slider; UpdateSliderMovement rewrites its size,
        /// position and, when images are loaded, its texture.
        /// </summary>
        public event EventOnValueChanged OnValueChanged;
        public readonly Panel SlideHole;

        // ****************************
        // SLIDER/BUTTON UI
        // ****************************
        public bool Horizontal;
        /// <summary>
        /// Draggable knob, created as a Button; its press, move and release events drive both
        /// dragging and long-press timing.
        /// </summary>
        private Panel m_button;
        /// <summary>
        /// Set by the pressing lambda in the constructor and required by the moving lambda before
        /// any drag changes Value.
        /// </summary>
        private bool m_mouse_down;
        /// <summary>
        /// Latest pointer position during a press, compared in Render with the press start point.
        /// </summary>
        private double m_mouse_down_x;
        private double m_mouse_down_y;
        private int m_mouse_down_id;

        private double _mouse_start_x;
        private double _mouse_start_y;

        /// <summary>
        /// Long-press counter: −1 means idle, a press sets 0, Render adds 10 per frame, and release
        /// sets −1 again.
        /// </summary>
        private double m_mouse_down_start = -1;
        /// <summary>
        /// Compared with the counter, which grows by 10 per frame from 0, so 600 is passed on the
        /// 61st rendered frame (610 &gt; 600).
        /// </summary>
        public int LongClickIntervall = 600;
        public event EventOnClick OnLongClick;

        /// <summary>
        /// Pointer position of the previous drag event; each move uses the difference from it.
        /// </summary>
        private double m_mouse_x;
        private double m_mouse_y;

        // ****************************
        // COLOR WHEN SIDER IS MOVING OVER HORIZONTAL OR VERTICAL
        // ****************************
        private bool _old_horizontal;

        // ****************************
        // TEXTURE PROPERTIES
        // ****************************
        private string m_sliderTextureFilename;
        /// <summary>
        /// Both names must be set before Render loads the track images.
        /// </summary>
        private string m_holeTextureOffFilename;
        private string m_holeTextureOnFilename;

        // ****************************
        // HORIZONTAL VERTICAL VARIABLES
        // ****************************
        private bool m_horizontell;

        /// <summary>
        /// Length of the button along the slide axis, in percent; 0 until set through the "Slider
        /// height" property.
        /// </summary>
        private double m_sliderHeight;

        // ****************************
        // TEXTURE DRAWING
        // ****************************
        private TexturePanel m_canvas;
        /// <summary>
        /// Pixels of the on and off images; empty until initTextures loads them.
        /// </summary>
        private int[] on = new int[]{};
        private int[] off = new int[]{};

        // ****************************
        // VALUE
        // ****************************
        private double mValue;

        // ****************************
        // TEXTURE HOLE PROPERTIES
        // ****************************
        private int m_size;
        /// <summary>
        /// Pixel size written by GetPixels through ref; the second call leaves the off image's
        /// size.
        /// </summary>
        private int m_holeWidth;
        private int m_holeHeight;
        /// <summary>
        /// Track thickness across the slide axis, in percent; 0 until set.
        /// </summary>
        private int m_holeVisualWidth;

        // ****************************
        // ONLY UPDATE WHEN NEEDED
        // ****************************
        private bool m_requestUpdate;
        /// <summary>
        /// Raised by the hole texture setters and cleared by Render once handled.
        /// </summary>
        private bool m_requestInit;
        /// <summary>
        /// True only after initTextures loaded two images with equal pixel counts; gates the track
        /// painting.
        /// </summary>
        private bool m_texturesInited;

        /// <summary>
        /// Plain auto property; assigning it directly does not relayout, while setMaxValue does.
        /// </summary>
        public double MaxValue
        {
            get;
            set;
        }

        public double MinValue
        {
            get;
            set;
        }

        /// <summary>
        /// Relayouts only when the value changes; no clamping or OnValueChanged here, as both
        /// happen only in the drag handler.
        /// </summary>
        public double Value
        {
            get
            {
                return mValue;
            }
            set
            {
                if (mValue != value)
                {
                    mValue = value;
                    UpdateSliderMovement();
                }
            }
        }

        #endregion
        #region PRIVATE_VARIABLES



        /// <summary>
        /// A value that is not a string throws InvalidCastException in the cast, which is caught
        /// and logged; both flags defer loading to Render.
        /// </summary>
        private void setHoleTextureOn(ref object callbackData)
        {
            try
            {
                m_holeTextureOnFilename = (string) callbackData;
                m_requestUpdate = true;
                m_requestInit = true;
            }
            catch (Exception er)
            {
                SharpDepend.Log.Error(this, "Could set texture. " + er.Message);
            }
        }

        /// <summary>
        /// Returns the text "NULL" when no name is set.
        /// </summary>
        private object getHoleTextureOn()
        {
            if (m_holeTextureOnFilename == null) return "NULL";
            else return m_holeTextureOnFilename;
        }

        private void setHoleTextureOff(ref object callbackData)
        {
            try
            {
                m_holeTextureOffFilename = (string)callbackData;
                m_requestUpdate = true;
                m_requestInit = true;
            }
            catch (Exception er)
            {
                SharpDepend.Log.Error(this, "Could set texture. " + er.Message);
            }
        }

        private object getHoleTextureOff()
        {
            if (m_holeTextureOffFilename == null) return "NULL";
            else return m_holeTextureOffFilename;
        }

        /// <summary>
        /// Only raises the update flag; the new thickness is applied by UpdateSliderMovement on the
        /// next Render.
        /// </summary>
        private void setHoleWidth(int callbackData)
        {
            try
            {
                m_holeVisualWidth = callbackData;
                m_requestUpdate = true;
            }
            catch (Exception er)
            {
                SharpDepend.Log.Error(this, "Could set texture. " + er.Message);
            }
        }

        private int getHoleWidth()
        {
            return m_holeVisualWidth;
        }

        private void setHoleColor(Color callbackData)
        {
            SlideHole.BackgroundColor = callbackData;
        }

        private Color getHoleColor()
        {
            return SlideHole.BackgroundColor;
        }

        /// <summary>
        /// Unlike the hole images, the button texture loads immediately; a cast or load failure is
        /// logged.
        /// </summary>
        private void setSliderTexture(ref object callbackData)
        {
            try
            {
                m_sliderTextureFilename = (string)callbackData;
                m_button.Texture = EngineCore.FileManager.LoadTexture2(m_sliderTextureFilename);
            }
            catch (Exception er)
            {
                SharpDepend.Log.Error(this, "Could set texture. " + er.Message);
            }
        }

        private object getSliderTexture()
        {
            if (m_sliderTextureFilename == null) return "NULL";
            else return m_sliderTextureFilename;
        }

        private void setSliderColor(Color callbackData)
        {
            m_button.BackgroundColor = callbackData;
        }

        private Color getSliderColor()
        {
            return m_button.BackgroundColor;
        }

        /// <summary>
        /// Parses the value's text with Parse.Double; a null value throws from ToString and is not
        /// caught.
        /// </summary>
        private void setSliderHeight(ref object callbackData)
        {
            m_sliderHeight = SharpDepend.Utils.Math.Parse.Double(callbackData.ToString());
            UpdateSliderMovement();
        }

        private object getSliderHeight()
        {
            return m_sliderHeight;
        }

        /// <summary>
        /// Relayouts even when the parsed value equals the current one, which the Value setter
        /// alone would skip.
        /// </summary>
        private void setValue(ref object callbackData)
        {
            Value = SharpDepend.Utils.Math.Parse.Double(callbackData.ToString());
            UpdateSliderMovement();
        }

        private object getValue()
        {
            return Value;
        }

        private void setMaxValue(ref object callbackData)
        {
            MaxValue = SharpDepend.Utils.Math.Parse.Double(callbackData.ToString());
            UpdateSliderMovement();
        }

        private object getMaxValue()
        {
            return MaxValue;
        }

        private void setMinValue(ref object callbackData)
        {
            MinValue = SharpDepend.Utils.Math.Parse.Double(callbackData.ToString());
            UpdateSliderMovement();
        }

        private object getMinValue()
        {
            return MinValue;
        }

        /// <summary>
        /// Boxes the bool so the same ref-object setter serves both code and the property system.
        /// </summary>
        public void SetHorizontell(bool value)
        {
            object temp = value;
            setHorizontell(ref temp);
        }

        private void setHorizontell(ref object callbackData)
        {
            // Unboxing throws InvalidCastException for anything that is not a bool; it is not
            // caught.
            m_horizontell = (bool)callbackData;
            UpdateSliderMovement();
        }

        private object getHorizontell()
        {
            return m_horizontell;
        }

        #endregion


        #region CONSTRUCTOR

        public Slider(ValraVo.Graphics.GUI.BasicGuiManager engineCore)
            : base(engineCore)
        {
            // Value = 0 equals the default of mValue, so its setter skips UpdateSliderMovement,
            // which matters because SlideHole and the button do not exist yet.
            MaxValue = 1;
            MinValue = 0;
            Value = 0;

            SlideHole = new Panel(EngineCore, true);
            SlideHole.DimensionInProcent = true;
            SlideHole.Width = 10;
            SlideHole.Height = 100;
            AddPart(SlideHole);

            m_button = new Button(EngineCore, true);
            m_button.BackgroundColor = Color.Gray;
            m_button.DimensionInProcent = true;
            m_button.Width = 95;
            m_button.Height = 20;

            m_button.Events.OnMousePressing += m_button_OnMouseDown;
            m_button.Events.OnMouseMoving += m_button_OnMouseMoving;
            m_button.Events.OnMouseUnpressing += m_button_OnMouseUp;
            // The button has two press handlers: m_button_OnMouseDown starts long-press timing and
            // this lambda starts dragging.
            m_button.Events.OnMousePressing += (s, x, y, id) =>
            {
                m_mouse_down = true;
                m_mouse_x = x;
                m_mouse_y = y;
            };
            m_button.Events.OnMouseMoving += (s, x, y, id) =>
            {
                if (m_mouse_down)
                {
                    // Each pixel moved changes Value by range / track pixel length, subtracted
                    // because higher values sit toward the left or top; with range 1 and
                    // ActualHeight 200, moving up 20 (diff −20) adds 0.1.
                    double diffValue = (MaxValue - MinValue);
                    if (m_horizontell)
                    {
                        var diff = x - m_mouse_x;
                        Value = Value - (diffValue/SlideHole.ActualWidth) * diff;
                    }
                    else
                    {
                        var diff = y - m_mouse_y;
                        Value = Value - (diffValue / SlideHole.ActualHeight) * diff;
                    }

                    // Clamping happens after the assignment, so each out-of-range move lays out
                    // twice through the setter.
                    if (Value > MaxValue)
                        Value = MaxValue;
                    else if (Value < MinValue)
                        Value = MinValue;

                    // Raised on every drag move, including moves where clamping leaves the value
                    // unchanged.
                    if (OnValueChanged != null)
                        OnValueChanged(this, Value);

                    // Storing this position makes the next move's diff relative to it.
                    m_mouse_x = x;
                    m_mouse_y = y;
                    UpdateSliderMovement();
                }
            };
            AddPart(m_button);

            // First layout once both child panels exist; button length and track thickness are
            // still 0 here.
            UpdateSliderMovement();
        }

        #endregion

        public override void LoadEntityProperties()
        {
            base.LoadEntityProperties();
        }

        /// <summary>
        /// Starts the long-press counter and records the start point that Render compares against.
        /// </summary>
        public void m_button_OnMouseDown(object sender, double x, double y, int id)
        {
            m_mouse_down_start = 0;
            m_mouse_down_x = x;
            m_mouse_down_y = y;
            _mouse_start_x = x;
            _mouse_start_y = y;
        }

        /// <summary>
        /// Keeps the current pointer position for Render's distance check.
        /// </summary>
        public void m_button_OnMouseMoving(object sender, double x, double y, int id)
        {
            m_mouse_down_x = x;
            m_mouse_down_y = y;
        }

        /// <summary>
        /// Setting −1 stops Render's long-press counting, then the release is passed to the
        /// inherited OnMouseUp.
        /// </summary>
        public void m_button_OnMouseUp(object sender, double x, double y, int id)
        {
            m_mouse_down_start = -1;
            OnMouseUp(x, y, id);
        }

        public override void Render(SharpDepend.IGraphicsDevice canvas, Parent parent)
        {
            // The counter only advances while an OnLongClick handler is attached.
            if (m_mouse_down_start >= 0 && OnLongClick != null)
            {
                if (System.Math.Abs(m_mouse_down_x - _mouse_start_x) > 10 || System.Math.Abs(m_mouse_down_y - _mouse_start_y) > 10)
                    m_mouse_down_start = -1;

                m_mouse_down_start += 10;

                if (m_mouse_down_start > LongClickIntervall)
                {
                    m_mouse_down_start = -1;
                    OnLongClick(this, _mouse_start_x, _mouse_start_y, m_mouse_down_id);
                }
            }

            // The request stays raised until both file names exist, so loading is retried each
            // frame.
            if (m_requestInit)
                if (m_holeTextureOnFilename != null && m_holeTextureOffFilename != null)
                {
                    initTextures();
                    m_requestInit = false;
                }

            // Runs after texture loading so a freshly loaded track is painted in the same frame.
            if (m_requestUpdate)
            {
                UpdateSliderMovement();
                m_requestUpdate = false;
            }
            base.Render(canvas, parent);
        }

        /// <summary>
        /// GetPixels writes the image size into m_holeWidth and m_holeHeight through ref; only the
        /// pixel counts are compared, and m_size becomes the painting loop bound.
        /// </summary>
        public void initTextures()
        {
            on = EngineCore.FileManager.GetPixels(m_holeTextureOnFilename, ref m_holeWidth, ref m_holeHeight);
            off = EngineCore.FileManager.GetPixels(m_holeTextureOffFilename, ref m_holeWidth, ref m_holeHeight);
            if (on.Length == off.Length)
            {
                m_size = on.Length;
                m_canvas = new TexturePanel(EngineCore, m_holeWidth, m_holeHeight, true);
                m_texturesInited = true;
            }
            else
            {
                m_texturesInited = false;
                SharpDepend.Log.Error(this, "On and Off can not be different sizes");
            }
        }

        /// <summary>
        /// Removes the TexturePanel built by initTextures along with the slider.
        /// </summary>
        public override void OnRemoving()
        {
            if (m_canvas != null)
                m_canvas.Remove();
            base.OnRemoving();
        }

        /// <summary>
        /// All sizes are percentages of the slider; the track spans 100 minus the button length and
        /// is offset by half a button so its ends line up with the button's centre at either
        /// extreme, so m_sliderHeight 20 gives a track of 80 at offset 10.
        /// </summary>
        public void UpdateSliderMovement()
        {
            if (m_horizontell)
            {
                SlideHole.Width = 100;
                SlideHole.Height = m_holeVisualWidth;
                m_button.Height = 100;
                m_button.Width = m_sliderHeight;
                double width = 100 - m_button.Width;
                SlideHole.Width = width;
                SlideHole.X = m_button.Width * 0.5;
                SlideHole.Y = 50 - SlideHole.Height * 0.5;
                double rest = MaxValue - MinValue;
                // Needs MaxValue > MinValue; equal bounds make rest zero and the division yields
                // infinity or NaN. MinValue puts the button at the right end: with range 0..1,
                // Value 0.25 gives X = 80 - 20 = 60.
                m_button.X = width - ((width) / rest) * (Value - MinValue);
                m_button.Y = 50 - m_button.Height * 0.5;

                if (Horizontal != _old_horizontal)
                {
                    _old_horizontal = Horizontal;
                }

                if (m_texturesInited)
                {
                    // Both pixel arrays must match the recorded size, because the loop below
                    // indexes them by the canvas buffer.
                    if ((m_holeWidth * m_holeHeight != on.Length) || (m_holeWidth * m_holeHeight != off.Length))
                    {
                        SharpDepend.Log.Warning(this, "The textures are set to different sizes, cannot calculate difference.");
                        return;
                    }

                    // Converts the button X to a fraction of its travel, then to texture pixels: X
                    // 25 with button width 50 gives 25 × 2 × 0.01 = 0.5, so 32 of 64 pixels.
                    var lenght = (m_button.X * (100 / (100 - m_button.Width)) * 0.01f) * m_canvas.TextureWidth;

                    m_canvas.BeginEdit();
                    m_canvas.Clear();
                    // The rectangle marks the part of the track from its left edge up to the
                    // button; each nonzero pixel in the buffer then takes the on image's pixel and
                    // each zero pixel the off image's.
                    m_canvas.DrawRectangle(0, 0, (int)lenght, m_holeHeight, Color.White);
                    int[] buffer = m_canvas.ManipulateTexturePixels;

                    for (int i = 0; i < m_size; i++)
                    {
                        if (buffer[i] == 0)
                            m_canvas.ManipulateTexturePixels[i] = off[i];
                        else
                            m_canvas.ManipulateTexturePixels[i] = on[i];
                    }

                    m_canvas.EndEdit();
                    SlideHole.Texture = m_canvas.Texture;
                }
            }
            else
            {
                SlideHole.Width = m_holeVisualWidth;
                SlideHole.Height = 100;
                m_button.Width = 100;
                m_button.Height = m_sliderHeight;
                double height = 100 - m_button.Height;
                SlideHole.Height = height;
                SlideHole.Y = m_button.Height * 0.5;
                SlideHole.X = 50 - SlideHole.Width * 0.5;
                double rest = MaxValue - MinValue;
                // Same mapping as the horizontal case along Y: MinValue puts the button at the
                // bottom, and with button height 20 Value 0.25 gives Y = 80 − 20 = 60.
                m_button.Y = height - ((height) / rest) * (Value - MinValue);
                m_button.X = 50 - m_button.Width * 0.5;

                if (m_texturesInited)
                {
                    if (m_holeWidth * m_holeHeight != off.Length)
                    {
                        SharpDepend.Log.Warning(this, "The textures are set to different sizes, cannot calculate difference.");
                        return;
                    }

                    // The button Y becomes a texture row, and the rectangle drawn from that row
                    // downward marks the part of the track below the button.
                    var temp = (m_button.Y * (100 / (100 - m_button.Height)) * 0.01f) * m_canvas.TextureHeight;

                    m_canvas.BeginEdit();
                    m_canvas.Clear();
                    m_canvas.DrawRectangle(0, (int)temp, m_holeWidth, m_holeHeight, Color.White);
                    var buffer = m_canvas.ManipulateTexturePixels;

                    for (int i = 0; i < m_size; i++)
                    {
                        if (buffer[i] == 0)
                            buffer[i] = off[i];
                        else
                            buffer[i] = on[i];
                    }

                    m_canvas.EndEdit();
                    SlideHole.Texture = m_canvas.Texture;
                }

                if (Horizontal != _old_horizontal)
                {
                    _old_horizontal = Horizontal;
                }
            }
        }
    }

    #region HOST_STATIC_DEFINITIONS

    public partial class Slider
    {
        /// <summary>
        /// Runs once for the type and registers each editable property under its display name; the
        /// file, float and boolean entries supply text conversion delegates, and the integer and
        /// colour entries use typed wrappers.
        /// </summary>
        static Slider()
        {
            DefinedProperties.AddProperty(typeof(Slider), "Hole texture On", new EventOnPropertySet(BaseObject_Set_HoletextureOn), new EventOnPropertyGet(BaseObject_Get_HoletextureOn), new EventOnPropertyToString(EntityFile.ToString), new EventOnPropertyParse(EntityFile.Parse));
            DefinedProperties.AddProperty(typeof(Slider), "Hole texture Off", new EventOnPropertySet(BaseObject_Set_MaxHoletextureOff), new EventOnPropertyGet(BaseObject_Get_MaxHoletextureOff), new EventOnPropertyToString(EntityFile.ToString), new EventOnPropertyParse(EntityFile.Parse));

            DefinedProperties.AddProperty("Hole width", new EntityInteger<Slider>(BaseObject_Set_Holewidth, BaseObject_Get_Holewidth));

            DefinedProperties.AddProperty("Hole color", new EntityColor<Slider>(BaseObject_Set_Holecolor, BaseObject_Get_Holecolor));

            DefinedProperties.AddProperty(typeof(Slider), "Slider texture", new EventOnPropertySet(BaseObject_Set_Slidertexture), new EventOnPropertyGet(BaseObject_Get_Slidertexture), new EventOnPropertyToString(EntityFile.ToString), new EventOnPropertyParse(EntityFile.Parse));

            DefinedProperties.AddProperty("Slider color", new EntityColor<Slider>(BaseObject_Set_Slidercolor, BaseObject_Get_Slidercolor));
            DefinedProperties.AddProperty(typeof(Slider), "Slider height", new EventOnPropertySet(BaseObject_Set_Sliderheight), new EventOnPropertyGet(BaseObject_Get_Sliderheight), new EventOnPropertyToString(EntityFloat.ToString), new EventOnPropertyParse(EntityFloat.Parse));
            DefinedProperties.AddProperty(typeof(Slider), "Value", new EventOnPropertySet(BaseObject_Set_Value), new EventOnPropertyGet(BaseObject_Get_Value), new EventOnPropertyToString(EntityFloat.ToString), new EventOnPropertyParse(EntityFloat.Parse));
            DefinedProperties.AddProperty(typeof(Slider), "Max value", new EventOnPropertySet(BaseObject_Set_Maxvalue), new EventOnPropertyGet(BaseObject_Get_Maxvalue), new EventOnPropertyToString(EntityFloat.ToString), new EventOnPropertyParse(EntityFloat.Parse));
            DefinedProperties.AddProperty(typeof(Slider), "Min value", new EventOnPropertySet(BaseObject_Set_Minvalue), new EventOnPropertyGet(BaseObject_Get_Minvalue), new EventOnPropertyToString(EntityFloat.ToString), new EventOnPropertyParse(EntityFloat.Parse));
            DefinedProperties.AddProperty(typeof(Slider), "Horizontel", new EventOnPropertySet(BaseObject_Set_Horizontel), new EventOnPropertyGet(BaseObject_Get_Horizontel), new EventOnPropertyToString(EntityBoolean.ToString), new EventOnPropertyParse(EntityBoolean.Parse));
        }

        /// <summary>
        /// The cast expects the registered Slider and throws InvalidCastException for any other
        /// object; value is passed by ref only to match the setter signature.
        /// </summary>
        private static void BaseObject_Set_HoletextureOn(BaseObject obj, object value)
        {
            ((Slider)obj).setHoleTextureOn(ref value);
        }

        private static object BaseObject_Get_HoletextureOn(BaseObject obj)
        {
            return ((Slider)obj).getHoleTextureOn();
        }

        private static void BaseObject_Set_MaxHoletextureOff(BaseObject obj, object value)
        {
            ((Slider)obj).setHoleTextureOff(ref value);
        }

        private static object BaseObject_Get_MaxHoletextureOff(BaseObject obj)
        {
            return ((Slider)obj).getHoleTextureOff();
        }

        /// <summary>
        /// Typed entries pass the Slider directly, so no cast is needed.
        /// </summary>
        private static void BaseObject_Set_Holewidth(Slider obj, int value)
        {
            obj.setHoleWidth(value);
        }

        private static int BaseObject_Get_Holewidth(Slider obj)
        {
            return obj.getHoleWidth();
        }

        private static void BaseObject_Set_Holecolor(BaseObject obj, Color value)
        {
            ((Slider)obj).setHoleColor(value);
        }

        private static Color BaseObject_Get_Holecolor(BaseObject obj)
        {
            return ((Slider)obj).getHoleColor();
        }

        private static void BaseObject_Set_Slidertexture(BaseObject obj, object value)
        {
            ((Slider)obj).setSliderTexture(ref value);
        }

        private static object BaseObject_Get_Slidertexture(BaseObject obj)
        {
            return ((Slider)obj).getSliderTexture();
        }

        private static void BaseObject_Set_Slidercolor(BaseObject obj, Color value)
        {
            ((Slider)obj).setSliderColor(value);
        }

        private static Color BaseObject_Get_Slidercolor(BaseObject obj)
        {
            return ((Slider)obj).getSliderColor();
        }

        private static void BaseObject_Set_Sliderheight(BaseObject obj, object value)
        {
            ((Slider)obj).setSliderHeight(ref value);
        }

        private static object BaseObject_Get_Sliderheight(BaseObject obj)
        {
            return ((Slider)obj).getSliderHeight();
        }

        private static void BaseObject_Set_Value(BaseObject obj, object value)
        {
            ((Slider)obj).setValue(ref value);
        }

        private static object BaseObject_Get_Value(BaseObject obj)
        {
            return ((Slider)obj).getValue();
        }

        private static void BaseObject_Set_Maxvalue(BaseObject obj, object value)
        {
            ((Slider)obj).setMaxValue(ref value);
        }

        private static object BaseObject_Get_Maxvalue(BaseObject obj)
        {
            return ((Slider)obj).getMaxValue();
        }

        private static void BaseObject_Set_Minvalue(BaseObject obj, object value)
        {
            ((Slider)obj).setMinValue(ref value);
        }

        private static object BaseObject_Get_Minvalue(BaseObject obj)
        {
            return ((Slider)obj).getMinValue();
        }

        private static void BaseObject_Set_Horizontel(BaseObject obj, object value)
        {
            ((Slider)obj).setHorizontell(ref value);
        }

        private static object BaseObject_Get_Horizontel(BaseObject obj)
        {
            return ((Slider)obj).getHorizontell();
        }
    }
    #endregion
}
