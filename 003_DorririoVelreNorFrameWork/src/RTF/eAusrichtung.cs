/*
 * COM-visible alignment with explicit values 0, 1 and 2.
 */
using System.Runtime.InteropServices;

namespace Dorririo.VelreNor.FrameWork.RTF
{
	[ComVisible(true)]
	public enum eAusrichtung
	{
		Links = 0,
		Zentriert = 1,
		Rechts = 2,
	}
}
