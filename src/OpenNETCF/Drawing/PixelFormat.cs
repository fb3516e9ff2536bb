/*
 * Named pixel formats with fixed integer codes; three layouts are listed.
 */
using System;


namespace OpenNETCF.Drawing
{
	[Serializable]
	public enum PixelFormat
	{
		Format16bppRgb555            = 0x00021005,
		Format16bppRgb565            = 0x00021006,
		Format24bppRgb               = 0x00021808
	}
}
