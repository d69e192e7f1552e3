/*
 * Holds one assembly-wide clsVB6.clsKonvert reference, null until something assigns it.
 */
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.VB6
{
	internal static class stVB6
	{
		internal static clsVB6.clsKonvert clKonvert;
	}
}
