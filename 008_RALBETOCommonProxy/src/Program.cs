using System;
using System.Windows.Forms;
using System.Threading;

namespace RALBETO.Common.Proxy
{
	public class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			_showExceptions = true;

			//You should be careful about using the Application.ThreadException event. 
			//It only catches exceptions that occur on the thread that calls Application.Run, not exceptions thrown on any additional threads you create. 
			//For example, this event will not be raised if you start a thread from within the main function 
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
			Application.Run(new ProxyLoader(args));
		}

		static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			showException(e.Exception);
		}

		static void showException(Exception ex)
		{
			if (_showExceptions && ex != null)
			{
				var exceptionForm = new ExceptionForm(ex.ToString());
				// Shown non-modally, so it runs on the message loop started by Application.Run.
				exceptionForm.Show();
			}
		}

		static void onManualQuit(object sender, EventArgs e)
		{
			Thread.Sleep(500);
			Application.Exit();
		}

		public class ProxyLoader : ApplicationContext
		{
			public ProxyLoader(string[] args)
			{
				try
				{
					// Fewer than three arguments throws IndexOutOfRangeException, which ends in
					// the same dialog as an empty one.
					if (string.IsNullOrEmpty(args[0]) || string.IsNullOrEmpty(args[1]) || string.IsNullOrEmpty(args[2]))
					{
						throw new InvalidOperationException("missing Arguments");
					}

					_assemblyName = args[0];
					_clsName = args[1];
					_namedPipeConnectionName = args[2];

					// The created type must be assignable to cProxyComponent, otherwise the cast
					// throws.
					_proxyComponent = (cProxyComponent)Activator.CreateInstance(_assemblyName, _clsName).Unwrap();
					// Attached before Create, so a quit raised during Create still reaches the
					// handler.
					_proxyComponent.OnManualQuit += new EventHandler(onManualQuit);
					_proxyComponent.Create(_namedPipeConnectionName);
				}
				catch (Exception ex)
				{
					// The context has no main form, so closing this dialog does not end the
					// process.
					if (_showExceptions)
					{
						var exceptionForm = new ExceptionForm(ex.ToString());
						exceptionForm.Show();
					}
				}
			}
		}

		static string _clsName;
		static string _assemblyName;
		static string _namedPipeConnectionName;
		static cProxyComponent _proxyComponent;
		static bool _showExceptions;
	}
}
