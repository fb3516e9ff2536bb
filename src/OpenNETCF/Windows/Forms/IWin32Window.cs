/*
 * Contract exposing a native window handle for interop calls.
 */
using System;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
	public interface IWin32Window 
	{
		IntPtr Handle{ get; }
	}
}
