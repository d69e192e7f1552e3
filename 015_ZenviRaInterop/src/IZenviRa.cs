/*
 * Declares the dual COM contract that cZenviRa implements, so hosts can bind early or late.
 * Callers must run Initialize first, because StartSession, the property getters and the other
 * calls all depend on it.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenviRa.Interop
{
    /// <summary>
    /// The GUID string lives in cZenviRa so the class and its interfaces share one set of
    /// constants.
    /// </summary>
    [Guid(cZenviRa.InterfaceGuid)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IZenviRa
	{
		[DispId(0)]
		void Initialize(string serviceHostName, bool hasUserInterface);

		[DispId(1)]
		bool StartSession(string vendor, string prgIds, int major, int minor, string moduleIds, string identifier, string sessionId);

		[DispId(2)]
		void StopSession();

		[DispId(3)]
		bool IsModuleActive(string moduleId);

        [DispId(4)]
        string ServiceHostName { get; }

        [DispId(5)]
        bool UseInterface { get; }

        [DispId(6)]
        string ProgrammId { get; }

        [DispId(7)]
        int Major { get; }

        [DispId(8)]
        int Minor { get; }

        [DispId(9)]
        string SessionId { get; }

        /// <summary>
        /// Dispatch ids 10 to 12 belong to the IZenviRaEvents methods, so these two members
        /// continue at 13.
        /// </summary>
        [DispId(13)]
        bool GetInitialLicenses(string vendor, string prgId, int major, int minor, string moduleIds);

        [DispId(14)]
        bool IsModuleActiveInitial(string vendor, string prgId, int major, int minor, string moduleId);
    }
}
