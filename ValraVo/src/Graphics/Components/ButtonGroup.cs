/*
 * Tracks which Button child of this panel has focus, so callers can step between buttons and click
 * the focused one. Adding and removing components keeps the button list in step with the children
 * and keeps the focus index in range. Render draws the children first, then a translucent selector
 * panel over the focused button.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SharpDepend;
using SharpDepend.Datatypes;

using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics.Components
{
	public class ButtonGroup : Panel
	{
		List<Button> m_buttons = new List<Button>();
		Panel m_selector;
		int m_currentFocused;

		public ButtonGroup(BasicGuiManager engineCore) : base(engineCore)
		{
			m_selector = new Panel(engineCore);
			m_selector.BackgroundColor = new Color(60, 70, 150, 40);
		}

		public override void AddComponent(BaseObject component)
		{
			if (component is Button)
			{
				if (!m_buttons.Contains((Button)component))
					m_buttons.Add((Button)component);
			}
			base.AddComponent(component);
		}

		public override void RemoveComponent(BaseObject component)
		{
			if (component is Button)
			{
				if (m_buttons.Contains((Button)component))
					m_buttons.Remove((Button)component);
			}
			// Runs on every removal, buttons or not: with 3 buttons and focus 2, removing one
			// moves focus to 1, and an empty list gives 0.
			if (m_buttons.Count <= m_currentFocused)
				m_currentFocused = Math.Max(0, m_buttons.Count - 1);
			base.RemoveComponent(component);
		}

		public void SelectNext()
		{
			// Stops at the last button instead of wrapping; on an empty list it goes back to 0.
			if (++m_currentFocused >= m_buttons.Count)
				m_currentFocused = Math.Max(0, m_buttons.Count - 1);
		}

		public void SelectPrevious()
		{
			if(--m_currentFocused < 0)
				m_currentFocused = 0;
		}

		public void Click()
		{
			m_buttons[m_currentFocused].Click();
		}

		public override void OnUpdate()
		{
		}

		public override void Render(IGraphicsDevice canvas, Parent parent)
		{
			base.Render(canvas, parent);

			if (m_buttons.Count > 0)
			{
				Panel focused = m_buttons[m_currentFocused];

				m_selector.X = focused.ActualX;
				m_selector.Y = focused.ActualY;
				m_selector.Width = focused.ActualWidth;
				m_selector.Height = focused.ActualHeight;

				m_selector.Render(canvas, parent);
			}
		}
	}
}
