/*
 * Renders the Mandelbrot set into a 512 by 512 texture that becomes the panel's base texture, over
 * the complex window rangex1..rangex2 by rangey1..rangey2. The constructor builds the palette and
 * texture before the first render, and Zoom narrows the window and renders again.
 */
namespace Fenrano.GUIEngineCore._Component.Experiments
{
	using ValraVo.Graphics.GUI;
	using SharpDepend.Datatypes;
	using ValraVo.Graphics.Components;


	public class FXMandelbrot : Panel
	{
		private int mandelbrot_width = 512;
		private int mandelbrot_height = 512;

		private Texture m_madelbrot;
		private int[] m_mandelbrot_data;

		private int[] colorPalette;

		private float zoom;
		private int step;

		public float rangex1 = -2.0f;
		public float rangex2 = 0.5f;
		public float rangey1 = -1.4f;
		public float rangey2 = 1.4f;
		public int numIterations = 128;

		public FXMandelbrot (BasicGuiManager engineCore) : base(engineCore) 
		{
			Width = 100;
			Height = 100;

			initMandel ();
			update ();
		}

		/// <summary>
		/// Moves every bound inward by value, so each range shrinks by twice value; 0.1 turns x
		/// from -2..0.5 into -1.9..0.4.
		/// </summary>
		public void Zoom(float value)
		{
			this.zoom = value;

			step++;

			rangex1 += value;
			rangex2 -= value;
			rangey1 += value;
			rangey2 -= value;

			update ();
		}

		private void initMandel()
		{
			m_mandelbrot_data = new int[mandelbrot_width * mandelbrot_height];

			colorPalette = new int[256];

			// Builds four 64-entry bands in the high, middle and low bytes; entry 0 is 252 in the
			// low byte alone, and entry 63 is 252 in the middle byte alone.
			for (int i=0; i<64; i++)
			{
				colorPalette[i] = i*4<<8 | (63-i)*4;
			}
			for (int i=64; i<128; i++)
			{
				colorPalette[i] = (i-64)*4<<16 | (127-i)*4<<8;
			}
			for (int i=128; i<192; i++)
			{
				colorPalette[i] = 0xff0000 | (i-128)*4;
			}
			for (int i=192; i<256; i++)
			{
				colorPalette[i] = (255-i)*4<<16 | 0xff;
			}

			m_madelbrot = new Texture (mandelbrot_width, mandelbrot_height);
			// Rendering writes into the array the texture exposes as Data, in place of the one
			// allocated above.
			m_mandelbrot_data = m_madelbrot.Data;

			Texture.BaseTexture = m_madelbrot;

			this.BackgroundColor = Color.White;
		}

		private void update()
		{
			RenderMandelbrot ();
		}

		public void RenderMandelbrot()
		{
			float w = (float) this.mandelbrot_width;
			float h = mandelbrot_height;

			float sw_re, sw_im, x, y, x2, y2;
			float jx = 4;

			float[] p = null;

			if (this.mandelbrot_width > this.mandelbrot_height) 
			{
				p = new float[this.mandelbrot_width + 1];
			} 
			else 
			{
				p = new float[this.mandelbrot_height + 1];
			}

			int colorr;
			int first_index, store_index;

			// Integer division: with 128 iterations this is 1, so the palette index is the escape
			// count modulo 255.
			colorr = 255 / this.numIterations;

			sw_re = (rangex2 - rangex1 ) / w;
			sw_im = (rangey2 - rangey1 ) / h;
			// p holds the imaginary part for each row, stepping down from rangey2 by sw_im, while
			// yi only bounds the inner loop.
			p[0] = rangey2;

			for (int i = 1; i < p.Length; i++) 
			{
				p[i] = p [i - 1] - sw_im;
			}

			first_index = 0;
			store_index = 0;

			float xi = rangex1;
			while (xi <= rangex2) 
			{
				int jj = 0;

				float yi = rangey1;
				while (yi <= rangey2) 
				{
					x = y = x2 = y2 = 0.0f;

					int n = 1;
					while (true)
					{
						// Points still bounded after the last check are stored as 0; once the
						// squared magnitude exceeds 4, the escape count picks a palette colour.
						if (++n > this.numIterations)
						{
							this.m_mandelbrot_data [store_index * this.mandelbrot_width + first_index] = 0;
							break;
						}

						if (x2 + y2 > jx)
						{
							this.m_mandelbrot_data [store_index * this.mandelbrot_height + first_index] = colorPalette [n * colorr % 255];
							break;
						}

						x2 = x * x;
						y2 = y * y;
						y *= x;
						y *= 2;
						y += p [jj];
						x = x2 - y2 + xi;
					}

					jj++;

					if((store_index = store_index + 1) >= this.mandelbrot_height)
					{
						break;
					}

					yi += sw_im;
				}

				if((first_index = first_index + 1) >= this.mandelbrot_width)
				{
					break;
				}

				store_index = 0;
				xi += sw_re;
			}
		}
	}
}
