/*
 * Explicit values 0 to 3 keep stored numbers stable if members move.
 */
namespace Dorririo.VelreNor.FrameWork
{
	public enum ENUM_Entwicklungsmodus
	{
		Endverbraucher = 0,
		Endverbraucher_Test = 1,
		Support = 2,
		Pogrammierung = 3,
	}
}
