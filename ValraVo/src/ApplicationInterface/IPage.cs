/*
 * Base contract for pages: a name and an image, setup against the application, and notice of
 * gaining or losing focus.
 */
using System;
using ValraVo.ApplicationInterface;
using ValraVo.PageControls;

namespace ValraVo.ApplicationInterface
{
	public interface IPage
	{
		String Name { get; }
		String Image { get; }

		void Initialize(IValraVoApplication application);
		void OnFocus();
		void OnUnfocus();
	}
}
