/*
 * Posts a custom event, a key plus a JSON data string, to a tracking endpoint as a form-encoded
 * request. Execute checks both values, queues the send on the thread pool and returns at once, so
 * success means only that the send was queued. Network errors are written to the console and never
 * reach the caller.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using System.Web;

namespace norvoMex
{
	/**
	 * Tracks a custom event.
	 */
	public class Method_track : DeviceAPIMethod
	{
		/**
		 * The unique key for the App.
		 */
		public string key { get; set; }

		/**
		 * Custom JSON data you'd like to store with the event. For example,
		 * {"track":"Your custom data here..."}
		 */
		public string data { get; set; }

		public override DeviceAPIMethodResult Execute ()
		{
			// A missing key or data fails the call before any work is queued.
			if(string.IsNullOrEmpty(key) || string.IsNullOrEmpty(data)) {
				return new Result() {
					success = false
				};
			}

			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object state) {
				try
				{
					// The TRACKING_ZONE environment variable overrides the built-in endpoint.
					string zone = Environment.GetEnvironmentVariable("TRACKING_ZONE") ?? "https://console.tracking-host.example/Data/Track";

					string postData = "key=" + Uri.EscapeDataString(key) + "&data=" + Uri.EscapeDataString(data).Replace(" ", "%20");
					byte[] bytes = Encoding.UTF8.GetBytes(postData);

					Uri uri = new Uri(HttpUtility.UrlPathEncode(zone));
					HttpWebRequest request = (HttpWebRequest) HttpWebRequest.Create(uri);
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = bytes.Length;

					// Set with the device UserAgent, for targeting cookie.
					if(Common.UserAgent != null) {
						request.UserAgent = Common.UserAgent;
					}

					using(Stream ourStream = request.GetRequestStream()) {
						ourStream.Write(bytes, 0, bytes.Length);
						ourStream.Close();
					}

					// Getting the response completes the request, and its body is discarded.
					using(WebResponse response = request.GetResponse()) {
					}
				}
				catch(WebException e) {
					Console.WriteLine(e.Status + " " + e.Message);

					// A server error response carries a body, which is printed to help diagnose
					// the failure.
					if(e.Response != null) {
						using(var reader = new StreamReader(e.Response.GetResponseStream()))
						{
							Console.WriteLine(reader.ReadToEnd());
						}
					}
				}
				catch(Exception e1) {
					Console.WriteLine(e1);
				}
			}));

			return new Result() {
				success = true
			};
		}

		public class Result : DeviceAPIMethodResult
		{
			public Result () : base()
			{
			}
		}
	}
}
