/*
 * Panel is a rectangular GUI element that draws a coloured, textured rectangle clipped to its
 * parent's visible area, then draws its parts and components inside it, and answers hit tests. A
 * static constructor registers named editable properties whose static accessors cast a BaseObject
 * to Panel and forward to the instance getters and setters. Render calls CalculateIntersection,
 * which resolves percent or pixel layout into absolute coordinates and calls IntersectClip to crop
 * both the screen rectangle and the texture source rectangle. The rectangle filled during
 * rendering is the same one IsMouseOver tests, so hit tests follow the last rendered frame.
 */
using System;
using System.Collections.Generic;
using ImageTools;
using SharpDepend.Datatypes;
using SharpDepend;
using SharpDepend.Resources;
using SharpDepend.Utils;
using SoundEngine3.Debug;
using Log = SoundEngine3.Debug.Log;
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;
using Math = System.Math;
using Color = SharpDepend.Datatypes.Color;

namespace ValraVo.Graphics.Components
{
	public class Panel : BaseObject
	{
		/// <summary>
		/// Incremented in the constructor and decremented in the finalizer, so it counts panels not
		/// yet collected and lags behind until garbage collection runs.
		/// </summary>
		public static int Instances;
		/// <summary>
		/// One focus holder for the whole process; OnFocusing notifies the previous holder before
		/// replacing it.
		/// </summary>
		public static Panel FocusedPanel;
		/// <summary>
		/// These names are the keys registered with DefinedProperties in the static constructor.
		/// </summary>
		public const string PropertyDimensionProcent = "Dimension procent";
		public const string PropertyMinSize = "MinSize";
		public const string PropertyMaxSize = "MaxSize";
		public const string PropertyBgColor = "Bg Color";
		public const string PropertyTexture = "Texture";
		public const string PropertyOverlayTexture = "Overlay texture";
		public const string PropertyOverlayTextureColor = "Overlay texture color";

		/// <summary>
		/// The flags below share the single byte m_bitpacketBools, one bit each: 128, 64, 16, 8, 4,
		/// 2 and 1, with no flag here using 32. Clearing casts back to byte because ~ on a byte
		/// produces an int.
		/// </summary>
		public bool CentringComponents {
			get { return (m_bitpacketBools & 128) == 128; }
			set { if (value) m_bitpacketBools |= 128; else m_bitpacketBools = (byte)(m_bitpacketBools & ~128); }
		}

		public bool Intersectable {
			get { return (m_bitpacketBools & 64) == 64; }
			set { if (value) m_bitpacketBools |= 64; else m_bitpacketBools = (byte)(m_bitpacketBools & ~64); }
		}
		
		public bool Center {
			get { return (m_bitpacketBools & 16) == 16; }
			set { if (value) m_bitpacketBools |= 16; else m_bitpacketBools = (byte)(m_bitpacketBools & ~16); }
		}

		public bool RightToLeft {
			get { return (m_bitpacketBools & 8) == 8; }
			set { if (value) m_bitpacketBools |= 8; else m_bitpacketBools = (byte)(m_bitpacketBools & ~8); }
		}

		public bool BottomToTop {
			get { return (m_bitpacketBools & 4) == 4; }
			set { if (value) m_bitpacketBools |= 4; else m_bitpacketBools = (byte)(m_bitpacketBools & ~4); }
		}
		
		public bool AlwaysTouchable {
			get { return (m_bitpacketBools & 2) == 2; }
			set { if (value) m_bitpacketBools |= 2; else m_bitpacketBools = (byte)(m_bitpacketBools & ~2); }
		}
		
		public bool Updating {
			get { return (m_bitpacketBools & 1) == 1; }
			set { if (value) m_bitpacketBools |= 1; else m_bitpacketBools = (byte)(m_bitpacketBools & ~1); }
		}

		public virtual Color BackgroundColor { get; set; }

		/// <summary>
		/// The setter substitutes Factory.TextureWhite for null, so rendering can read BaseTexture,
		/// Dimension and Dimension2 without a null check.
		/// </summary>
		public RTexture Texture {
			get
			{
				return _texture; 
			}
			set
			{
				if(value == null)
				{
					value = Factory.TextureWhite; 
				}
				_texture = value;
			}
		}

		public int RecordRenderFrameOffset = 1;
		public event EventOnResizing OnResizing;

		private byte m_bitpacketBools;
		public double IntersectedX;
		public double IntersectedY;
		public double IntersectedWidth;
		public double IntersectedHeight;
		/// <summary>
		/// Fractional texture region; IntersectClip treats X2 and Y2 as spans added to X and Y.
		/// CalculateIntersection overwrites it from Texture.Dimension on every render.
		/// </summary>
		public Vector4 TextureUVMap;
		/// <summary>
		/// Pixel size resolved by the last CalculateIntersection, compared with
		/// _old_width/_old_height to decide whether to raise OnResized.
		/// </summary>
		protected double WidthLast;
		protected double HeightLast;
		/// <summary>
		/// On-screen destination rectangle after clipping, reused by the skipIntersection render
		/// path and by IsMouseOver; TextureInterclipped is the matching source rectangle in texture
		/// pixels.
		/// </summary>
		protected Vector4 ShapeRectangle;
		protected Vector4 TextureInterclipped;
		private Color m_overlayTextureColor = Color.White;
		/// <summary>
		/// Created on first use by setOverlayTexture as a part sized 100% by 100%, and rendered
		/// after everything else so it covers the children.
		/// </summary>
		private Panel m_overlayTexture;
		private string m_overlayTextureFilename;
		private string m_textureFilename;
		private int m_renderFrameOffset;
		private Panel m_recordToThisPanel;

		/// <summary>
		/// The setter clamps to MinWidth..MaxWidth at the moment of assignment; with Min 10 and Max
		/// 50, assigning 70 stores 50 and assigning 5 stores 10. Changing the bounds later does not
		/// re-clamp.
		/// </summary>
		public override double Width
		{
			get
			{
				return GetScale.X;
			}
			set
			{
				GetScale.X = value;
				if(GetScale.X < MinWidth)
				{
					GetScale.X = MinWidth;
				}
				else if(GetScale.X > MaxWidth)
				{
					GetScale.X = MaxWidth;
				}
			}
		}

		public override double Height
		{
			get
			{
				return GetScale.Y;
			}
			set
			{
				GetScale.Y = value;
				if(GetScale.Y < MinHeight)
				{
					GetScale.Y = MinHeight;
				}
				else if(GetScale.Y > MaxHeight)
				{
					GetScale.Y = MaxHeight;
				}
			}
		}

		/// <summary>
		/// The clamp applies to the raw value in whatever unit DimensionInProcent selects.
		/// LoadEntityProperties sets these to 0 and 9999999999.
		/// </summary>
		public double MinWidth { get; set; }
		public double MinHeight { get; set; }
		public double MaxWidth { get; set; }
		public double MaxHeight { get; set; }

		public bool IsFocused
		{
			get { return FocusedPanel == this; }
		}

		private double _old_height = 0;
		private double _old_width = 0;
		private int m_res_width = 600;
		private int m_res_height = 400;


		private RTexture _texture;

		public Panel(BasicGuiManager engineCore)
			:this(engineCore, false)
		{

		}

		/// <summary>
		/// Sets defaults: clipping and updating on, white texture, pink background, rectangular hit
		/// test, and a UV map covering the whole texture.
		/// </summary>
		public Panel(BasicGuiManager engineCore, bool isPart)
			: base(engineCore, isPart)
		{
			Instances++;
			
			Intersectable = true;
			Updating = true;
            
            this.Texture = Factory.TextureWhite;
			this.BackgroundColor = Color.Pink;

			ShapeRectangle = new Vector4();
			TextureInterclipped = new Vector4();

			this.CurrentTouchTest = Panel.TouchTest.Rectangle;


			TextureUVMap.X = 0;
			TextureUVMap.Y = 0;
			TextureUVMap.X2 = 1;
			TextureUVMap.Y2 = 1;
		}

		/// <summary>
		/// The base call runs first, then the size bounds are reset, so bounds assigned before this
		/// call are replaced.
		/// </summary>
		public override void LoadEntityProperties()
		{
			base.LoadEntityProperties();
			
			this.MinHeight = 0;
			this.MinWidth = 0;
			this.MaxHeight = 9999999999;
			this.MaxWidth = 9999999999;
		}

		/// <summary>
		/// callbackData must box a Vector2, or the unboxing cast throws. The matching getters
		/// narrow the doubles to float, so very large bounds lose precision.
		/// </summary>
		public void setMinDimension(ref object callbackData)
		{
			Vector2 newValue = (Vector2)callbackData;
			this.MinWidth = newValue.X;
			this.MinHeight = newValue.Y;
		}

		public object getMinDimension()
		{
			return new Vector2((float)MinWidth, (float)MinHeight);
		}

		public void setMaxDimension(ref object callbackData)
		{
			Vector2 newValue = (Vector2)callbackData;
			this.MaxWidth = newValue.X;
			this.MaxHeight = newValue.Y;
		}

		public object getMaxDimension()
		{
			return new Vector2((float)MaxWidth, (float)MaxHeight);
		}

		public void SetBackgroundColor(Color color)
		{
			this.BackgroundColor = color;
		}

		public Color GetBackgroundColor()
		{
			return this.BackgroundColor;
		}

		/// <summary>
		/// True converts the current pixel layout to percent, false converts it back; each
		/// conversion does nothing when the panel is already in that mode.
		/// </summary>
		public void setDimensionProcent(ref object callbackData)
		{
			bool dimensionProcent = (bool)callbackData;
			if(dimensionProcent)
			{
				ConvertPixelsToProcent();
			}
			else
			{
				ConvertProcentToPixels();
			}
		}

		public object getDimensionProcent()
		{
			return this.DimensionInProcent;
		}

		/// <summary>
		/// The filename is stored before loading. If LoadTexture2 throws, the error is logged and
		/// Texture keeps its previous value; a null result becomes the white texture through the
		/// setter.
		/// </summary>
		public void SetTexture(string textureFilename)
		{
			try
			{
				this.m_textureFilename = textureFilename;
				this.Texture = this.EngineCore.FileManager.LoadTexture2(this.m_textureFilename);
			}
			catch(Exception e)
			{
				Log.Error(this, "Could set texture. " + e.Message);
			}
		}

		/// <summary>
		/// "NULL" is returned when no file was set, the same sentinel setOverlayTexture accepts to
		/// hide the overlay.
		/// </summary>
		public string GetTexture()
		{
			if(this.m_textureFilename == null)
				return "NULL";
			return this.m_textureFilename;
		}

		/// <summary>
		/// "NULL" hides an existing overlay without discarding it; any other name creates the
		/// overlay once and then loads the texture into it. A null argument throws at Equals and is
		/// caught and logged.
		/// </summary>
		public void setOverlayTexture(string callbackData)
		{
			try
			{
				this.m_overlayTextureFilename = callbackData;

				if(this.m_overlayTextureFilename.Equals("NULL") == false)
				{
					if(this.m_overlayTexture == null)
					{
						this.m_overlayTexture = new Panel(this.EngineCore, true);
						this.m_overlayTexture.BackgroundColor = this.m_overlayTextureColor;
						this.m_overlayTexture.DimensionInProcent = true;
						this.m_overlayTexture.Width = 100;
						this.m_overlayTexture.Height = 100;
					}
					this.m_overlayTexture.Texture = this.EngineCore.FileManager.LoadTexture2(this.m_overlayTextureFilename);
					this.m_overlayTexture.Visible = true;
				}
				else if(this.m_overlayTexture != null)
				{
					this.m_overlayTexture.Visible = false;
				}
			}
			catch(Exception e)
			{
				Log.Error(this, "Could set texture. " + e.Message);
			}
		}

		public string getOverlayTexture()
		{
			if(this.m_overlayTextureFilename == null)
				return "NULL";
			return this.m_overlayTextureFilename;
		}

		/// <summary>
		/// The colour is kept even before the overlay exists, and setOverlayTexture applies it when
		/// it creates the overlay.
		/// </summary>
		public void setOverlayTextureColor(Color callbackData)
		{
			this.m_overlayTextureColor = callbackData;
			if(this.m_overlayTexture != null) this.m_overlayTexture.BackgroundColor = this.m_overlayTextureColor;
		}

		public Color getOverlayTextureColor()
		{
			return this.m_overlayTextureColor;
		}

		/// <summary>
		/// Runs once per type and registers seven properties. Colour properties use
		/// EntityColor&lt;Panel&gt;; the others pair a setter and getter with string conversion
		/// from EntityBoolean, EntityVector2 or EntityFile.
		/// </summary>
		static Panel()
		{
			DefinedProperties.AddProperty(
				typeof(Panel), PropertyDimensionProcent,
				new EventOnPropertySet(BaseObject_Set_Dimensionprocent),
				new EventOnPropertyGet(BaseObject_Get_Dimensionprocent),
				new EventOnPropertyToString(EntityBoolean.ToString),
				new EventOnPropertyParse(EntityBoolean.Parse)
				);

			DefinedProperties.AddProperty(
				typeof(Panel), PropertyMinSize,
				new EventOnPropertySet(BaseObject_Set_MinSize),
				new EventOnPropertyGet(BaseObject_Get_MinSize),
				new EventOnPropertyToString(EntityVector2.ToString),
				new EventOnPropertyParse(EntityVector2.Parse)
				);

			DefinedProperties.AddProperty(
				typeof(Panel), PropertyMaxSize,
				new EventOnPropertySet(BaseObject_Set_MaxSize),
				new EventOnPropertyGet(BaseObject_Get_MaxSize),
				new EventOnPropertyToString(EntityVector2.ToString),
				new EventOnPropertyParse(EntityVector2.Parse)
				);

			DefinedProperties.AddProperty(
				PropertyBgColor,
				new EntityColor<Panel>(BaseObject_Set_BgColor, BaseObject_Get_BgColor)
				);

			DefinedProperties.AddProperty(
				typeof(Panel), PropertyTexture,
				new EventOnPropertySet(BaseObject_Set_Texture),
				new EventOnPropertyGet(BaseObject_Get_Texture),
				new EventOnPropertyToString(EntityFile.ToString),
				new EventOnPropertyParse(EntityFile.Parse)
				);

			DefinedProperties.AddProperty(
				typeof(Panel), PropertyOverlayTexture,
				new EventOnPropertySet(BaseObject_Set_Overlaytexture),
				new EventOnPropertyGet(BaseObject_Get_Overlaytexture),
				new EventOnPropertyToString(EntityFile.ToString),
				new EventOnPropertyParse(EntityFile.Parse)
				);

			DefinedProperties.AddProperty(
				PropertyOverlayTextureColor,
				new EntityColor<Panel>(BaseObject_Set_Overlaytexturecolor, BaseObject_Get_Overlaytexturecolor)
				);
		}

		/// <summary>
		/// Each static accessor casts obj to Panel, so registering them for a non-Panel object
		/// makes the cast throw. The ref only satisfies the setter's signature.
		/// </summary>
		private static void BaseObject_Set_Dimensionprocent(BaseObject obj, object value)
		{
			((Panel)obj).setDimensionProcent(ref value);
		}

		private static object BaseObject_Get_Dimensionprocent(BaseObject obj)
		{
			return ((Panel)obj).getDimensionProcent();
		}

		private static void BaseObject_Set_MinSize(BaseObject obj, object value)
		{
			((Panel)obj).setMinDimension(ref value);
		}

		private static object BaseObject_Get_MinSize(BaseObject obj)
		{
			return ((Panel)obj).getMinDimension();
		}

		private static void BaseObject_Set_MaxSize(BaseObject obj, object value)
		{
			((Panel)obj).setMaxDimension(ref value);
		}

		private static object BaseObject_Get_MaxSize(BaseObject obj)
		{
			return ((Panel)obj).getMaxDimension();
		}

		private static void BaseObject_Set_BgColor(BaseObject obj, Color value)
		{
			((Panel)obj).SetBackgroundColor(value);
		}

		private static Color BaseObject_Get_BgColor(BaseObject obj)
		{
			return ((Panel)obj).GetBackgroundColor();
		}

		/// <summary>
		/// The property value must be a string; other types fail the cast.
		/// </summary>
		private static void BaseObject_Set_Texture(BaseObject obj, object value)
		{
			string textureFilename = (string)value;
			((Panel)obj).SetTexture(textureFilename);
		}

		private static object BaseObject_Get_Texture(BaseObject obj)
		{
			return ((Panel)obj).GetTexture();
		}

		private static void BaseObject_Set_Overlaytexture(BaseObject obj, object value)
		{
			string textureFilename = (string)value;
			((Panel)obj).setOverlayTexture(textureFilename);
		}

		private static object BaseObject_Get_Overlaytexture(BaseObject obj)
		{
			return ((Panel)obj).getOverlayTexture();
		}

		private static void BaseObject_Set_Overlaytexturecolor(BaseObject obj, Color value)
		{
			((Panel)obj).setOverlayTextureColor(value);
		}

		private static Color BaseObject_Get_Overlaytexturecolor(BaseObject obj)
		{
			return ((Panel)obj).getOverlayTextureColor();
		}


		/// <summary>
		/// Keeps Instances balanced against the constructor's increment.
		/// </summary>
		~Panel()
		{
			Instances--;
		}

		/// <summary>
		/// The previous holder is notified even when it is this same panel; Panel's own
		/// OnUnfocusing does nothing.
		/// </summary>
		public override void OnFocusing()
		{
			if(FocusedPanel != null)
			{
				FocusedPanel.OnUnfocusing();
			}
			FocusedPanel = this;
		}

		public override void OnUnfocusing()
		{
		}

		/// <summary>
		/// Copies the resolved Actual* values into X, Y, Width and Height, then clears the flag;
		/// Width and Height still pass through the min/max clamp.
		/// </summary>
		public void ConvertProcentToPixels()
		{
			if(DimensionInProcent)
			{
				X = ActualX;
				Y = ActualY;

				Width = ActualWidth;
				Height = ActualHeight;

				DimensionInProcent = false;
			}
		}

		/// <summary>
		/// Scales a pixel amount by Width/ActualWidth; with value 50, ActualWidth 200 and Width 40
		/// it returns 10.
		/// </summary>
		public double ConvertPixelsToProcentX(double value)
		{
			return (value / ActualWidth) * Width;
		}

		public double ConvertPixelsToProcentY(double value)
		{
			return (value / ActualHeight) * Height;
		}

		/// <summary>
		/// Divides by the parent's actual size; X 50 in a parent 200 wide becomes 25. Without a
		/// parent it logs and stays in pixel mode, and a zero-sized parent gives infinite or NaN
		/// results.
		/// </summary>
		public void ConvertPixelsToProcent()
		{
			if(DimensionInProcent == false)
			{
				if(this.Parent != null)
				{
					double aw = this.Parent.ActualWidth;
					double ah = this.Parent.ActualHeight;

					X = (X / aw) * 100;
					Y = (Y / ah) * 100;

					Width = (Width / aw) * 100;
					Height = (Height / ah) * 100;

					DimensionInProcent = true;
				}
				else
				{
					Log.Error(this, "Could not run COnvertPixelsToProcent() in BaseObject '" + this.Name + "', Parent was null.");
				}
			}
		}

		/// <summary>
		/// In pixel mode the GetProcent methods read Parent and need it to be non-null.
		/// </summary>
		public double GetProcentX()
		{
			if(DimensionInProcent == true)
				return X;
			double parentWidth = this.Parent.ActualWidth;
			return (X / parentWidth) * 100;
		}

		public double GetProcentY()
		{
			if(DimensionInProcent == true)
				return Y;
			double parentHeight = this.Parent.ActualHeight;
			return (Y / parentHeight) * 100;
		}

		public double GetProcentWidth()
		{
			if(DimensionInProcent == true)
				return Width;
			double parentWidth = this.Parent.ActualWidth;
			return (Width / parentWidth) * 100;
		}

		public double GetProcentHeight()
		{
			if(DimensionInProcent == true)
				return Height;
			double parentHeight = this.Parent.ActualHeight;
			return (Height / parentHeight) * 100;
		}

		/// <summary>
		/// In percent mode the base class's ActualWidth/ActualHeight supply the pixel size.
		/// </summary>
		public double GetPixelWidth()
		{
			if(DimensionInProcent == true)
				return ActualWidth;
			return Width;
		}

		public double GetPixelHeight()
		{
			if(DimensionInProcent == true)
				return ActualHeight;
			return Height;
		}

		public enum TouchTest
		{
			Rectangle = 1, Circle = 2
		}

		public TouchTest CurrentTouchTest {
			get;
			set;
		}

		/// <summary>
		/// The rectangle test is strict, so a point on an edge misses, while the circle test uses
		/// &lt;= and counts the rim. For a 100x50 shape at 10,10 the circle is centred at 60,35
		/// with radius 25. The id is not consulted.
		/// </summary>
		public override bool IsMouseOver(double x, double y, int id)
		{
			if(AlwaysTouchable) return true;

			if(CurrentTouchTest == Panel.TouchTest.Rectangle)
			{
				if(x > ShapeRectangle.X && x < ShapeRectangle.X + ShapeRectangle.Width &&
					y > ShapeRectangle.Y && y < ShapeRectangle.Y + ShapeRectangle.Height){
					return true;
				}

			}

			else if(CurrentTouchTest == Panel.TouchTest.Circle)
			{
				double _x = ShapeRectangle.X + ShapeRectangle.Width * 0.5;
				double _y = ShapeRectangle.Y + ShapeRectangle.Height * 0.5;
				double distance = SharpDepend.Utils.Math.Distance(_x, _y, x, y);
				double radius = Math.Min(ShapeRectangle.Width, ShapeRectangle.Height) * 0.5;
				if(distance <= radius)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With skipIntersection false this is the normal path. When true, it reuses ShapeRectangle
		/// and TextureInterclipped from an earlier CalculateIntersection and skips the hooks, the
		/// background checks and the overlay.
		/// </summary>
		public virtual void Render(SharpDepend.IGraphicsDevice canvas, Parent parent, bool skipIntersection)
		{
			if(skipIntersection == false)
			{
				this.Render(canvas, parent);
				return;
			}
			if(parent.OwnerPanel == null) return; // don't render when out of viewport

			if(Visible)
			{
				// render
				canvas.Draw(ref ShapeRectangle, this.BackgroundColor, this.Texture.BaseTexture, ref TextureInterclipped);
				this.SubRender(canvas, parent);
			}
		}

		/// <summary>
		/// CalculateIntersection overwrites ShapeRectangle on the next normal render, so a custom
		/// bound lasts only until then.
		/// </summary>
		public void SetCustomIntersectBound(Vector4 bound)
		{
			this.ShapeRectangle = bound;
		}

		public void SetCurrentRecordingFrameOffset(int currentOffset)
		{
			this.m_renderFrameOffset = currentOffset;
		}

		public int GetCurrentRecordingFrameOffset()
		{
			return this.m_renderFrameOffset;
		}

		/// <summary>
		/// The order matters: the intersection must be resolved before drawing, children get the
		/// narrowed parent, and the overlay is drawn last over the children with the same parent so
		/// it fills this panel.
		/// </summary>
		public override void Render(SharpDepend.IGraphicsDevice canvas, Parent parent)
		{
			parent = CalculateIntersection(this, parent);

			if(parent.OwnerPanel == null) return; // don't render when out of viewport
			if(Visible)
			{
				BeforeRender(canvas, parent);

				// Skipped when fully transparent or when IntersectClip collapsed the rectangle to
				// zero size.
				if (BackgroundColor.A > 0 && ShapeRectangle.Width > 0 && ShapeRectangle.Height > 0)
					canvas.Draw(ref ShapeRectangle, this.BackgroundColor, this.Texture.BaseTexture, ref TextureInterclipped);

				this.SubRender(canvas, parent);
				AfterRender(canvas, parent);

				if(m_overlayTexture != null)
					m_overlayTexture.Render(canvas, parent);
			}
		}

		public bool OutSideViewport()
		{
			return false;
		}

		/// <summary>
		/// Parts render before components, so components draw on top.
		/// </summary>
		protected void SubRender(SharpDepend.IGraphicsDevice canvas, Parent parent)
		{
			List<BaseObject> components = this.Components;
			for (int i = 0; i < Parts.Count; i++)
			{
				// Each child is temporarily centred in the parent and shrunk to the parent's size
				// if larger, then its layout is restored after rendering. A child 80 wide in a
				// parent 200 wide gets X 60.
				if (CentringComponents)
				{
					double px = Parts[i].X;
					double py = Parts[i].Y;
					double pwidth = Parts[i].Width;
					double pheight = Parts[i].Height;
					Parts[i].X = parent.Width / 2.0 - Parts[i].Width / 2.0;
					Parts[i].Y = parent.Height / 2.0 - Parts[i].Height / 2.0;

					if (Parts[i].Height > parent.Height)
					{
						Parts[i].Height = parent.Height;
						Parts[i].Y = 0;
					}
					if (Parts[i].Width > parent.Width)
					{
						Parts[i].Width = parent.Width;
						Parts[i].X = 0;
					}

					Parts[i].Render(canvas, parent);

					Parts[i].Width = pwidth;
					Parts[i].Height = pheight;
					Parts[i].X = px;
					Parts[i].Y = py;
				}
				else
				{
					Parts[i].Render(canvas, parent);
				}
			}
			for (int i = 0; i < components.Count; i++)
			{
				if (CentringComponents)
				{
					double px = components[i].X;
					double py = components[i].Y;
					double pwidth = components[i].Width;
					double pheight = components[i].Height;
					components[i].X = parent.Width / 2.0 - components[i].Width / 2.0;
					components[i].Y = parent.Height / 2.0 - components[i].Height / 2.0;

					if (components[i].Height > parent.Height)
					{
						components[i].Height = parent.Height;
						components[i].Y = 0;
					}
					if (components[i].Width > parent.Width)
					{
						components[i].Width = parent.Width;
						components[i].X = 0;
					}

					components[i].Render(canvas, parent);

					components[i].Width = pwidth;
					components[i].Height = pheight;
					components[i].X = px;
					components[i].Y = py;
				}
				else
				{
					components[i].Render(canvas, parent);
				}
			}
		}

		/// <summary>
		/// Center ignores X, Y and the direction flags and does not update WidthLast/HeightLast. In
		/// percent mode, with a parent 400 wide, X 10 and Width 25, px becomes 40 and width 100;
		/// RightToLeft first mirrors X to 100 - 10 - 25 = 65, giving 260.
		/// </summary>
		protected Parent CalculateIntersection(Panel panel, Parent parent)
		{
			double width = Width;
			double height = Height;
			double px = X;
			double py = Y;

			if(Center)
			{
				px = parent.Width * 0.5 - width * 0.5;
				py = parent.Height * 0.5 - height * 0.5;
			}
			else if(DimensionInProcent)
			{
				if(RightToLeft) px = 100 - px - width;
				if(BottomToTop) py = 100 - py - height;


				double pw = parent.Width * 0.01f;
				double ph = parent.Height * 0.01f;

				px = pw * px;
				py = ph * py;
				width = pw * width;
				height = ph * height;

				WidthLast = width;
				HeightLast = height;
			}
			else
			{
				if(RightToLeft) px = parent.Width - px - width;
				if(BottomToTop) py = parent.Height - py - height;

				WidthLast = Width;
				HeightLast = Height;
			}

			// Since the old values start at 0, the first render with a non-zero size always raises
			// OnResized.
			if(_old_height != this.HeightLast || _old_width != this.WidthLast)
			{
				OnResized();
				_old_height = HeightLast;
				_old_width = WidthLast;
			}

			Parent dChild = ValraVo.Graphics.Components.Parent.Default;

			// Refreshed every frame, so any earlier value in TextureUVMap is replaced before
			// IntersectClip reads it.
			TextureUVMap = this.Texture.Dimension;

			// Without clipping, the coordinates are truncated to whole pixels and the full
			// Dimension2 source rectangle is used.
			if(Intersectable)
			{
				IntersectClip(ref ShapeRectangle, ref TextureInterclipped, this.Texture, px + parent.X, py + parent.Y, width, height, ref parent, ref TextureUVMap);
			}
			else
			{
				ShapeRectangle.X = (int)(px + parent.X);
				ShapeRectangle.Y = (int)(py + parent.Y);
				ShapeRectangle.Width = (int)width;
				ShapeRectangle.Height = (int)height;
				TextureInterclipped.X = Texture.Dimension2.X;
				TextureInterclipped.Y = Texture.Dimension2.Y;
				TextureInterclipped.Width = Texture.Dimension2.Width;
				TextureInterclipped.Height = Texture.Dimension2.Height;
			}


			// Records this panel's resolved rectangle on the parent and narrows its intersect to
			// ShapeRectangle; the returned value is what children render with.
			dChild = parent;
			dChild.AddPanel(this, px, py, width, height);
			dChild.SetIntersect(ShapeRectangle);

			return dChild;
		}

		/// <summary>
		/// A rectangle fully outside the parent's intersect gets zero size and keeps its old
		/// texture rectangle. Otherwise each overlapping edge is trimmed, and the texture source
		/// moves in proportion. With SectX 100, x 80, width 100 and a texture 256 wide with full
		/// UV, the texture X becomes 51, its width 205, and the rectangle becomes X 100, width 80.
		/// </summary>
		protected static void IntersectClip(ref Vector4 rectangle, ref Vector4 intersectedTexture, RTexture texture, double x, double y, double width, double height, ref Parent parent, ref Vector4 TextureUVMap)
		{
			// not inside

			if(x - parent.SectX > parent.SectWidth || x - parent.SectX + width < 0 || y - parent.SectY > parent.SectHeight || y - parent.SectY + height < 0)
			{
				rectangle.Width = 0;
				rectangle.Height = 0;
				return;
			}
			rectangle.X = (int)x;
			rectangle.Y = (int)y;
			intersectedTexture.X = (int)(texture.Dimension2.Width * TextureUVMap.X);
			intersectedTexture.Y = (int)(texture.Dimension2.Height * TextureUVMap.Y);
			intersectedTexture.Width = (int)(texture.Dimension2.Width * TextureUVMap.X2);
			intersectedTexture.Height = (int)(texture.Dimension2.Height * TextureUVMap.Y2);
			rectangle.Width = (int)width;
			rectangle.Height = (int)height;
			// intersect left side
			if(rectangle.X < parent.SectX)
			{
				intersectedTexture.X = (int)(((parent.SectX - rectangle.X) / width) * (texture.Dimension2.Width * TextureUVMap.X2) + texture.Dimension2.Width * TextureUVMap.X);
				intersectedTexture.Width = (int)(texture.Dimension2.Width * (TextureUVMap.X + TextureUVMap.X2) - intersectedTexture.X);
				double diff = rectangle.Width - (int)(parent.SectX - rectangle.X);
				rectangle.X = (int)(parent.SectX);
				rectangle.Width = diff;
			}

			// Intersect top side
			if(rectangle.Y < parent.SectY)
			{
				intersectedTexture.Y = (int)(((parent.SectY - rectangle.Y) / height) * (texture.Dimension2.Height * TextureUVMap.Y2) + texture.Dimension2.Height * TextureUVMap.Y);
				intersectedTexture.Height = (int)(texture.Dimension2.Height * (TextureUVMap.Y + TextureUVMap.Y2) - intersectedTexture.Y);
				double diff = rectangle.Height - (int)(parent.SectY - rectangle.Y);
				rectangle.Y = (int)(parent.SectY);
				rectangle.Height = diff; 
			}

			// Intersect Right side
			double rx = rectangle.X + rectangle.Width;
			double dx = parent.SectX + parent.SectWidth;

			if(rx > dx)
			{
				if(x < parent.SectX)// texture fraction alteration when the width was beyond the outside left border
				{
					intersectedTexture.Width = (int)((texture.Dimension2.Width - (rx-dx)/width*texture.Dimension2.Width +((x - parent.SectX)) / width * texture.Dimension2.Width) * TextureUVMap.X2);
				}
				else // normal
				{
					intersectedTexture.Width = (int) ((texture.Dimension2.Width - (rx - dx)/width*texture.Dimension2.Width) * TextureUVMap.X2);
				}
				rectangle.Width -= (int)(rx - dx);
			}

			// Intersect bottom side
			double ry = rectangle.Y + rectangle.Height;
			double dy = parent.SectY + parent.SectHeight;
			if(ry > dy)
			{
				if(y - parent.SectY < 0)// texture fraction alteration when the height was beyond the outside top border
				{
					intersectedTexture.Height = (int)((texture.Dimension2.Height - (ry - dy) / height * texture.Dimension2.Height + ((y - parent.SectY)) / height * texture.Dimension2.Height) * TextureUVMap.Y2);
				}
				else // normal
				{
					intersectedTexture.Height = (int) ((texture.Dimension2.Height - (ry - dy) / height * texture.Dimension2.Height) * TextureUVMap.Y2);
				}
				rectangle.Height -= (int)(ry - dy);
			}

			// Insets the source rectangle by one texel on every side, so 0,0,256,256 becomes
			// 1,1,254,254; this is skipped only when the width is exactly 1.
			if(intersectedTexture.Width != 1)
			{
				intersectedTexture.X += 1;
				intersectedTexture.Y += 1;
				intersectedTexture.Width -= 2;
				intersectedTexture.Height -= 2;
			}
		}


		/// <summary>
		/// Components update before parts, each list from the end, so a child that removes itself
		/// from its list during Update does not cause the next one to be skipped. When Updating is
		/// false, the whole subtree and OnUpdate are skipped.
		/// </summary>
		public override void Update()
		{
			if(Updating)
			{
				for(int i = Components.Count - 1; i > -1; i--)
				{
					Components[i].Update();
				}

				for(int i = Parts.Count - 1; i > -1; i--)
				{
					Parts[i].Update();
				}

				OnUpdate();
			}
		}

		/// <summary>
		/// Hook called after all children have updated; Panel leaves it empty.
		/// </summary>
		public override void OnUpdate()
		{

		}
	}
}
