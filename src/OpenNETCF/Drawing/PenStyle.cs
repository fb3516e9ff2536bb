/*
 * Pen line styles, solid or dashed, with fixed numeric values.
 */
using System;

namespace OpenNETCF.Drawing
{
	[Serializable]
	public enum PenStyle
	{
		Solid                        = 0,
		Dash                         = 1,
	}
}
