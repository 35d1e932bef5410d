/*
 * Renders a Mandelbrot view centred on posX, posY with half-width rull into a 512 by 512 texture,
 * colouring each pixel from a palette precomputed per iteration count. The constructor builds the
 * palette and hands the pixel array to the texture before the first render. Each Zoom call shrinks
 * the view and renders again.
 */
namespace Fenrano.GUIEngineCore._Component.Experiments
{
	using ValraVo.Graphics.GUI;
	using SharpDepend.Datatypes;
	using ValraVo.Graphics.Components;

	using System;

	public class FXMandelbrot2 : Panel
	{
		private static int Iterators = 128;

		private static bool RenderColors = true;

		private static double ColorRedParameter = 550;
		private static double ColorGreenParameter = 450;
		private static double ColorBlueParameter = 150;

		private static double FinalColorRed = 1;
		private static double FinalColorGreen = 256;
		private static double FinalColorBlue = 256;

		private int mandelbrot_width = 512;
		private int mandelbrot_height = 512;

		private double posX = -0.75;
		private double posY = -0.03;
		private double rull = 1.0;

		private Texture m_madelbrot;
		private int[] m_mandelbrot_data;

		private int[] cs2;

		public FXMandelbrot2(BasicGuiManager engineCore)
			: base(engineCore)
		{
			Width = 100;
			Height = 100;

			initMandel();
			update();
		}

		public void Zoom(float value)
		{
			// Each call keeps 70% of the half-width, giving 1.0, 0.7, 0.49 and so on.
			rull -= 0.3 * rull;

			update();
		}

		private void update()
		{
			RenderMandelbrot();
		}

		private void initMandel()
		{
			m_mandelbrot_data = new int[mandelbrot_width * mandelbrot_height];

			resetColor();

			m_madelbrot = new Texture(mandelbrot_width, mandelbrot_height);

			m_madelbrot.Set(mandelbrot_width, mandelbrot_height, m_mandelbrot_data);

			Texture.BaseTexture = m_madelbrot;

			this.BackgroundColor = Color.White;
		}

		private void resetColor()
		{
			// Holds one colour per iteration count, 128 in all; every colour parameter exceeds
			// 128, so each channel's accumulator grows on every step.
			cs2 = new int[Iterators];

			int ir;
			int ig;
			int ib;

			double cr = 0;
			double cg = 0;
			double cb = 0;

			for (int i = 0; i < Iterators; ++i)
			{
				if (i < ColorRedParameter)
				{
					cr += .5 / ColorRedParameter;
				}

				if (i < ColorGreenParameter)
				{
					cg += .5 / ColorGreenParameter;
				}

				if (i < ColorBlueParameter)
				{
					cb += .5 / ColorBlueParameter;
				}

				if (RenderColors)
				{
					// With these constants red stays below 1 before truncation and so is 0; at i =
					// 127 green is about (0.139 + 0.142) * 256 = 72 and blue about (0.375 + 0.427)
					// * 256 = 205.
					ir = (int)((Math.Sin(i / ColorRedParameter) / 2 + cr) * FinalColorRed);
					ig = (int)((Math.Sin(i / ColorGreenParameter) / 2 + cg) * FinalColorGreen);
					ib = (int)((Math.Sin(i / ColorBlueParameter) / 2 + cb) * FinalColorBlue);
				}
				else
				{
					ir = (int)((double)i / (double)Iterators * FinalColorRed);
					ig = (int)((double)i / (double)Iterators * FinalColorGreen);
					ib = (int)((double)i / (double)Iterators * FinalColorBlue);
				}

				int c = new Color(255, ir, ig, ib).PacketSigned;

				cs2[i] = c;
			}
		}

		public void RenderMandelbrot()
		{
			double r = 0;
			double i = 0;
			double tr = 0;
			double ti = 0;
			double x, y;
			double bottomRightY = 0;
			int countIterators = 0;

			double w = 0;
			double h = 0;

			int index = -1;

			double modul = 1.0;

			x = posX - rull;
			y = posY - rull;

			double topLeftX = posX + rull;

			bottomRightY = posY + rull;

			int width = mandelbrot_width;
			int height = mandelbrot_height;

			// w and h are the per-pixel steps, 2 * rull / 512, which is about 0.0039 at the
			// starting rull of 1.
			w = (topLeftX - x) / width;

			h = (bottomRightY - y) / height;

			r = x;

			int iters = Iterators - 1;

			for (int xx = 0; xx < width; ++xx)
			{
				for (int yy = 0; yy < height; ++yy)
				{
					// modul takes the magnitude of the new z, so the exit test compares |z| with
					// 2.
					while (++countIterators < iters && modul < 2)
					{
						double tmpr = (tr * tr) - (ti * ti) + r; // Takes the real part and imaginary part of Z, multiplies it and then adds the result to X
						ti = (2 * tr * ti) + i; // gets the remaining imaginary part and adds I

						tr = tmpr;
						modul = Math.Sqrt((tr * tr) + (ti * ti));
					}
					// The loop stops once countIterators reaches 127 or the magnitude reaches 2,
					// so the palette index stays within cs2. index starts at -1 and fills the
					// array column by column, at xx * 512 + yy.
					m_mandelbrot_data[++index] = cs2[countIterators];
					tr = ti = 0.000101;
					countIterators = 1;
					modul = 1;
					i = i + h;
				}
				i = y;

				r = r + w;
			}

		}
	}
}
