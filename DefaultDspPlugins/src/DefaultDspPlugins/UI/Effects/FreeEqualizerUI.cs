/*
 * Editor UI for the FreeEqualizer effect. It draws a spectrum of the effect's first output channel
 * as coloured bars, the equalizer's response curve, and a draggable numbered handle for each band.
 * The constructor builds a logarithmic frequency table and the FFT visualizer. OnSizeChanged turns
 * that table into bar geometry, and OnRender colours the bars from the latest FFT data, redrawing
 * the curve whenever the equalizer or the size changes. Mouse drags map screen coordinates
 * directly onto a band's raw frequency and gain.
 */
using System;
using SoundEngine3.AudioProcessing.Algorithms;
using SoundEngine3.AudioProcessing.Filters;
using System.Collections.Generic;
using System.Linq;
using ValraVo.Graphics.Components;
using ValraVo.DspPlugins;
using DefaultDspPluginsLib.Effects;
using SharpDepend.Datatypes;
using ValraVo.Misc;
using ValraVo.Graphics.Manager;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;

namespace DefaultDspPlugins.UI.Effects
{
	public class FreeEqualizerUI : GuiDspPlugin
	{
		private FreeEqualizer m_freeEqualizer;
		internal FreeEqualizer FreeEqualizer { get { return this.m_freeEqualizer; } }
		AudioVisualizer m_visualiser;
		double[] visuals;
		private Color m_baseColor;

		private ValraVo.Graphics.Components.Label m_label;

		/// <summary>
		/// Used both as the hit-test distance for selecting a handle and as the size passed when
		/// drawing it, so the two stay in step.
		/// </summary>
		private double ParameterDiameter
		{
			get
			{
				return Math.Max(GetX(0.03), GetY(0.03));
			}
		}

		/// <summary>
		/// -1 means no handle. The last selected index survives mouse release, so its crosshair
		/// keeps drawing.
		/// </summary>
		int m_selected_parameter = -1;
		int m_last_selected_parameter = -1;
		double m_selected_x = -1;
		double m_selected_y = -1;

		DoubleClickManager m_doubleClick = new DoubleClickManager(400);
		ParameterInfoDialog m_parameter_info;

		/// <summary>
		/// m_frequencies keeps duplicate entries so that list positions map evenly onto the screen
		/// width, while the hash set holds each distinct value once for building bars.
		/// </summary>
		FastStructList<int> m_frequencies = new FastStructList<int>();
		HashSet<int> m_frequenciesHash = new HashSet<int>();

		FastStructList<Vector2> m_vertices = new FastStructList<Vector2>();
		FastStructList<ushort> m_indices = new FastStructList<ushort>();

		public FreeEqualizerUI()
		{
			// f = exp(i*0.0062)*40+12, truncated. i=1 and i=2 both give 52, while i=1023 gives
			// about 22744, so low entries repeat and high ones spread out.
			for (int i = 1; i < 1024; i++)
			{
				var f = ((Math.Exp(i * 0.0062)) * 40) + 12;
				this.m_frequencies.Add((int)f);
				this.m_frequenciesHash.Add((int)f);
			}

			this.visuals = new double[this.m_frequencies.Count];

			InitFFT(1024);
		}
		public void SetColor(Color baseColor)
		{
			this.m_baseColor = baseColor;
			this.m_parameter_info.SetColor(baseColor);
		}
		FastStructList<Color> m_colors = new FastStructList<Color>();

		FastStructList<int> m_preCalced_indexes = new FastStructList<int>();
		private void PreCalcGeometries(int width, int height)
		{
			this.m_vertices.Clear();
			this.m_indices.Clear();
			this.m_preCalced_indexes.Clear();

			double lastX = 0;
			int indiceLoop = 0;

			int lastFreqIdx = -1;

			// skip2 starts at 1, so the first two distinct FFT bins are not drawn. Their widths
			// accumulate in offset, which ends at the second skipped bin's position and shifts
			// every later bar left so drawing starts at x=0.
			int skip2 = 1;
			double offset = 0;
			foreach (int f in m_frequenciesHash)
			{
				Vector4 newRect = new Vector4();
				int freq = m_visualiser.GetFrequencyIndex(f);

				// Consecutive frequencies that fall in the same FFT bin are merged, so each bar
				// covers one bin and ends at the screen slot of the last table entry equal to f.
				if (lastFreqIdx != freq)
				{
					double lastindexWidth = GetLastIndexVisualPosition(f, m_frequencies, width) - offset;
					if (skip2-- < 0)
					{
						m_preCalced_indexes.Add(freq);
						newRect.X1 = lastX;
						newRect.X2 = lastindexWidth;

						newRect.Y2 = height;
						newRect.Y1 = 0;

						lastX = (lastindexWidth);

						// Four corners per bar, left edge first and then right edge. OnRender
						// relies on this order when it gives the first two corners the previous
						// bin's colour and the last two this bin's colour.
						m_vertices.Add(new Vector2(newRect.X1, newRect.Y1));
						m_vertices.Add(new Vector2(newRect.X1, newRect.Y2));
						m_vertices.Add(new Vector2(newRect.X2, newRect.Y2));
						m_vertices.Add(new Vector2(newRect.X2, newRect.Y1));

						m_indices.Add((ushort)((indiceLoop) * 4 + 0));
						m_indices.Add((ushort)((indiceLoop) * 4 + 1));
						m_indices.Add((ushort)((indiceLoop) * 4 + 2));
						m_indices.Add((ushort)((indiceLoop) * 4 + 2));
						m_indices.Add((ushort)((indiceLoop) * 4 + 3));
						m_indices.Add((ushort)((indiceLoop) * 4 + 0));
						indiceLoop++;
					}
					else
					{
						offset += lastindexWidth;
					}
					lastFreqIdx = freq;
				}
			}
		}

		ShapesManager m_shapes = new ShapesManager();

		private void InitFFT(int FFT_COUNT)
		{
			this.m_visualiser = new AudioVisualizer(
				FFT_COUNT
				);

		}



		protected override void OnSetDspPlugin(SoundEngine3.DspPlugins.BaseDspPluginInstance dsp)
		{
			this.m_freeEqualizer = (FreeEqualizer)dsp;
			base.OnSetDspPlugin(dsp);
		}

		protected override void InitializeGuiComponents(Panel gui)
		{
			// The dialog must exist before SetColor below, which forwards the colour to it.
			this.m_parameter_info = new ParameterInfoDialog(this);

			this.m_label = new Label(gui.EngineCore);

			this.SetColor(new Color(255, 80, 90, 255));

			gui.BackgroundColor = Color.Transparent;

			gui.Events.OnMousePressing2 += Events_OnMousePressing;
			gui.Events.OnMouseMoving += Events_OnMouseMoving;
			gui.Events.OnMouseUnpressing += Events_OnMouseUnpressing;
		}
		private bool Events_OnMousePressing(object sender, double x, double y, int id)
		{
			// A press that the info dialog consumes deselects any handle and skips the hit test.
			if (m_parameter_info.MouseDown(x, y))
			{
				m_selected_parameter = -1;
				return true;
			}

			m_doubleClick.Click();
			bool doubleClicked = m_doubleClick.IsDoubleClicked;

			// The first handle within ParameterDiameter of the press wins, so where handles
			// overlap the lowest band index is picked.
			for (int i = 0; i < m_freeEqualizer.ParametersFrequencies.Length; i++)
			{
				if (Vector2.DistanceBetween(GetParameterPoint(Gui.Display.GraphicsDevice, i), new Vector2(x, y)) <= ParameterDiameter)
				{
					m_selected_parameter = i;
					m_last_selected_parameter = i;
					m_selected_x = x;
					m_selected_y = y;

					if (doubleClicked)
					{
						var b = m_freeEqualizer.ParameterType[m_selected_parameter].EnumValue;
						// A double-click steps the band's filter type to the next BiquadType
						// value, wrapping from 7 back to 0.
						b = (BiquadType)(((int)b) + 1);
						if ((int)b > 7)
						{
							b = 0;
						}
						m_freeEqualizer.ParameterType[m_selected_parameter].EnumValue = b;

					}

					m_parameter_info.SelectParameter(i);

					return true;
				}
			}

			m_parameter_info.MouseDown(x, y);
			m_selected_parameter = -1;
			return false;
		}
		private void Events_OnMouseMoving(object sender, double x, double y, int id)
		{
			if (m_selected_parameter > -1)
			{
				// y maps linearly from -10 at y=0 to +10 at y=RenderHeight and is negated into
				// gain. For a 400-high area, y=100 gives -5 and therefore a gain of +5. x becomes
				// a raw frequency value from 0 to 1.
				double lamt_y = (1.0 / Gui.Display.GraphicsDevice.RenderHeight * y) * 20 - 10;
				double lamt_x = (1.0 / Gui.Display.GraphicsDevice.RenderWidth * x);

				m_freeEqualizer.ParameterFrequency[m_selected_parameter].RawValue = lamt_x;
				m_freeEqualizer.PeakGain[m_selected_parameter].RawValue = -lamt_y;
			}

			m_parameter_info.MouseMove(x, y);
		}
		private void Events_OnMouseUnpressing(object sender, double x, double y, int id)
		{
			m_parameter_info.MouseUp(x, y);
		}
		protected override void OnSizeChanged(int width, int height)
		{
			this.PreCalcGeometries(width, height);
		}
		protected override void OnRender(SharpDepend.IGraphicsDevice canvas)
		{
			m_parameter_info.Width = GetX(0.25);
			m_parameter_info.Height = GetX(0.25);

			// Only the first output channel is analysed. An exception from Process is caught so
			// the rest of the frame still draws.
			if (m_freeEqualizer.OutputChannels.Length > 0)
				try
				{
					m_visualiser.Process(m_freeEqualizer.OutputChannels[0].Samples);
				}
				catch (Exception)
				{ }


			this.m_colors.Clear();

			m_shapes.SetGraphicsDevice(canvas);

			m_shapes.BeginDraw();

			Color lastCol = Color.Black;
			// Each bar's left corners take the previous bar's colour and its right corners its
			// own, which blends adjacent bins; the first bar starts from black.
			for (int i = 0; i < m_preCalced_indexes.Count; i++)
			{
				var freq = m_preCalced_indexes[i];

				var newCol = GetWeidght(m_visualiser.VisualizationData[freq], m_baseColor);

				this.m_colors.Add(lastCol);
				this.m_colors.Add(lastCol);
				this.m_colors.Add(newCol);
				this.m_colors.Add(newCol);

				lastCol = newCol;
			}

			canvas.DrawTriangles(m_vertices, m_indices, this.m_colors);


			if (m_last_selected_parameter > -1)
			{
				var point = GetParameterPoint(canvas, m_last_selected_parameter);
				var col = Color.Orange;
				col.A = (byte)(m_parameter_info.HoldValue * 255);
				canvas.DrawLine(new Vector2(point.X, 0), new Vector2(point.X, canvas.RenderHeight), col);

				canvas.DrawLine(new Vector2(0, point.Y), new Vector2(canvas.RenderWidth, point.Y), col);
			}

			var parent = Parent.Default;
			parent.SetResolution(canvas.RenderWidth, canvas.RenderHeight);

			for (int i = 0; i < m_freeEqualizer.ParametersFrequencies.Length; i++)
			{
				var point = GetParameterPoint(canvas, i);

				m_shapes.DrawFilledCircle(point.X, point.Y, ParameterDiameter, new Color(120, 60, 80, 100), Color.Orange);


				m_label.AutoSize = true;
				m_label.Text = SharpDepend.Utils.Math.ToStringFast(i + 1);
				m_label.Width = this.ParameterDiameter;
				m_label.Height = this.ParameterDiameter;
				m_label.Y = point.Y - ParameterDiameter * .9;
				m_label.X = point.X;
				m_label.Render(canvas, parent);
			}

			// The response curve is recomputed only when the equalizer reports a change or the
			// size changed. The buffer is cleared, and then each band adds its contribution at the
			// table's frequencies.
			if (m_freeEqualizer.HasUpdated() || SizeHasChanged)
			{
				SoundEngine3.SoundLib.ClearAudio(this.visuals, 0, this.visuals.Length);
				for (int j = 0; j < m_freeEqualizer.ParametersFrequencies.Length; j++)
				{
					m_freeEqualizer.AddVisuals(j, this.visuals, this.m_frequencies, canvas.RenderHeight);
				}
			}


			Vector2 lastPoint = new Vector2();
			Vector2 currPoint = new Vector2();
			// Samples are spread evenly across the width and offset from the vertical middle by
			// the negated value. The first segment joins the first point to itself.
			for (int i = 0; i < visuals.Length; i++)
			{
				currPoint.X = (double)canvas.RenderWidth / visuals.Length * i;
				currPoint.Y = canvas.RenderHeight * 0.5 + -visuals[i];

				if (i == 0) lastPoint = currPoint;

				canvas.DrawLine(currPoint, lastPoint, Color.Orange);

				lastPoint = currPoint;
			}

			m_shapes.EndDraw();

			m_parameter_info.Render();

			base.OnRender(canvas);
		}

		private Vector2 GetParameterPoint(SharpDepend.IGraphicsDevice canvas, int p)
		{
			Vector2 newPoint;
			var f = m_freeEqualizer.ParametersFrequencies[p];
			var g = -m_freeEqualizer.ParametersGain[p];
			newPoint.X = GetNearestLastIndexVisualPosition((int)f, m_frequencies, canvas.RenderWidth);
			// Inverse of the drag mapping: a gain of 10 gives y=0 and a gain of -10 gives
			// RenderHeight.
			newPoint.Y = canvas.RenderHeight / 20 * (g + 10);
			return newPoint;
		}

		private double GetLastIndexVisualPosition(int value, FastStructList<int> values, double width)
		{
			return (width / values.Count) * (values.LastIndexOf(value));
		}

		/// <summary>
		/// Returns the slot of the first entry at or above value, where SMath.FindNearestIndex places
		/// the curve. A value above every entry maps to the last slot.
		/// </summary>
		private double GetNearestLastIndexVisualPosition(int value, FastStructList<int> values, double width)
		{
			return (width / values.Count) * SoundEngine3.SMath.FindNearestIndex(value, values);
		}

		/// <summary>
		/// Brightness is 26*ln(1+value) times each base channel, clamped to 0-255, with negative
		/// input treated as 0. For a channel of 80, a value of 0.01 gives 20, and a value of 1
		/// already saturates at 255.
		/// </summary>
		private Color GetWeidght(double value, Color baseColor)
		{
			Color newCol = new Color();
			value = Math.Max(0, value);
			double r = Math.Log(1 + value) * 26;
			double g = Math.Log(1 + value) * 26;
			double b = Math.Log(1 + value) * 26;

			newCol.A = 255;
			newCol.B = (byte)Math.Min(255, Math.Max(0, b * baseColor.B));
			newCol.G = (byte)Math.Min(255, Math.Max(0, g * baseColor.G));
			newCol.R = (byte)(Math.Min(255, Math.Max(0, r * baseColor.R)));
			return newCol;
		}
	}
}
