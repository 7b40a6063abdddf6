using System;
using System.Globalization;
using Newtonsoft.Json;
using norvoMex.Core;

namespace norvoMex
{
	public static class Common
	{
		/** The web view's user agent, for the device API's requests. */
		public static string UserAgent { get; set; }

		public static bool IsDeviceAPIUrl (string url)
		{
			return url.StartsWith ("deviceapi://", StringComparison.OrdinalIgnoreCase);
		}

		/** Runs deviceapi://NAME?ARGS (URL-encoded JSON) and hands the result to the page. */
		public static void ExecuteDeviceAPICall (string url)
		{
			string name = url.Substring (12);
			string args = "{}";
			int query = name.IndexOf ('?');
			if (query >= 0) {
				args = Uri.UnescapeDataString (name.Substring (query + 1));
				name = name.Substring (0, query);
			}

			DeviceAPIMethodResult result;
			try {
				result = ((DeviceAPIMethod) JsonConvert.DeserializeObject (args, Type.GetType ("norvoMex.Method_" + name))).Execute ();
			} catch {
				result = new DeviceAPIMethodResult () { success = false };
			}
			OS_Actions.Instance.ExecuteJavaScript ("onDeviceAPIResult(" + JsonConvert.SerializeObject (name) + ", " + JsonConvert.SerializeObject (result) + ")");
		}

		public static void PositionChanged (double latitude, double longitude)
		{
			// The invariant culture keeps 48.85 from being written 48,85 under cultures such as
			// fr-FR.
			OS_Actions.Instance.ExecuteJavaScript (string.Format (CultureInfo.InvariantCulture, "onPositionChanged({0}, {1})", latitude, longitude));
		}
	}
}
