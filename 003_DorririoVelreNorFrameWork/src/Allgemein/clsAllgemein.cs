/*
 * Static helpers over Win32 calls: they start a thread, enable or disable windows by handle, read
 * the foreground window and window titles, wrap raw handles as IWin32Window, and trim the process
 * working set. Methods that take a nullable handle return a neutral result (false, null or a fixed
 * text) for null without calling Win32. Aktives_Fenster_sperren uses the static _LockedWindows
 * list as a stack, so its true and false assignments must pair in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Dorririo.VelreNor.FrameWork.Allgemein
{
	public class clsAllgemein
	{
		#region Statics

		/// <summary>
		/// Stack of handles disabled through Aktives_Fenster_sperren; the last entry is the next
		/// one re-enabled.
		/// </summary>
		private static System.Collections.Generic.List<System.IntPtr> _LockedWindows = new System.Collections.Generic.List<System.IntPtr>();

		#endregion


		/// <summary>
		/// The thread is started before it is returned, so callers can only join or inspect it, not
		/// configure it first.
		/// </summary>
		public static Thread Thread_Start(Action action)
		{
			Thread thd = new Thread(() =>
			{
				action.Invoke();
			}
			);
			thd.Start();
			return thd;
		}

		#region Fenster-Operationen


		#region EnableWindow

		[DllImport("user32.dll")]
		private static extern bool EnableWindow(IntPtr hwnd, bool bEnable);

		/// <summary>
		/// EnableWindow receives the inverse of bSperren, so true disables input to the window.
		/// </summary>
		public static bool Fenster_sperren(IntPtr? hwnd, bool bSperren)
		{
			bool erg = false;

			if (hwnd != null)
			{
				erg = EnableWindow((IntPtr)hwnd, bSperren == false);
			}

			return erg;
		}

		#endregion

		#region GetForegroundWindow

		[DllImport("user32.dll")]
		private static extern IntPtr GetForegroundWindow();
		public static IntPtr Aktives_Fenster_hWnd
		{
			get { return GetForegroundWindow(); }
		}
		#endregion

		#region GetWindowText

		[DllImport("user32.dll")]
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder text,
        int count);

		#endregion

		#region IsWindow

		[DllImport("user32.dll")]
		private static extern bool IsWindow(IntPtr hWnd);

		public static bool Fenster_Aktiv(IntPtr? hWnd)
		{
			bool erg = false;

			if (hWnd != null)
			{
				erg = IsWindow((IntPtr)hWnd);
			}

			return erg;
		}
		#endregion

		#region Class WindowWrapper

		/// <summary>
		/// Lets a bare handle be passed wherever an IWin32Window is expected, such as an owner
		/// parameter.
		/// </summary>
		private class WindowWrapper : System.Windows.Forms.IWin32Window
		{
			private IntPtr _hwnd;
			public WindowWrapper(IntPtr handle)
			{
				_hwnd = handle;
			}
			public IntPtr Handle
			{
				get { return _hwnd; }
			}
		}

		#endregion

		public static IWin32Window Aktives_Fenster
		{
			get { return new WindowWrapper(GetForegroundWindow()); }
		}

		/// <summary>
		/// No IsWindow check is made, so a stale handle is still wrapped.
		/// </summary>
		public static IWin32Window Fenster_byHandle(IntPtr? phWnd)
		{
			IWin32Window retVal = null;

			if (phWnd != null)
			{
				retVal = new WindowWrapper((IntPtr)phWnd);
			}

			return retVal;
		}

		/// <summary>
		/// Example: locking window A and then window B, the first false re-enables B and the second
		/// re-enables A; a false with an empty list does nothing.
		/// </summary>
		public static bool Aktives_Fenster_sperren
		{
			set
			{
				if (value == true)
				{
					var acthWnd = GetForegroundWindow();
					_LockedWindows.Add(acthWnd);
					Fenster_sperren(acthWnd, true);
				}
				else
				{
					if (_LockedWindows.Count > 0)
					{
						var hWnd = _LockedWindows.LastOrDefault();
						Fenster_sperren(hWnd, false);
						_LockedWindows.Remove(hWnd);
					}
				}
			}
		}

		public static string FensterTitel_by_Handle(IntPtr? handle)
		{
			if (handle != null)
			{
				// GetWindowText counts the terminating null, so at most 255 characters come back
				// and longer titles are cut.
				int nChars = 256;
				StringBuilder Buff = new StringBuilder(nChars);

				// A return of 0 also occurs for a valid window with an empty title, which then
				// yields the not-found text.
				if (GetWindowText((IntPtr)handle, Buff, nChars) > 0)
				{
					return Buff.ToString();
				}
				else
				{
					return "Fenster nicht gefunden";
				}
			}
			else
			{
				return "hWnd = Null";
			}
		}

		#endregion

		/// <summary>
		/// Forces collections and waits for finalizers, then on NT passes -1 and -1 to ask Windows
		/// to trim the working set as far as possible.
		/// </summary>
		public static void Speicher_freigeben()
		{
			GC.Collect();
			GC.Collect();
			GC.WaitForPendingFinalizers();

			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
			}
		}

		[DllImport("kernel32.dll")]
		private static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);
	}
}
