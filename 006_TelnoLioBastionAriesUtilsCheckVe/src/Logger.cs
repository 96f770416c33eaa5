/*----------------------------------------------------------------
	Basic Logger
 ----------------------------------------------------------------*/

using System;



namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml {
	public static class Logger {
		public static string DefaultSource;

		/// <summary>
		/// Runs once before Logger is first used: it stores the app domain's friendly name and
		/// subscribes so any unhandled exception is written to standard error.
		/// </summary>
		static Logger() {
			DefaultSource = AppDomain.CurrentDomain.FriendlyName;
			AppDomain.CurrentDomain.UnhandledException += LoggerUnhandledExceptionEventHandler;
		}

		private static void LoggerUnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e) {
			LogError(string.Format("Возникло необработанное исключение:\n{0}", e.ExceptionObject));
		}

		/// <summary>
		/// Goes out at warning level on standard output; a non-empty message is put before the
		/// exception text, then a new line and the stack trace.
		/// </summary>
		public static void LogException(Exception exception, string message = "") {
			string text = string.IsNullOrEmpty(message) ? exception.Message + Environment.NewLine + exception.StackTrace :
				message + " " + exception.Message + Environment.NewLine + exception.StackTrace;
			LogWarning(text);
		}
		
		public static void LogInfo(string infoMessage) {
			Console.WriteLine(infoMessage);
		}
		
		public static void LogWarning(string warningMessage) {
			Console.WriteLine(warningMessage);
		}

		/// <summary>
		/// Only errors use standard error; info and warning both go to standard output.
		/// </summary>
		public static void LogError(string errorMessage) {
			Console.Error.WriteLine(errorMessage);
		}
	}
}
