/**
 * Stand-in for the tracking console's /Data/Track: listens on the loopback URL it is given,
 * prints each event's key, data and User-Agent, answers 200.
 */
using System;
using System.IO;
using System.Net;
using System.Web;

var listener = new HttpListener ();
listener.Prefixes.Add (args.Length > 0 ? args [0] : "http://127.0.0.1:5080/");
listener.Start ();
while (true) {
	HttpListenerContext context = listener.GetContext ();
	var form = HttpUtility.ParseQueryString (new StreamReader (context.Request.InputStream).ReadToEnd ());
	Console.WriteLine ("Event key=" + form ["key"] + " data=" + form ["data"] + " User-Agent: " + context.Request.UserAgent);
	context.Response.Close ();
}
