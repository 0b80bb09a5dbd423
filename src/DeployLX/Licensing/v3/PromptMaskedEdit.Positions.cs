using System;
using System.Text;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// Finding mask positions by what they hold.
	/// </summary>
	internal partial class PromptMaskedEdit
	{
		/// <summary>Kind flag: a position the user types into (not a literal).</summary>
		private const int EditablePosition = 1;
		/// <summary>Kind flag: a position that already holds a typed character.</summary>
		private const int AssignedPosition = 2;

		/// <summary>
		/// Returns the first position from start to end (both included; forward) or from end
		/// down to start (backward) whose kind matches: 1 = editable, 3 = editable and holding a
		/// typed character, so "the last assigned character" is
		/// FindAssignedMaskPosition(output, 0, output.Length, false, 3). Bounds past the mask
		/// are clamped. Returns -1 when no position matches.
		/// </summary>
		public int FindAssignedMaskPosition(StringBuilder output, int start, int end, bool forward, int kind)
		{
			if (_parsedMask == null)
				return -1;
			if (start < 0)
				start = 0;
			if (end >= _parsedMask.Length)
				end = _parsedMask.Length - 1;
			if (start > end)
				return -1;

			if (forward)
			{
				for (int i = start; i <= end; i++)
					if (IsKind(output, i, kind))
						return i;
			}
			else
			{
				for (int i = end; i >= start; i--)
					if (IsKind(output, i, kind))
						return i;
			}
			return -1;
		}

		/// <summary>
		/// Unassigned editable positions are padded with spaces in output (see SetChar), so a
		/// position is assigned when output reaches it and holds something else there.
		/// </summary>
		private bool IsKind(StringBuilder output, int position, int kind)
		{
			if ((kind & EditablePosition) != 0 && _parsedMask[position].IsLiteral)
				return false;
			if ((kind & AssignedPosition) != 0 && (output == null || position >= output.Length || output[position] == ' '))
				return false;
			return true;
		}
	}
}
