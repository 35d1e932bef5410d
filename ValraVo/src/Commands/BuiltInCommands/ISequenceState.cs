/*
 * Holds the old and new start, length, index and index height of a sequence object, with
 * HasChanged reporting whether the state changed.
 */
using System;

namespace ValraVo.Commands.BuiltInCommands
{
	public interface ISequenceState
	{
		double OldStart { get; set; }
		double OldLength { get; set; }
		double OldIndex { get; set; }
		double OldIndexHeight { get; set; }


		double Start { get; set; }
		double Length { get; set; }
		double Index { get; set; }
		double IndexHeight { get; set; }

		bool HasChanged();
	}
}
