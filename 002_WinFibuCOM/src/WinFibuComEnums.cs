using System.Runtime.InteropServices;

namespace WinFibuCOM
{
	[ComVisible(true),
	Guid("2CF8C1FE-57F5-41A1-81FB-14A7C5E30FA5"),
	ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public sealed class WinFibuComEnums
	{
		/// <summary>
		/// The analysis programs whose key figures are kept per account in Konten_Zusatzfelder.
		/// </summary>
		[ComVisible(true)]
		public enum EnumSchnittstellenProgramm
		{
			WinAnalyse,
			WinDiagnose,
			CashTrends,
		}
	}
}
