/*
 * Frame part kinds used by drawing code, each with a fixed explicit value.
 */
using System;

namespace OpenNETCF.Drawing
{
	[Serializable]
	public enum FrameType
	{
		Caption                     = 1,
		Scroll                      = 3,
		Button                      = 4,
	}
}
