/*
 * Start, Abbruch and Ende each receive the clsWarten instance; only Start returns a value, and
 * DispIds 1 to 3 fix dispatch numbers.
 */
using System.Runtime.InteropServices;

namespace Dorririo.VelreNor.FrameWork.Warten
{
	public interface IWarten
	{
		[DispId(1)]
		object Start(clsWarten clWarten);

		[DispId(2)]
		void Abbruch(clsWarten clWarten);

		[DispId(3)]
		void Ende(clsWarten clWarten);
	}
}
