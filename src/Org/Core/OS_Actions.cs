namespace norvoMex.Core
{
	/** What the shared code asks of the platform. */
	public abstract class OS_Actions
	{
		public static OS_Actions Instance;

		/** Extracts the app's UI and returns its folder. */
		public abstract string UpdateAndExtractUI ();

		/// <summary>
		/// Droid posts the script to the UI thread, so it may run after this returns.
		/// </summary>
		public abstract void ExecuteJavaScript (string script);
	}
}
