/**
 * Stand-in for the device's part: launches MainActivity as Android does, then takes the
 * user's commands on standard input, one a line.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Locations;
using norvoMex;

public static class Launcher
{
	public static MainActivity Launch ()
	{
		var activity = new MainActivity ();
		var instrumentation = new Instrumentation ();
		// Android calls OnStart between OnCreate and OnResume and gives focus later, but this stub
		// skips OnStart.
		instrumentation.CallActivityOnCreate (activity, null);
		instrumentation.CallActivityOnResume (activity);
		activity.OnWindowFocusChanged (true);
		return activity;
	}

	public static void Command (MainActivity activity, string line)
	{
		string[] words = line.Split (' ');
		switch (words [0]) {
		case "tap":
			OS_Actions_Droid.m_WebView.Tap (words [1]);
			break;
		case "gps":
			var location = new Location (LocationManager.GpsProvider) {
				Latitude = double.Parse (words [1], CultureInfo.InvariantCulture),
				Longitude = double.Parse (words [2], CultureInfo.InvariantCulture)
			};
			((LocationManager) activity.GetSystemService (Context.LocationService)).SetTestProviderLocation (LocationManager.GpsProvider, location);
			break;
		case "screen":
			activity.Window.DecorView.Width = int.Parse (words [1]);
			activity.Window.DecorView.Height = int.Parse (words [2]);
			activity.OnConfigurationChanged (new Configuration ());
			break;
		case "back":
			activity.OnBackPressed ();
			break;
		}
	}

	public static void Main ()
	{
		MainActivity activity = Launch ();
		for (string line; (line = Console.ReadLine ()) != null && line != "quit";) {
			Command (activity, line);
		}
	}
}
