/*
 * Shows a loading form on its own thread and message loop while the main form is built, then runs
 * the main form once mainReady becomes true.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using TVControl;

namespace Launcher
{
	internal static class Program
	{
		private static loading loadingForm;
		public static bool mainReady;

		[MTAThread]
		private static void Main()
		{
			IntPtr mainHandle = outscreen.getInstance().Handle;
			Thread thread1 = new Thread(new ThreadStart(RunLoadingForm));
			thread1.Start();
			Form mainForm = outscreen.getInstance();
			while (!mainReady)
			{
				Thread.Sleep(1);
			}
			Application.Run(mainForm);
		}

		private static void RunLoadingForm()
		{
			loadingForm = new loading();
			Application.Run(loadingForm);
		}
		public static void CloseLoadingForm()
		{
			if (loadingForm == null)
			{
				return;
			}
		
			// Close has to run on the loading form's own thread, so it is marshalled there through
			// Invoke.
			loadingForm.Invoke(new EventHandler(loadingForm.Close));	
			loadingForm.Dispose();
			loadingForm = (null);
			GC.Collect();

		}

		
	}
}
