/*
 * Start record window that is given the recordable sources and a callback, which runs with the
 * active sources and returns a Boolean.
 */
using System;
using System.Collections.Generic;
using SoundEngine3.AudioContent;

namespace ValraVo.WindowsManager.Windows
{
	public delegate Boolean WindowStartRecordRun(IEnumerable<IRecordableSource> activeRecordable);

	public interface IWindowStartRecord
		: IWindowContent
	{
		void SetData(WindowStartRecordRun windowStartRecordRun, IEnumerable<IRecordableSource> recordableSources);
	}
}
