/*
 * Base class for a module's UI. It turns layout text supplied by a subclass into a parsed
 * CustomNode and holds the module's grid cell and span. The constructor stores the module, sets
 * empty background expressions and a 1x1 cell at row 0, column 0, and then builds the layout once;
 * DoLayout rebuilds it on demand. Subclasses react to panel creation and teardown through
 * OnUICreated and OnUIDestoyed, which the internal Raise methods forward to.
 */
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents;
using System;
using System.Text;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel;
using ValraVo.Graphics.Components;
using SharpDepend.Storage;
using SharpDepend.Datatypes;
using SharpDepend.Storage.DataFormats;
using System.IO;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI
{
	public sealed class BackgroundAlgorithmExpression
	{
		public string R { get; set; }
		public string G { get; set; }
		public string B { get; set; }

	}
	public abstract class BaseModuleUI
	{
		public event Action LayoutChanged;

		public ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.BaseModule Module { get; private set; }

		public BackgroundAlgorithmExpression Background { get; set; } = new BackgroundAlgorithmExpression();

		private int mRow;
		private int mRowSpan;
		private int mColumn;
		private int mColumnSpan;

		#region Abstract API
		/// <summary>
		/// Called from the base constructor, so overrides run before the derived constructor body
		/// and can rely only on Module and field initializers.
		/// </summary>
		protected abstract string OnSetLayout(BaseModule module);
		protected abstract void OnUICreated(ModuleUIPanel uiPanel);

		protected abstract void OnUIDestoyed(ModuleUIPanel uiPanel);
		#endregion

		internal CustomNode SerializedLayout { get; set; }

		public BaseModuleUI(BaseModule module)
		{
			if (module == null)
				throw new ArgumentNullException("module");
			this.Module = module;

			this.Background.R = string.Empty;
			this.Background.G = string.Empty;
			this.Background.B = string.Empty;

			this.Row = 0;
			this.RowSpan = 1;
			this.Column = 0;
			this.ColumnSpan = 1;

			SetLayout(module);
		}

		internal void DoLayout()
		{
			SetLayout(this.Module);
		}

		private void SetLayout(BaseModule module)
		{
			// The layout string is encoded as UTF-8 into a memory stream and parsed by
			// CustomNode.SetData with a SimpleC instance. The new node replaces SerializedLayout
			// only if parsing returns normally.
			var rawLayout = OnSetLayout(module);
			using (var ms = new MemoryStream())
			{
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(rawLayout);
				ms.Write(bytes, 0, bytes.Length);

				var layout = new CustomNode();

				layout.SetData(new SimpleC(), ms);

				SerializedLayout = layout;
			}
		}

		internal void RaiseOnUICreated(ModuleUIPanel uiPanel)
		{
			this.OnUICreated(uiPanel);
		}

		public virtual void Refresh()
		{
		}

		internal void RaiseOnUIDestroyed(ModuleUIPanel uiPanel)
		{
			this.OnUIDestoyed(uiPanel);
		}

		public int Row
		{
			get { return mRow; }
			// Each assignment stores the value and raises LayoutChanged, even when the value
			// equals the current one. Negative rows are rejected before any state changes.
			set
			{
				if (value < 0)
					throw new IndexOutOfRangeException("Row can not be lesser than 0");
				mRow = value;

				if (this.LayoutChanged != null)
					LayoutChanged();
			}
		}
		public int RowSpan
		{
			get { return mRowSpan; }
			// Spans must be at least 1; zero or a negative value throws before the stored value or
			// any listener is touched.
			set
			{
				if (value <= 0)
					throw new IndexOutOfRangeException("RowSpan can not be 0 or less");
				mRowSpan = value;

				if (this.LayoutChanged != null)
					LayoutChanged();
			}
		}
		public int Column
		{
			get { return mColumn; }
			set
			{
				if (value < 0)
					throw new IndexOutOfRangeException("Column can not be lesser than 0");
				mColumn = value;

				if (this.LayoutChanged != null)
					LayoutChanged();
			}
		}
		public int ColumnSpan
		{
			get { return mColumnSpan; }
			set
			{
				if (value <= 0)
					throw new IndexOutOfRangeException("ColumnSpan can not be 0 or less");
				mColumnSpan = value;

				if (this.LayoutChanged != null)
					LayoutChanged();
			}
		}
	}
}
