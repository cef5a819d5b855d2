/*
 * Writes the message and stack trace of any unhandled exception in the AppDomain to Trace,
 * prefixed "DCCS". A thrown object that is not an Exception is ignored.
 */
using System;
using System;
using System.Windows;
using System.Diagnostics;

namespace WPF_QDCCST
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
		public App()
		{
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			var exception = e.ExceptionObject as Exception;
			if (exception != null)
			{
				Trace.WriteLine("DCCS " + exception.Message);
				Trace.WriteLine("DCCS " + exception.StackTrace);
			}
		}
	}
}
