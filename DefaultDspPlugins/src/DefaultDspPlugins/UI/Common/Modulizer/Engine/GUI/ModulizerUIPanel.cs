/*
 * Panel that renders its Content fitted to its own size while keeping the content's aspect ratio.
 * The content's Width and Height are scaled only while the base render runs and are then restored,
 * so the stored size stays unscaled.
 */
using SharpDepend;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using System;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI
{
	public class ModulizerUIPanel : Panel
	{
		public ModulizerUIPanel(BasicGuiManager engineCore)
			: base(engineCore)
		{
		}

		public Panel Content { get; set; }

		public override void Render(IGraphicsDevice canvas, Parent parent)
		{
			if (Content is Panel)
			{
				Panel c = (Panel)Content;

				if (c.DimensionInProcent == false)
					throw new Exception("Content in ModulizerUIPanel do not support non-dimeansion in percent");

				// Example: an 800x400 panel with 100x100 content gives ratios 8 and 4, so scale is
				// 4 and the content draws at 400x400.
				double scale = 0;

				// Picks the axis with the smaller panel-to-content ratio, then scales both
				// dimensions by that axis's ratio.
				if (
					this.RealWidth / c.Width <
					this.RealHeight / c.Height)
				{
					scale = this.RealWidth / c.Width;
				}
				else
				{
					scale = this.RealHeight / c.Height;
				}

				var cWidth = c.Width;
				var cHeight = c.Height;

				c.Width = c.Width * scale;
				c.Height = c.Height * scale;

				base.Render(canvas, parent);

				c.Width = cWidth;
				c.Height = cHeight;
			}
			else
			{
				base.Render(canvas, parent);
			}
		}
	}
}
