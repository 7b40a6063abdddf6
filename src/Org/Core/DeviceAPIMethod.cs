namespace norvoMex
{
	/** A device API method, its properties filled from the page's arguments. */
	public abstract class DeviceAPIMethod
	{
		public abstract DeviceAPIMethodResult Execute ();
	}

	public class DeviceAPIMethodResult
	{
		/// <summary>
		/// The property is serialised under this lowercase name, so the page sees {"success":true}.
		/// </summary>
		public bool success { get; set; }
	}
}
