/*
 * COM-visible list with explicit, non-contiguous values; 14 is skipped, so stepping by one fails.
 */
using System.Runtime.InteropServices;

namespace Dorririo.VelreNor.FrameWork
{
	[ComVisible(true)]
	public enum ENUM_MSAccessVersion
	{
		Access_97 = 8,
		Access_2000 = 9,
		Access_XP = 10,
		Access_2003 = 11,
		Access_2007 = 12,
		Access_2010 = 13,
		Access_2013 = 15,
	}
}
