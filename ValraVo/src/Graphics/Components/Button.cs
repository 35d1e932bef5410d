/*
 * A clickable GUI panel that shows a centered text label and an optional icon, changes its colors,
 * textures and position by a small offset while pressed, and raises click, long-click and toggle
 * events. Touch input comes in through OnMouseDown, OnMouseMove and OnMouseUp, which set
 * IsMousePressed and call pressed or unpressed. Those two check m_internalPressed, so the pressed
 * look is applied only when not yet applied and undone only when applied. Render also acts as the
 * long-click timer: it counts frames from the press, fires OnLongClick, and then the next release
 * is swallowed. With ActiveButton set, a release toggles ActivateOn instead of clicking, and a
 * static constructor registers the editable properties and the Click/OnClick events through static
 * adapters.
 */
using System;
using System.Linq;
using ValraVo.Graphics.GUI;
using ValraVo.Touch.Events;
using ValraVo.Graphics.EntityProperties;
using SoundEngine3.Debug;
using Log = SoundEngine3.Debug.Log;
using SharpDepend.Datatypes;
using SharpDepend;
using Color = SharpDepend.Datatypes.Color;

namespace ValraVo.Graphics.Components
{
    public class Button : Panel, IButton
    {
        #region Button C# Code

        /// <summary>
        /// True from a press until its release or cancel; Click, UnActivate and the toggle path of
        /// OnMouseUp also set or clear it, apart from the pressed look tracked by
        /// m_internalPressed.
        /// </summary>
        public bool IsMousePressed;
        public bool IsButtonDown { get { return IsMousePressed; } }
        /// <summary>
        /// When true, OnMouseUp flips ActivateOn and raises OnActivate or OnDeactivate in place of
        /// OnClick; set from the "Active" property through setActive.
        /// </summary>
        public bool ActiveButton = false;
        public Label Label { get; private set; }
        /// <summary>
        /// Child panel whose X, Y, Width and Height are percentages of the button; UpdateIcon lays
        /// it out and a press shifts it by 2.
        /// </summary>
        public FloatingPanel Icon;
        /// <summary>
        /// How long does you have to bush the buton to whe it call the OnLongClick evens.
        /// </summary>
        public int LongClickIntervall = 600;

        /// <summary>
        /// Floater color of the icon panel while not pressed, applied by UpdateIcon and restored on
        /// release when an icon is set.
        /// </summary>
        private Color m_color_icon = Color.White;
        /// <summary>
        /// Used on press both as the icon floater color and as the label text color, but only when
        /// the button has an icon.
        /// </summary>
        private Color m_color_icon_pressed = Color.White;


        private string m_textureFilePressed;
        private string m_textureFileUnpressed;

        /// <summary>
        /// Unpressed texture, put back on release; while it is null, release leaves Texture as it
        /// is.
        /// </summary>
        private RTexture m_button;
        private RTexture m_button_pressed;


        private string m_icon_texture;                         // Texture path of the Icon
        private string m_icon_texture_pressed;                 // Texture path of the pressed icon
        /// <summary>
        /// Percentage (0 to 100) of the button that the icon covers, after setTextureIconSize has
        /// normalised the input.
        /// </summary>
        private double m_icon_size;                            // How much is from the button
        /// <summary>
        /// A value of -1 means no long-click timing; any value of 0 or more is the running count
        /// that Render raises by 10 per frame.
        /// </summary>
        private double m_mouse_down_start = -1;                // If we are doing an press to detect an long click I store the start time in this variabel.
        private Color m_backgroundColor_pressed;
        /// <summary>
        /// Background saved on press and restored on release; SetButtonColor also writes it so a
        /// later release does not bring back an old color.
        /// </summary>
        private Color m_original_color;
        /// <summary>
        /// Label text color saved by SetEnable(false) and restored by SetEnable(true).
        /// </summary>
        private Color m_lastEnabledColor = Color.Black;
        /// <summary>
        /// Label text color saved on press so release can restore it after the pressed branch
        /// recolors the text.
        /// </summary>
        private Color m_original_text_color;
        private bool m_enable = false;

        /// <summary>
        /// Whether the pressed look is currently applied; pressed and unpressed check it so the
        /// 2-unit offsets and the saved colors are applied and undone in pairs.
        /// </summary>
        private bool m_internalPressed;
        private double m_hAlign;

        private bool m_hasIcon;
        private bool m_hasPressedIcon;

        /// <summary>
        /// Position of the press, fixed for the gesture; passed to OnLongClick and compared with
        /// the latest move position to detect drift.
        /// </summary>
        private double m_mouse_down_x;
        private double m_mouse_down_y;

        /// <summary>
        /// Latest pointer position while pressed, updated by OnMouseMove and read by Render.
        /// </summary>
        private double _mouse_start_x;
        private double _mouse_start_y;
        private int m_mouse_down_id;
        /// <summary>
        /// Set after OnLongClick fires so that the following release unpresses the button without
        /// raising OnClick or OnClicked.
        /// </summary>
        private bool m_disableOnClickOnce = false;
        /// <summary>
        /// Toggle state for active buttons, changed by the Activate/UnActivate family and by
        /// OnMouseUp when ActiveButton is set.
        /// </summary>
        public bool ActivateOn { get; private set; }

        /// <summary>
        /// Every event passes sender, x, y and id; calls made from code pass 0, 0, -1 or the
        /// button's X, Y and 0 in place of pointer data.
        /// </summary>
        public event EventOnClick OnClickDown;
        public event EventOnClick OnClick;
        public event EventOnClick OnClicked;
        public event EventOnClick OnLongClick;
        public event EventOnClick OnActivate;
        public event EventOnClick OnDeactivate;

        public Button(BasicGuiManager engineCore) : this(engineCore, false) { }

        /// <summary>
        /// Builds the label and icon as parts of this panel; isPart is passed to Panel unchanged.
        /// </summary>
        public Button(BasicGuiManager engineCore, bool isPart)
            : base(engineCore, isPart)
        {
            this.BackgroundColor = Color.Black;

            // The label sizes itself to its text and is centered, so changing the text needs no
            // manual relayout.
            Label = new Label(engineCore, true);
            Label.FitWidthHightToText = true;
            Label.Center = true;
            Label.TextSize = 24;
            Label.SetText("");

            AddPart(Label);

            m_hasIcon = false;
            m_hasPressedIcon = false;

            // Default icon layout is 80 by 80 percent at 10,10, which is the same as an icon size
            // of 80 in UpdateIcon.
            Icon = new FloatingPanel(engineCore, true);
            Icon.DimensionInProcent = true;
            Icon.Width = 80;
            Icon.Height = 80;
            Icon.X = 10;
            Icon.Y = 10;

            // The icon stays transparent until setTextureIcon gives it a texture and UpdateIcon
            // gives it m_color_icon.
            Icon.setFloaterColor(Color.Transparent);
            AddPart(Icon);

            Touchable = true;

            // Input and programmatic activation are accepted only once this flag is set.
            m_enable = true;
        }

        public override void LoadEntityProperties()
        {
            base.LoadEntityProperties();

            // Default pressed background is mid gray; setBgColorPressed or
            // SetPressedBackgroundColor can replace it.
            m_backgroundColor_pressed = new Color(128, 128, 128);

            // 0.75 is below 1, so setTextureIconSize stores it as 75 percent; UpdateIcon has no
            // effect yet because no icon is set, but later icon changes use this size.
            object Initial = 0.75;
            this.setTextureIconSize(ref Initial);

            // Stored as 0.5 and read back only through getIconHorizontalAlign.
            Initial = 0.5;
            this.setIconHorizontalAlign(ref Initial);
        }

        public override void LoadEvents()
        {
            base.LoadEvents();
        }

        public void SetTextColor(Color color)
        {
            Label.TextColor = color;
        }

        public Color GetTextColor()
        {
            return Label.TextColor;
        }

        /// <summary>
        /// Also records the color as the one to restore on release.
        /// </summary>
        public void SetButtonColor(Color callbackData)
        {
            BackgroundColor = callbackData;
            m_original_color = BackgroundColor;
        }
        public Color GetButtonColor()
        {
            return BackgroundColor;
        }
        public void setText(string text)
        {
            Label.SetText(text);
        }
        public string getText()
        {
            return Label.Text;
        }
        // Event funktion call
        public void setActive(ref object callbackData)
        {
            // callbackData must box a bool; unboxing any other type throws.
            ActiveButton = (bool)callbackData;
        }
        // Event funktion call
        public object getActive()
        {
            return ActiveButton;
        }

        public void setBgColorPressed(Color callbackData)
        {
            m_backgroundColor_pressed = callbackData;
        }
        public Color getBgColorPressed()
        {
            return m_backgroundColor_pressed;
        }
        /// <summary>
        /// Cast and load errors are logged instead of thrown; the path is stored before loading, so
        /// the getter returns it even when loading failed.
        /// </summary>
        public void setTexturePressed(ref object callbackData)
        {
            try
            {
                string texturePath = (string)callbackData;
                m_textureFilePressed = texturePath;
                m_button_pressed = EngineCore.FileManager.LoadTexture2(texturePath);
            }
            catch (Exception err)
            {
                Log.Error(this, "Could set texture. " + err.Message);
            }
        }
        public object getTexturePresset()
        {
            return m_textureFilePressed;
        }

        public void setTextureUnpressed(ref object callbackData)
        {
            try
            {
                string texturePath = (string)callbackData;
                m_textureFileUnpressed = texturePath;
                m_button = EngineCore.FileManager.LoadTexture2(texturePath);
                // The unpressed texture is shown at once; m_button also lets release switch back
                // to it after a pressed texture.
                Texture = m_button;
            }
            catch (Exception err)
            {
                Log.Error(this, "Could set texture. " + err.Message);
            }
        }
        public object getTextureUnpresset()
        {
            return m_textureFileUnpressed;
        }

        public void setTextureIcon(string textureFile)
        {
            try
            {
                // An empty string, null or the literal "NULL" removes the icon, as the property
                // editor may send any of them.
                if (String.IsNullOrEmpty(textureFile) || textureFile.Equals("NULL"))
                {
                    m_icon_texture = null;
                    Icon.SetTexture(null);
                    m_hasIcon = false;

                }
                else
                {
                    m_icon_texture = textureFile;
                    Icon.SetTexture(m_icon_texture);
                    m_hasIcon = true;
                }

                // Reapplies size, position and color so the new icon uses the stored m_icon_size.
                UpdateIcon();
            }
            catch (Exception err)
            {
                Log.Error(this, "Could set texture. " + err.Message);
            }
        }
        public string getTextureIcon()
        {
            return m_icon_texture;
        }

        public void setTextureIconPressed(ref object callbackData)
        {
            try
            {
                string textureFile = (string)callbackData;
                // Only records the path; the texture is put on the icon at the next press, and
                // release switches back to m_icon_texture.
                if (String.IsNullOrEmpty(textureFile) || textureFile.Equals("NULL"))
                {
                    m_icon_texture_pressed = null;
                    m_hasPressedIcon = false;
                }
                else
                {
                    m_icon_texture_pressed = textureFile;
                    m_hasPressedIcon = true;
                }
            }
            catch (Exception err)
            {
                Log.Error(this, "Could set texture. " + err.Message);
            }
        }
        public object getTextureIconPressed()
        {
            return m_icon_texture_pressed;
        }

        public void setTextureIconSize(ref object callbackData)
        {
            // Values below 1 count as fractions and become percentages; traced: -0.2 becomes 0,
            // then 0 times 100 is 0; 0.6 becomes 60; 150 becomes 100; 1 stays 1 percent.
            m_icon_size = (double)callbackData;

            if (m_icon_size < 0)
                m_icon_size = 0;

            if (m_icon_size < 1)//ok icon_size is in world coords
                m_icon_size *= 100;

            if (m_icon_size > 100)
                m_icon_size = 100;

            UpdateIcon();
        }
        public object getTextureIconSize()
        {
            return m_icon_size;
        }

        public void setColorIcon(Color color)
        {
            m_color_icon = color;
            // Applied at once only when an icon is set, since UpdateIcon checks m_hasIcon.
            UpdateIcon();
        }
        public Color getColorIcon()
        {
            return m_color_icon;
        }

        public void setColorIconPressed(Color callbackData)
        {
            // Takes effect at the next press; unlike SetPressedBackgroundColor it does not recolor
            // a button that is already pressed.
            m_color_icon_pressed = callbackData;
        }
        public Color getColorIconPressed()
        {
            return m_color_icon_pressed;
        }

        public void setIconHorizontalAlign(ref object callbackData)
        {
            m_hAlign = (double)callbackData;
        }
        public object getIconHorizontalAlign()
        {
            return m_hAlign;
        }


        /// <summary>
        /// Also repaints at once if the pressed look is currently applied.
        /// </summary>
        public void SetPressedBackgroundColor(Color color)
        {
            m_backgroundColor_pressed = color;
            if (m_internalPressed)
            {
                BackgroundColor = m_backgroundColor_pressed;
            }
        }

        #region pressed Unpressed
        /// <summary>
        /// Applies the pressed look only when it is not already applied, so repeated presses do not
        /// save the pressed color as the original or shift the parts twice.
        /// </summary>
        private void pressed()
        {
            if (!m_internalPressed)
                PressedInternal();
        }
        private void PressedInternal()
        {
            m_internalPressed = true;
            // Saves the background before overwriting it, which is why the check in pressed must
            // come first.
            m_original_color = BackgroundColor;
            BackgroundColor = m_backgroundColor_pressed;



            if (m_button_pressed != null)
            {
                Texture = m_button_pressed;
            }

            if (Label != null)
            {
                m_original_text_color = Label.TextColor;
                // The 2-unit shift of the label makes it look pushed in; UnpressedInternal
                // subtracts the same amount.
                Label.OffsetX += 2;
                Label.OffsetY += 2;
            }


            // With a pressed icon the texture is swapped and recolored; with a plain icon it is
            // only recolored; with no icon the label turns white. In both icon cases the icon
            // moves by 2 and the label takes the pressed icon color.
            if (m_hasPressedIcon)
            {
                Icon.X += 2;
                Icon.Y += 2;
                Icon.setFloaterColor(m_color_icon_pressed);
                Icon.SetTexture(m_icon_texture_pressed);

                Label.TextColor = m_color_icon_pressed;
            }
            else if (m_hasIcon)
            {
                Icon.X += 2;
                Icon.Y += 2;
                Icon.setFloaterColor(m_color_icon_pressed);

                Label.TextColor = m_color_icon_pressed;
            }
            else
            {
                Icon.setFloaterColor(Color.Transparent);
                Label.TextColor = Color.White;
            }
        }

        private void unpressed()
        {
            if (m_internalPressed)
                UnpressedInternal();
        }
        /// <summary>
        /// Reverses PressedInternal: restores the background, texture, label offset and text color;
        /// reached only through unpressed, which checks m_internalPressed.
        /// </summary>
        private void UnpressedInternal()
        {
            m_internalPressed = false;
            BackgroundColor = m_original_color;


            if (m_button != null)
            {
                Texture = m_button;
            }

            if (Label != null)
            {
                Label.OffsetX -= 2;
                Label.OffsetY -= 2;
                Label.TextColor = m_original_text_color;
            }

            // Same condition under which PressedInternal shifted the icon, so the -2 cancels the
            // earlier +2 as long as the icon flags did not change in between.
            if (m_hasIcon || m_hasPressedIcon)
            {
                Icon.X -= 2;
                Icon.Y -= 2;
                // With only a pressed icon set, the panel goes back to transparent and gets
                // m_icon_texture, which is then null.
                Icon.setFloaterColor(m_hasIcon ? m_color_icon : Color.Transparent);
                Icon.SetTexture(m_icon_texture);
            }
            else
                Icon.setFloaterColor(Color.Transparent);
        }


        /// <summary>
        /// Simulates a full press when the button is not pressed: it sets the pressed state, raises
        /// OnActivate, the "OnClick" trigger and OnClick, then calls itself. The second call sees
        /// IsMousePressed true, so it unpresses and raises OnDeactivate. When already pressed, one
        /// call only releases and raises OnDeactivate.
        /// </summary>
        public void Click()
        {
            if (!m_enable)
                return;


            if (IsMousePressed)
            {
                IsMousePressed = false;
                unpressed();
                if (OnDeactivate != null)
                    OnDeactivate(this, X, Y, 0);
            }
            else
            {
                IsMousePressed = true;
                pressed();
                if (OnActivate != null)
                    OnActivate(this, X, Y, 0);
                Trigger("OnClick");
                if (OnClick != null)
                    OnClick(this, 0, 0, -1);
                
                Click();
            }
        }

        /// <summary>
        /// The setter acts only on a change, routing to Activate or UnActivate so that events fire.
        /// </summary>
        public bool IsActivated
        {
            get { return ActivateOn; }
            set
            {
                if (ActivateOn != value)
                {
                    if (value)
                        this.Activate();
                    else
                        this.UnActivate();
                }
            }
        }

        /// <summary>
        /// Raises OnActivate on every call, even if already active; the check in pressed keeps the
        /// look from being applied twice.
        /// </summary>
        public void Activate()
        {
            if (!m_enable)
                return;


            ActivateOn = true;

            pressed();
            if (OnActivate != null)
                OnActivate(this, 0, 0, -1);
        }
        /// <summary>
        /// Passing true gives the same state change as Activate without raising OnActivate.
        /// </summary>
        public void Activate(bool noEvents)
        {
            if (!noEvents)
            {
                Activate();
                return;
            }

            if (!m_enable)
                return;


            ActivateOn = true;

            pressed();
        }

        /// <summary>
        /// Does nothing unless active; otherwise it also clears IsMousePressed before restoring the
        /// look and raising OnDeactivate.
        /// </summary>
        public void UnActivate()
        {
            if (!m_enable)
                return;

            if (ActivateOn)
            {

                ActivateOn = false;
                IsMousePressed = false;
                unpressed();
                if (OnDeactivate != null) OnDeactivate(this, 0, 0, -1);
            }
        }
        /// <summary>
        /// Acts only when not active, unlike Activate; it clears IsMousePressed so a later release
        /// is not handled as part of a press.
        /// </summary>
        public void ActivateWithoutEvents()
        {
            if (!m_enable)
                return;

            if (!ActivateOn)
            {

                ActivateOn = true;
                IsMousePressed = false;
                pressed();
            }
        }
        /// <summary>
        /// Same as UnActivate but raises no OnDeactivate.
        /// </summary>
        public void UnActivateWithoutEvents()
        {
            if (!m_enable)
                return;

            if (ActivateOn)
            {
                ActivateOn = false;
                IsMousePressed = false;
                unpressed();

            }
        }

        #endregion
        // This was overwritten to detect long clicks.
        public override bool OnMouseDown(double x, double y, int id)
        {
            // A disabled button, or a press outside its bounds, is rejected with false.
            if (m_enable)
            {
                if (IsMouseOver(x, y, id))
                {
                    // Starting the count at 0 arms the long-click timer in Render.
                    m_mouse_down_start = 0;
                    m_mouse_down_x = x;
                    m_mouse_down_y = y;
                    _mouse_start_x = x;
                    _mouse_start_y = y;
                    m_mouse_down_id = id;
                    IsMousePressed = true;
                    pressed();
                    // Copying the delegate to a local keeps a handler removed between the check
                    // and the call from causing a null call.
                    var onClickDown = OnClickDown;
                    if (onClickDown != null)
                        onClickDown(this, x, y, id);

                    // Returning true reports that the button took this press.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the latest position is recorded here; Render compares it with the press position to
        /// cancel the long click.
        /// </summary>
        public override void OnMouseMove(double x, double y, int id)
        {
            if (IsMousePressed)
            {
                _mouse_start_x = x;
                _mouse_start_y = y;
                // When the surrounding container cancels the touch, the button drops its pressed
                // look, so OnMouseUp will then ignore the release.
                if (CanceledOngoingTouchingForChildren)
                {
                    unpressed();
                    IsMousePressed = false;
                }
            }
        }


        /// <summary>
        /// Handles a release only for a press this button accepted while enabled, then takes one of
        /// three paths: a canceled touch, a toggle for ActiveButton, or a normal click.
        /// </summary>
        public override void OnMouseUp(double x, double y, int id)
        {
            if (IsMousePressed && m_enable)
            {
                // Stops the long-click timer so Render cannot fire OnLongClick after the release.
                m_mouse_down_start = -1;
                if (CanceledOngoingTouchingForChildren)
                {
                    unpressed();
                    IsMousePressed = false;
                }
                else if (ActiveButton)
                {
                    // A release outside the bounds leaves ActivateOn as it was and only releases
                    // the pressed look.
                    if (IsMouseOver(x, y, id))
                    {
                        if (ActivateOn)
                        {
                            ActivateOn = false;
                            IsMousePressed = false;
                            unpressed();
                            if (OnDeactivate != null) OnDeactivate(this, x, y, id);
                        }
                        else
                        {
                            ActivateOn = true;
                            IsMousePressed = false;
                            pressed();
                            if (OnActivate != null) OnActivate(this, x, y, id);
                        }


                        // Raised after the activate or deactivate event, so handlers already see
                        // the new ActivateOn.
                        if (OnClicked != null)
                            OnClicked(this, x, y, id);
                    }
                    else
                    {
                        unpressed();
                        IsMousePressed = false;
                    }
                }
                else
                {
                    // Consumes the flag set by Render after a long click, so this one release
                    // unpresses the button and raises nothing.
                    if (m_disableOnClickOnce)
                    {
                        m_disableOnClickOnce = false;
                        IsMousePressed = false;
                        unpressed();
                        return;
                    }


                    // Whether the release is inside the bounds decides if OnClick and OnClicked
                    // fire.
                    bool sucess = IsMouseOver(x, y, id);

                    if (OnClick != null)
                        if (sucess)
                            OnClick(this, x, y, id);

                    // The "OnClick" trigger for the event system runs whether or not the release
                    // was inside the bounds.
                    Trigger("OnClick");

                    IsMousePressed = false;
                    unpressed();

                    // Raised after the pressed look has been undone, unlike OnClick, which fires
                    // while the button still looks pressed.
                    if (OnClicked != null)
                        if (sucess)
                            OnClicked(this, x, y, id);
                }
            }
        }

        /// <summary>
        /// The early return keeps a second disable from saving the gray color as the enabled one.
        /// </summary>
        public void SetEnable(bool enable)
        {
            if (m_enable == enable) return;
            m_enable = enable;
            if (m_enable)
            {
                Label.SetTextColor(m_lastEnabledColor);
            }
            else
            {
                m_lastEnabledColor = Label.GetTextColor();
                Label.SetTextColor(Color.DarkGray);
            }
        }

        /// <summary>
        /// Centres the icon at m_icon_size percent; for a size of 75 the offset is (100 - 75) * 0.5
        /// = 12.5, the width and height are (int)75 = 75 and X and Y are 12.5.
        /// </summary>
        public void UpdateIcon()
        {
            if (m_hasIcon)
            {
                Icon.setFloaterColor(m_color_icon);

                double iconOffset = (100 - m_icon_size) * 0.5;
                Icon.Width = (int)(100 - iconOffset * 2);
                Icon.Height = (int)(100 - iconOffset * 2);
                Icon.X = iconOffset;
                Icon.Y = iconOffset;
            }
        }

        /// <summary>
        /// This was overwritten to detect long clicks.
        /// </summary>
        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            // Counts by 10 per frame, not by time; with the default 600 the count passes the limit
            // on the 61st frame after the press (610 > 600).
            if (m_mouse_down_start >= 0 && OnLongClick != null)
            {
                // Moving more than 10 units from the press point on either axis resets the timer.
                if (Math.Abs(m_mouse_down_x - this._mouse_start_x) > 10 || Math.Abs(m_mouse_down_y - this._mouse_start_y) > 10)
                {
                    m_mouse_down_start = -1;

                }
                m_mouse_down_start += 10;
                if (m_mouse_down_start > LongClickIntervall)
                {
                    m_mouse_down_start = -1;

                    OnLongClick(this, m_mouse_down_x, m_mouse_down_y, m_mouse_down_id);
                    // Set after the handler has run so the coming release does not also click.
                    m_disableOnClickOnce = true;
                }
            }

            // The base panel is drawn after the timer step, so a long-click handler's changes show
            // in the same frame.
            base.Render(canvas, parent);
        }
        #endregion
        #region Button Entityproperties

        /// <summary>
        /// Registers the property names and event names once per type; the static adapters below
        /// cast the object to Button and forward to the instance methods.
        /// </summary>
        static Button()
        {
            DefinedProperties.AddProperty(PropertyBgColor,
               new EntityColor<Button>(BaseObject_Set_BgColor, BaseObject_Get_BgColor));
            DefinedProperties.AddProperty("Text",
               new EntityString<Button>(BaseObject_Set_Text, BaseObject_Get_Text));
            // "Active" is stored as a boxed bool and parsed through EntityBoolean, which matches
            // the unboxing in setActive.
            DefinedProperties.AddProperty(typeof(Button), "Active", BaseObject_Set_Active, BaseObject_Get_Active,
               EntityBoolean.ToString, EntityBoolean.Parse);
            DefinedProperties.AddProperty("Bg color pressed",
               new EntityColor<Button>(BaseObject_Set_Bgcolorpressed, BaseObject_Get_Bgcolorpressed));
            DefinedProperties.AddProperty(typeof(Button), PropertyTexture, BaseObject_Set_Texture,
               BaseObject_Get_Texture,
               EntityFile.ToString, EntityFile.Parse);
            DefinedProperties.AddProperty(typeof(Button), "Texture pressed", BaseObject_Set_Texturepressed,
               BaseObject_Get_Texturepressed,
               EntityFile.ToString, EntityFile.Parse);
            DefinedProperties.AddProperty(typeof(Button), "Texture icon", BaseObject_Set_Textureicon, BaseObject_Get_Textureicon,
               EntityFile.ToString, EntityFile.Parse);
            DefinedProperties.AddProperty(typeof(Button), "Texture icon pressed", BaseObject_Set_Textureiconpressed, BaseObject_Get_Textureiconpressed,
               EntityFile.ToString, EntityFile.Parse);
            DefinedProperties.AddProperty(typeof(Button), "Texture icon size", BaseObject_Set_Textureiconsize,
               BaseObject_Get_Textureiconsize,
               EntityFloat.ToString, EntityFloat.Parse);
            DefinedProperties.AddProperty("Color icon",
               new EntityColor<Button>(BaseObject_Set_Coloricon, BaseObject_Get_Coloricon));
            DefinedProperties.AddProperty("Color icon pressed",
               new EntityColor<Button>(BaseObject_Set_Coloriconpressed, BaseObject_Get_Coloriconpressed));
            DefinedProperties.AddProperty(typeof(Button), "Icon horizontal align", BaseObject_Set_Iconhorizontalalign,
               BaseObject_Get_Iconhorizontalalign,
               EntityFloat.ToString, EntityFloat.Parse);
            // The input event "Click" maps to Click, and the output "OnClick" is the name passed
            // to Trigger by Click and OnMouseUp.
            DefinedEvents.AddEventInput(typeof(Button), "Click", BaseObject_Event_OnClick);
            DefinedEvents.AddEventOutput(typeof(Button), "OnClick");
        }

        /// <summary>
        /// Input-event handler for "Click"; the object must be a Button or the cast throws.
        /// </summary>
        private static void BaseObject_Event_OnClick(BaseObject obj)
        {
            ((Button)obj).Click();
        }

        /// <summary>
        /// Sets the background color of the button BaseObject
        /// </summary>
        private static void BaseObject_Set_BgColor(BaseObject obj, Color value)
        {
            ((Button)obj).SetButtonColor(value);

        }
        /// <summary>
        /// Gets the background color of the button BaseObject
        /// </summary>
        private static Color BaseObject_Get_BgColor(BaseObject obj)
        {
            return ((Button)obj).GetButtonColor();
        }

        /// <summary>
        /// Sets the text which will be shown on the button BaseObject
        /// </summary>
        private static void BaseObject_Set_Text(Button obj, string value)
        {
            // These text adapters take Button directly, as needed by EntityString<Button>, so they
            // need no cast.
            obj.setText(value);
        }
        /// <summary>
        /// Gets the text which is shon on the button BaseObject
        /// </summary>
        private static string BaseObject_Get_Text(Button obj)
        {
            return obj.getText();
        }

        /// <summary>
        /// Sets that the button should keep pressed, even if the user releases the button.
        /// </summary>
        private static void BaseObject_Set_Active(BaseObject obj, object value)
        {
            ((Button)obj).setActive(ref value);
        }
        /// <summary>
        /// Gets whether the button should keep pressed, even if the user releases the button.
        /// </summary>
        private static object BaseObject_Get_Active(BaseObject obj)
        {
            return ((Button)obj).getActive();
        }


        /// <summary>
        /// Sets the background color of the button BaseObject, while the button is pressed
        /// </summary>
        private static void BaseObject_Set_Bgcolorpressed(BaseObject obj, Color value)
        {
            ((Button)obj).setBgColorPressed(value);

        }
        /// <summary>
        /// Gets the background color of the button BaseObject, while the button is pressed
        /// </summary>
        private static Color BaseObject_Get_Bgcolorpressed(BaseObject obj)
        {
            return ((Button)obj).getBgColorPressed();
        }

        /// <summary>
        /// Sets the Texture path for the unpressed button look.
        /// </summary>
        private static void BaseObject_Set_Texture(BaseObject obj, object value)
        {
            ((Button)obj).setTextureUnpressed(ref value);
        }
        /// <summary>
        /// Gets the Texture path for the unpressed button look.
        /// </summary>
        private static object BaseObject_Get_Texture(BaseObject obj)
        {
            return ((Button)obj).getTextureUnpresset();
        }

        /// <summary>
        /// Sets the Texture path for the pressed button look.
        /// </summary>
        private static void BaseObject_Set_Texturepressed(BaseObject obj, object value)
        {
            ((Button)obj).setTexturePressed(ref value);
        }
        /// <summary>
        /// Gets the Texture path for the pressed button look.
        /// </summary>
        private static object BaseObject_Get_Texturepressed(BaseObject obj)
        {
            return ((Button)obj).getTexturePresset();
        }

        /// <summary>
        /// Sets the Texture for the displayd Icon.
        /// </summary>
        private static void BaseObject_Set_Textureicon(BaseObject obj, object value)
        {
            // The property value must be a string or null; any other type makes the cast throw
            // before setTextureIcon's own error handling.
            string textureFile = (string)value;
            ((Button)obj).setTextureIcon(textureFile);
        }
        /// <summary>
        /// Gets the Texture for the displayd Icon.
        /// </summary>
        private static object BaseObject_Get_Textureicon(BaseObject obj)
        {
            return ((Button)obj).getTextureIcon();
        }

        /// <summary>
        /// Sets the Texture for the displayd Icon, when the button is pressed.
        /// </summary>
        private static void BaseObject_Set_Textureiconpressed(BaseObject obj, object value)
        {
            ((Button)obj).setTextureIconPressed(ref value);
        }
        /// <summary>
        /// Gets the Texture for the displayd Icon, when the button is pressed.
        /// </summary>
        private static object BaseObject_Get_Textureiconpressed(BaseObject obj)
        {
            return ((Button)obj).getTextureIconPressed();
        }

        /// <summary>
        /// Sets the dimension size of the texture.
        /// </summary>
        private static void BaseObject_Set_Textureiconsize(BaseObject obj, object value)
        {
            ((Button)obj).setTextureIconSize(ref value);
        }
        /// <summary>
        /// Gets the dimension size of the texture.
        /// </summary>
        private static object BaseObject_Get_Textureiconsize(BaseObject obj)
        {
            // Returns the normalised percentage, so an input of 0.75 reads back as 75.
            return ((Button)obj).getTextureIconSize();
        }

        /// <summary>
        /// Sets the Color of the icon. (Actualy this is not the color of the icon, but more the background of the icon) 
        /// </summary>
        private static void BaseObject_Set_Coloricon(BaseObject obj, Color value)
        {
            ((Button)obj).setColorIcon(value);
        }
        /// <summary>
        /// Gets the Color of the icon. (Actualy this is not the color of the icon, but more the background of the icon) 
        /// </summary>
        private static Color BaseObject_Get_Coloricon(BaseObject obj)
        {
            return ((Button)obj).getColorIcon();
        }

        /// <summary>
        /// Sets the Color of the icon. (Actualy this is not the color of the icon, but more the background of the icon), when the button is pressed.
        /// </summary>
        private static void BaseObject_Set_Coloriconpressed(BaseObject obj, Color value)
        {
            ((Button)obj).setColorIconPressed(value);

        }
        /// <summary>
        /// Gets the Color of the icon. (Actualy this is not the color of the icon, but more the background of the icon), when the button is pressed.
        /// </summary>
        private static Color BaseObject_Get_Coloriconpressed(BaseObject obj)
        {
            return ((Button)obj).getColorIconPressed();
        }

        /// <summary>
        /// Sets the horizontal align for the icon (Position of the icon).
        /// </summary>
        private static void BaseObject_Set_Iconhorizontalalign(BaseObject obj, object value)
        {
            ((Button)obj).setIconHorizontalAlign(ref value);
        }
        /// <summary>
        /// Gets the horizontal align for the icon (Position of the icon).
        /// </summary>
        private static object BaseObject_Get_Iconhorizontalalign(BaseObject obj)
        {
            return ((Button)obj).getIconHorizontalAlign();
        }
        #endregion
    }
}
