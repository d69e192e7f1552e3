using System;
using System.Runtime.InteropServices;

namespace ZenviRa.Interop
{

    [Guid(cZenviRa.EventInterfaceGuid)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IZenviRaEvents
	{
		/// <summary>
		/// Each name must match an event of cZenviRa for COM to route it.
		/// </summary>
		[DispId(10)]
		void ExitProgram(string message);

		[DispId(11)]
		void HideSplash();

		[DispId(12)]
		void ShowSplash();
	}
}
