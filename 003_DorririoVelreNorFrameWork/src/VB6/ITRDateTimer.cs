/*
 * IDispatch-only COM interface whose late-bound callers reach MouseEnter and MouseExit through
 * DispIds 1 and 2.
 */
using System.Runtime.InteropServices;

namespace Dorririo.VelreNor.FrameWork.VB6
{
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ITRDateTimer
	{
		[DispId(1)]
		void MouseEnter();
		[DispId(2)]
		void MouseExit();
	}

}
