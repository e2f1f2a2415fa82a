using System;
using System.Windows;
using EVTARA.FIT.FiberChek;

namespace EVTARA.FIT.FiberChek.UI
{
	/// <summary>
	/// The splash screen shown from the start of the program until its first window has loaded
	/// (not shown when the NoSplash or StartHidden environment setting is on).
	/// </summary>
	public static class FCProSplash
	{
		private static SplashScreen _splash;

		public static void Show()
		{
			// The environment (with the -env: options of the command line) decides; loading it twice does nothing.
			FCProEnvironment.Load();
			if (_splash != null || FCProEnvironment.GetBool("NoSplash") || FCProEnvironment.GetBool("StartHidden"))
			{
				return;
			}
			_splash = new SplashScreen(typeof(FCProSplash).Assembly, "Images/MainWindowSplash2.png");
			_splash.Show(false, true);
		}

		/// <summary>
		/// Called just before the first shell window is shown: the splash stays behind it from now on.
		/// </summary>
		public static void OnJustBeforeFirstWinShow()
		{
			// SplashScreen is topmost; the first window takes over the foreground by being shown.
		}

		/// <summary>
		/// Fades the splash screen out over the given number of milliseconds.
		/// </summary>
		public static void Close(int fadeoutMilliseconds)
		{
			if (_splash != null)
			{
				_splash.Close(TimeSpan.FromMilliseconds(fadeoutMilliseconds));
				_splash = null;
			}
		}
	}
}
