/**
 * Stand-in for Mono.Android: a pretend device with only the members that the app calls,
 * under the real bindings' names and signatures. What the device shows is printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public class ActivityAttribute : Attribute
	{
		public string Label, Icon;
		public bool MainLauncher;
		public ScreenOrientation ScreenOrientation;
		public ConfigChanges ConfigurationChanges;
	}

	public class ServiceAttribute : Attribute { }

	public class Application
	{
		public static SynchronizationContext SynchronizationContext { get; } = new MainThread ();

		class MainThread : SynchronizationContext
		{
			public override void Post (SendOrPostCallback d, object state)
			{
				// Runs the callback at once on the caller's thread under a lock, whereas Android's
				// main-thread context queues it to the UI looper and returns.
				lock (this) d (state);
			}
		}
	}

	public class Activity : Context
	{
		readonly Dictionary<int, View> views = new ();

		public Window Window { get; } = new ();

		public ScreenOrientation RequestedOrientation { set => Console.WriteLine ("Activity orientation " + value); }

		protected internal virtual void OnCreate (Bundle savedInstanceState) { }
		protected internal virtual void OnResume () { }
		protected virtual void OnPause () { }
		protected virtual void OnUserLeaveHint () { }
		/// <summary>
		/// Prints and calls OnPause only, whereas Android's default finishes the activity, which
		/// also stops and destroys it.
		/// </summary>
		public virtual void OnBackPressed () { Console.WriteLine ("Activity finishes"); OnPause (); }
		public virtual void OnWindowFocusChanged (bool hasFocus) { }
		public virtual void OnConfigurationChanged (Configuration newConfig) { }

		public bool RequestWindowFeature (WindowFeatures featureId) => true;

		/** Inflates Resources/layout/NAME.axml, NAME from the app's Resource class. */
		public void SetContentView (int layoutResID)
		{
			Type resource = GetType ().Assembly.GetType (GetType ().Namespace + ".Resource");
			string name = resource.GetNestedType ("Layout").GetFields ().First (f => (int) f.GetValue (null) == layoutResID).Name;
			XNamespace android = "http://schemas.android.com/apk/res/android";
			foreach (XElement element in XDocument.Load (Path.Combine (AppContext.BaseDirectory, "Resources", "layout", name + ".axml")).Descendants ()) {
				string id = (string) element.Attribute (android + "id");
				if (id != null) {
					Type type = typeof (View).Assembly.GetTypes ().First (t => t.Name == element.Name.LocalName);
					views [(int) resource.GetNestedType ("Id").GetField (id.Substring (id.IndexOf ('/') + 1)).GetValue (null)] = (View) Activator.CreateInstance (type);
				}
			}
		}

		public T FindViewById<T> (int id) where T : View => views.TryGetValue (id, out View view) ? (T) view : null;
	}

	public class Service : Context { }

	public abstract class IntentService : Service
	{
		protected IntentService (string name) { }

		protected internal abstract void OnHandleIntent (Intent intent);
	}

	public class Instrumentation
	{
		public void CallActivityOnCreate (Activity activity, Bundle icicle) => activity.OnCreate (icicle);

		public void CallActivityOnResume (Activity activity) => activity.OnResume ();
	}
}

namespace Android.Content
{
	public class Context
	{
		public const string LocationService = "location";

		Java.IO.File filesDir;
		readonly LocationManager locationManager = new ();

		public AssetManager Assets { get; } = new ();

		/// <summary>
		/// A fresh temporary folder per Context here, whereas on Android FilesDir is the app's
		/// persistent private files folder.
		/// </summary>
		public Java.IO.File FilesDir => filesDir ??= new Java.IO.File (Directory.CreateTempSubdirectory ("norvoMex").FullName);

		/// <summary>
		/// Only the location service exists here and other names give null, whereas Android returns
		/// the matching system service.
		/// </summary>
		public object GetSystemService (string name) => name == LocationService ? locationManager : null;

		public void StartActivity (Intent intent) => Console.WriteLine ("StartActivity " + intent);

		public void StartService (Intent service)
		{
			var created = (App.IntentService) Activator.CreateInstance (service.Component);
			ThreadPool.QueueUserWorkItem (_ => created.OnHandleIntent (service));
		}
	}

	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionCall = "android.intent.action.CALL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";

		internal readonly Type Component;
		readonly string action;
		readonly Net.Uri data;
		readonly Dictionary<string, object> extras = new ();

		public Intent (Context packageContext, Type type) => Component = type;

		public Intent (string action, Net.Uri uri = null)
		{
			this.action = action;
			data = uri;
		}

		public Intent PutExtra (string name, string value)
		{
			extras [name] = value;
			return this;
		}

		public static Intent CreateChooser (Intent target, string title)
		{
			var chooser = new Intent ("android.intent.action.CHOOSER");
			chooser.extras ["android.intent.extra.INTENT"] = target;
			chooser.extras ["android.intent.extra.TITLE"] = title;
			return chooser;
		}

		public override string ToString () => "{ act=" + action + (data == null ? "" : " dat=" + data) + string.Concat (extras.Select (e => " " + e.Key + "=" + e.Value)) + " }";
	}

	public class ActivityNotFoundException : Exception { }
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

	[Flags]
	public enum ConfigChanges { KeyboardHidden = 32, Orientation = 128, ScreenLayout = 256, ScreenSize = 1024 }
}

namespace Android.Content.Res
{
	public class Configuration { }

	public class AssetManager
	{
		static readonly string root = Path.Combine (AppContext.BaseDirectory, "Assets");

		public string[] List (string path)
		{
			string folder = Path.Combine (root, path);
			return Directory.Exists (folder) ? Directory.GetFileSystemEntries (folder).Select (Path.GetFileName).ToArray () : new string[0];
		}

		public Stream Open (string fileName) => File.OpenRead (Path.Combine (root, fileName));
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public static Color Black => default;
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable
	{
		string source;

		/// <summary>
		/// The stream is ignored here and only the name is kept, for printing, whereas Android
		/// decodes the image.
		/// </summary>
		public static Drawable CreateFromStream (Stream @is, string srcName) => new () { source = srcName };

		public override string ToString () => source;
	}
}

namespace Android.Locations
{
	public enum Availability { }

	public interface ILocationListener
	{
		void OnLocationChanged (Location location);
		void OnProviderDisabled (string provider);
		void OnProviderEnabled (string provider);
		void OnStatusChanged (string provider, Availability status, Bundle extras);
	}

	public class Location
	{
		public double Latitude, Longitude;

		public Location (string provider) { }
	}

	public class LocationManager
	{
		public const string GpsProvider = "gps";

		readonly List<ILocationListener> listeners = new ();

		public void RequestLocationUpdates (string provider, long minTime, float minDistance, ILocationListener listener) => listeners.Add (listener);

		public void RemoveUpdates (ILocationListener listener) => listeners.Remove (listener);

		/// <summary>
		/// Delivers at once to every registered listener, whatever provider each asked for and
		/// ignoring minTime and minDistance; Android delivers only to that test provider's
		/// listeners and needs the provider added first.
		/// </summary>
		public void SetTestProviderLocation (string provider, Location loc) => listeners.ForEach (l => l.OnLocationChanged (loc));
	}
}

namespace Android.Net
{
	public class Uri
	{
		string uriString;

		public static Uri Parse (string uriString) => new () { uriString = uriString };

		public override string ToString () => uriString;
	}
}

namespace Android.OS
{
	public class Bundle { }

	public enum BuildVersionCodes { Honeycomb = 11, JellyBean = 16, Kitkat = 19, LollipopMr1 = 22 }

	public class Build
	{
		public class VERSION
		{
			/// <summary>
			/// Fixed at API 22 here, whereas Android reports the device's own level.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.LollipopMr1;
		}
	}
}

namespace Android.Views
{
	public enum WindowFeatures { NoTitle = 1 }

	public class View
	{
		public float Alpha { set => Console.WriteLine (GetType ().Name + " alpha " + value); }

		/** The screen's size, set by the host. */
		public int Width = 1080, Height = 1920;

		public void SetBackgroundColor (Color color) { }
	}

	public class Window
	{
		public View DecorView { get; } = new ();
	}
}

namespace Android.Widget
{
	public class ImageView : View
	{
		public void SetImageDrawable (Drawable drawable) => Console.WriteLine ("ImageView shows " + (drawable?.ToString () ?? "nothing"));
	}

	public enum ToastLength { Short, Long }

	public class Toast
	{
		string text;

		public static Toast MakeText (Context context, string text, ToastLength duration) => new () { text = text };

		public void Show () => Console.WriteLine ("Toast " + text);
	}
}

namespace Android.Webkit
{
	public enum ClientError { }

	public class WebSettings
	{
		public bool AllowContentAccess, AllowFileAccess, AllowFileAccessFromFileURLs, AllowUniversalAccessFromFileURLs, BlockNetworkImage, BlockNetworkLoads,
			DatabaseEnabled, DomStorageEnabled, JavaScriptCanOpenWindowsAutomatically, JavaScriptEnabled, LoadsImagesAutomatically;
		/// <summary>
		/// A fixed string here, whereas Android builds it from the device and WebView.
		/// </summary>
		public string UserAgentString => "Mozilla/5.0 (Linux; Android 5.1; stand-in) AppleWebKit/537.36 Mobile";

		public void SetSupportMultipleWindows (bool support) { }
	}

	public class WebViewClient
	{
		public virtual bool ShouldOverrideUrlLoading (WebView view, string url) => false;
		public virtual void OnReceivedError (WebView view, ClientError errorCode, string description, string failingUrl) { }
		public virtual void OnLoadResource (WebView view, string url) { }
		public virtual void OnPageFinished (WebView view, string url) { }
	}

	public class WebView : View
	{
		readonly Stack<string> history = new ();
		WebViewClient client = new ();

		public WebSettings Settings { get; } = new ();

		public static void SetWebContentsDebuggingEnabled (bool enabled) { }

		public void SetWebViewClient (WebViewClient client) => this.client = client;

		public void LoadUrl (string url)
		{
			if (!url.StartsWith ("javascript:")) {
				history.Push (url);
			}
			Console.WriteLine ("WebView loads " + url);
		}

		public bool CanGoBack () => history.Count > 1;

		public void GoBack ()
		{
			history.Pop ();
			Console.WriteLine ("WebView goes back to " + history.Peek ());
		}

		/** Stand-in only: the user taps a link to url in the page. */
		public void Tap (string url)
		{
			if (!client.ShouldOverrideUrlLoading (this, url)) {
				LoadUrl (url);
			}
		}
	}
}

namespace Java.IO
{
	public class IOException : Exception { }

	public class File
	{
		public File (string path) => AbsolutePath = path;

		public string AbsolutePath { get; }
	}
}
