/*
 * Drives the app end to end through the Launcher stub and checks what the stub device prints.
 * Before each launch, the constructor redirects Console.Out to a StringWriter. Each test gets a
 * fresh launch, waits until the splash is hidden, then sends tap, gps, screen and back commands
 * and reads the printed text. WaitFor polls for output made on other threads, such as push
 * registration. Tracking requests go to a loopback HttpListener that is reached through the
 * TRACKING_ZONE environment variable.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using norvoMex;
using Xunit;

public class AppTests
{
	private readonly StringWriter printed = new StringWriter ();
	private readonly MainActivity activity;

	/** Launches the app and waits until its splash is hidden. */
	public AppTests ()
	{
		Console.SetOut (printed);
		activity = Launcher.Launch ();
		// WebView alpha 1 is printed once the splash gives way to the page, so every test starts
		// with the page shown.
		WaitFor ("WebView alpha 1");
	}

	/** Read under the lock that Console.Out writes under. */
	private string Printed { get { lock (Console.Out) return printed.ToString (); } }

	/// <summary>
	/// Polls every 100 ms for about 10 s at most, then asserts, so a timeout fails with the whole
	/// output in the message.
	/// </summary>
	private string WaitFor (string text)
	{
		for (int i = 0; i < 100 && !Printed.Contains (text); i++) {
			Thread.Sleep (100);
		}
		Assert.Contains (text, Printed);
		return Printed;
	}

	private string Command (string line)
	{
		Launcher.Command (activity, line);
		return Printed;
	}

	[Fact]
	public void StartExtractsTheUILoadsItBehindTheSplashThenShowsIt ()
	{
		string ui = Path.Combine (activity.FilesDir.AbsolutePath, "UI");
		Assert.True (File.Exists (Path.Combine (ui, "splash720x1280.png")));
		string output = Printed;
		int splash = output.IndexOf ("ImageView shows splash1080x1920.png");
		int load = output.IndexOf ("WebView loads file://" + Path.Combine (ui, "Startup.htm"));
		int hide = output.IndexOf ("ImageView shows nothing\nImageView alpha 0\nWebView alpha 1");
		Assert.True (0 <= splash && splash < load && load < hide, output);
	}

	[Theory]
	[InlineData ("mailto:a@example.com", "CHOOSER android.intent.extra.INTENT={ act=android.intent.action.SENDTO dat=mailto:a@example.com android.intent.extra.SUBJECT=Demande")]
	[InlineData ("tel:+331", "action.CALL dat=tel:+331 }")]
	[InlineData ("http://maps.apple.com/?daddr=Paris", "action.VIEW dat=https://maps.google.com/maps?daddr=Paris }")]
	[InlineData ("https://example.com/", "action.VIEW dat=https://example.com/ }")]
	[InlineData ("https://console.galrira.example/", "WebView loads https://console.galrira.example/")]
	public void LinksGoWhereTheirKindSays (string url, string shown)
	{
		// The output ends with a newline, so Split leaves an empty last element, and [^2] is the
		// last printed line.
		Assert.Contains (shown, Command ("tap " + url).Split ('\n') [^2]);
	}

	[Fact]
	public void BackGoesBackInTheWebViewThenFinishes ()
	{
		Command ("tap https://console.galrira.example/");
		Command ("back");
		// The first back leaves the console page for Startup.htm; the second, with one page left,
		// finishes the activity.
		Assert.EndsWith ("/UI/Startup.htm\nActivity finishes\n", Command ("back"));
	}

	[Fact]
	public void SmallScreenLocksPortrait ()
	{
		Assert.DoesNotContain ("orientation", Printed);
		Assert.Contains ("Activity orientation Portrait", Command ("screen 600 900"));
	}

	[Fact]
	public void RegistersForPushOnTheGlobalTopic ()
	{
		Assert.Matches ("GcmPubSub subscribes [0-9a-f]{32} to /topics/global", WaitFor (" to /topics/global"));
	}

	[Fact]
	public void PositionReachesThePageInTheInvariantCulture ()
	{
		CultureInfo.CurrentCulture = new CultureInfo ("fr-FR");
		Assert.Contains ("javascript:onPositionChanged(48.85, 2.35)", Command ("gps 48.85 2.35"));
		Command ("back");
		// Once back has finished the activity, a new fix prints nothing, so the output still ends
		// with finishes.
		Assert.EndsWith ("finishes\n", Command ("gps 1 2"));
	}

	/** Points TRACKING_ZONE at a listener on a free loopback port: the request it gets. */
	private static Task<HttpListenerContext> TrackingConsole ()
	{
		// Port 0 lets the system pick a free port, and the TcpListener is stopped at once so
		// HttpListener can bind it.
		var port = new TcpListener (IPAddress.Loopback, 0);
		port.Start ();
		string url = "http://127.0.0.1:" + ((IPEndPoint) port.LocalEndpoint).Port + "/Data/Track/";
		port.Stop ();
		var listener = new HttpListener ();
		listener.Prefixes.Add (url);
		listener.Start ();
		Environment.SetEnvironmentVariable ("TRACKING_ZONE", url);
		return listener.GetContextAsync ();
	}

	/// <summary>
	/// Builds the URL-encoded JSON {"key":KEY,"data":"{\"track\":1}"}, in which data is itself a
	/// JSON string.
	/// </summary>
	private static string Track (string key) => "tap deviceapi://track?" + Uri.EscapeDataString ("{\"key\":\"" + key + "\",\"data\":\"{\\\"track\\\":1}\"}");

	[Fact]
	public async Task TrackSendsTheEventToTheConsole ()
	{
		Task<HttpListenerContext> received = TrackingConsole ();
		Assert.Contains ("javascript:onDeviceAPIResult(\"track\", {\"success\":true})", Command (Track ("app key")));
		HttpListenerRequest request = (await received.WaitAsync (TimeSpan.FromSeconds (10))).Request;
		var form = HttpUtility.ParseQueryString (new StreamReader (request.InputStream).ReadToEnd ());
		Assert.Equal ("app key", form ["key"]);
		Assert.Equal ("{\"track\":1}", form ["data"]);
		Assert.Equal (OS_Actions_Droid.m_WebView.Settings.UserAgentString, request.UserAgent);
		(await received).Response.Close ();
	}

	[Fact]
	public async Task TrackWithoutKeyOrUnknownMethodFails ()
	{
		Task<HttpListenerContext> received = TrackingConsole ();
		Assert.Contains ("onDeviceAPIResult(\"track\", {\"success\":false})", Command (Track ("")));
		Assert.Contains ("onDeviceAPIResult(\"nosuch\", {\"success\":false})", Command ("tap deviceapi://nosuch"));
		// The request task must lose to a 1 s delay, which shows that neither failed call sent a
		// request.
		Assert.NotSame (received, await Task.WhenAny (received, Task.Delay (1000)));
	}
}
