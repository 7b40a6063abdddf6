/*
 * Hosts the app's web-based UI in an Android WebView. OnCreate configures the view and registers a
 * platform actions object, then shows a splash image chosen from bundled assets to fit the window.
 * LoadUI then extracts the UI on a worker thread, loads Startup.htm and hides the splash 1.5
 * seconds later. The web view stays transparent until the splash is hidden or no splash asset
 * exists. A resume more than six hours after the last load, and more than thirty minutes after the
 * last pause or leave hint, repeats the splash and reload. CustomWebViewClient hands mail, phone,
 * map and external web links to other apps, and device API URLs to Common.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.App;
using Android.Webkit;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Views;
using Android.Widget;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using Android.OS;
using Android.Content.PM;
using norvoMex.Core;
using Android.Gms.Common;


namespace norvoMex
{
	/// <summary>
	/// Listing these configuration changes keeps the activity alive on rotation or resize, so
	/// OnConfigurationChanged runs instead of OnCreate and re-picks the splash for the new size.
	/// </summary>
	[Activity(Label = "@string/app_name", MainLauncher = true, Icon = "@drawable/icon", ScreenOrientation=ScreenOrientation.Unspecified, ConfigurationChanges= Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class MainActivity : Activity, ILocationListener
	{
        /// <summary>
        /// Set in OnCreate and null before it; CustomWebViewClient starts intents and shows toasts
        /// through it.
        /// </summary>
        public static MainActivity Instance = null;
        /// <summary>
        /// Time of the last UI load; OnResume reloads only when this is more than six hours old.
        /// </summary>
        private DateTime lastStartup = DateTime.Now;
        /// <summary>
        /// MinValue means no pause or leave hint has been recorded yet, so the thirty-minute test
        /// in OnResume passes.
        /// </summary>
        private DateTime lastResign = DateTime.MinValue;

        public MainActivity ()
		{ }

        /// <summary>
        /// Returns true only when the availability check reports Success; any exception counts as
        /// unavailable.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            try
            {
                int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
                if (resultCode != ConnectionResult.Success)
                {
                    return false;
                }
                return true;
            }
            catch { return false;  }
        }

        private string m_OldSplashImage = null;
		/// <summary>
		/// Cleared by HideSplash so later focus or configuration changes do not bring the splash
		/// back.
		/// </summary>
		private bool m_DisplaySplash = false;

		public void OnLocationChanged (Location location)
		{
			// GPS fixes from the updates requested in OnResume are passed straight to Common.
			Common.PositionChanged (location.Latitude, location.Longitude);
		}

		
		#region ILocationListener overhead
		
		public void OnProviderDisabled (string provider)
		{
		}
		
		public void OnProviderEnabled (string provider)
		{
		}
		
		public void OnStatusChanged (string provider, Android.Locations.Availability status, Android.OS.Bundle extras)
		{
		}
		
		#endregion

        /// <summary>
        /// set splash image according to screen size
        /// </summary>
		private void SetSplashImage()
		{
			if (!m_DisplaySplash) {
				return;
			}
			ImageView splashImage = FindViewById<ImageView> (Resource.Id.ivSplash);
			
			int width = Window.DecorView.Width;
            int height = Window.DecorView.Height;
			// Before layout the decor view measures zero, so nothing is chosen yet; the focus and
			// configuration callbacks call this again once sizes are known.
			if (width == 0 || height == 0) {
				return;
			}
			string foundFilename = null;
			long bestArea = long.MaxValue;
			foreach (string filename in Assets.List(string.Empty)) {
				if (!filename.StartsWith("splash")) {
					continue;
				}
				// Each asset starting with splash must be named splash<width>x<height>.png for the
				// split and int.Parse to succeed.
				string res = filename.Substring (6).Replace (".png", string.Empty);
				int[] splashRez = res.Split ('x').Select (int.Parse).ToArray ();

				int tooLargeWidth = Math.Max (0, splashRez [0] - width);
				int tooLargeHeight = Math.Max (0, splashRez [1] - height);

				int neededWidth;
				int neededHeight;

				// An image that fits keeps its own size, and an oversized one is scaled down along
				// the side that overflows more. Example: a 1080x1920 window and
				// splash1242x2208.png overflow by 162 and 288, so the height is fitted and the
				// image becomes 1242*1920/2208 = 1080 by 1920.
				if (tooLargeWidth == 0 && tooLargeHeight == 0) {
					neededWidth = splashRez [0];
					neededHeight = splashRez [1];	
				} else if (tooLargeWidth > tooLargeHeight) {
					neededWidth = width;
					neededHeight = splashRez [1] * width / splashRez [0];
				} else {
					neededWidth = splashRez [0] * height / splashRez [1];
					neededHeight = height;
				}
				// The best image is the one whose fitted area is closest to the window's. In the
				// example above the difference is 0, which beats a 640x960 image that fits as it
				// is (1459200 pixels short).
				long area = Math.Abs(neededWidth * neededHeight - width * height);
				if (area < bestArea) {
					bestArea = area;
					foundFilename = filename;
				}
			}

			// With no splash asset at all, the web view is revealed at once rather than staying
			// transparent.
			if (foundFilename == null) {
				splashImage.SetImageDrawable(null);
				splashImage.Alpha = 0;
				OS_Actions_Droid.m_WebView.Alpha = 1;
				return;
			} else if (foundFilename.Equals(m_OldSplashImage)) {
				return;
			} 

			using (Stream imageStream = Assets.Open (foundFilename)) {
				Drawable d = Drawable.CreateFromStream (imageStream, foundFilename);
				splashImage.SetImageDrawable (d);
		        splashImage.Alpha = 1;
            }
		}

		/// <summary>
		/// Windows under 700 pixels wide or 1000 high are locked to portrait. Nothing in this class
		/// sets another orientation afterwards.
		/// </summary>
		private void SetOrientationLock()
		{
			int width = Window.DecorView.Width;
			if (width == 0) {
				return;
			}

            int height = Window.DecorView.Height;

            if (width < 700 || height < 1000)
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }
        }

		private void HideSplash()
		{
			// Cleared first so any later SetSplashImage call returns early.
			m_DisplaySplash = false;

			ImageView splashImage = FindViewById<ImageView> (Resource.Id.ivSplash);
			splashImage.SetImageDrawable(null);
			splashImage.Alpha = 0;
			OS_Actions_Droid.m_WebView.Alpha = 1;
		  }
        
		

		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);
			// A window feature must be requested before SetContentView.
			RequestWindowFeature(WindowFeatures.NoTitle);
			Window.DecorView.SetBackgroundColor(Android.Graphics.Color.Black);
			MainActivity.Instance = this;
            SetContentView (Resource.Layout.Main);

			 // Remote debugging of WebView content is turned on only from KitKat onward, and only
			 // while a debugger is attached.
			 if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat && Debugger.IsAttached) {
				Android.Webkit.WebView.SetWebContentsDebuggingEnabled (true);
            }

            // These static fields share the asset manager and web view with OS_Actions_Droid;
            // LoadUI and the splash code read m_WebView.
            OS_Actions_Droid.Assets = Assets;
            OS_Actions_Droid.m_WebView = FindViewById<Android.Webkit.WebView>(Resource.Id.wvHTML);
            // Kept invisible behind the splash until HideSplash or SetSplashImage finds no splash.
            OS_Actions_Droid.m_WebView.Alpha = 0;
            OS_Actions_Droid.m_WebView.Settings.JavaScriptEnabled = true;
            OS_Actions_Droid.m_WebView.SetWebViewClient (new CustomWebViewClient());

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
            {
                OS_Actions_Droid.m_WebView.Settings.AllowContentAccess = true;
            }
            OS_Actions_Droid.m_WebView.Settings.AllowFileAccess = true;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                OS_Actions_Droid.m_WebView.Settings.AllowFileAccessFromFileURLs = true;
                OS_Actions_Droid.m_WebView.Settings.AllowUniversalAccessFromFileURLs = true;
            }
            
            OS_Actions_Droid.m_WebView.Settings.BlockNetworkImage = false;
            OS_Actions_Droid.m_WebView.Settings.BlockNetworkLoads = false;
            OS_Actions_Droid.m_WebView.Settings.JavaScriptCanOpenWindowsAutomatically = false;
            OS_Actions_Droid.m_WebView.Settings.JavaScriptEnabled = true;
            OS_Actions_Droid.m_WebView.Settings.LoadsImagesAutomatically = true;
            OS_Actions_Droid.m_WebView.Settings.SetSupportMultipleWindows (false);
            OS_Actions_Droid.m_WebView.Settings.DomStorageEnabled = true;
            OS_Actions_Droid.m_WebView.Settings.DatabaseEnabled = true;

        #region Instance of the OS actions
            // LoadUI calls UpdateAndExtractUI on this instance, so it must be assigned before
            // LoadUI runs.
            OS_Actions.Instance = new OS_Actions_Droid();
			#endregion

			// Set before the call so SetSplashImage does not return early. If the window is not
			// laid out yet, OnWindowFocusChanged does the work instead.
			m_DisplaySplash = true;
			SetSplashImage ();

            // The registration service is started only when Play services report success.
            if (IsPlayServicesAvailable())
            {
                Android.Content.Intent intent = new Android.Content.Intent(this, typeof(RegistrationIntentService));
                StartService(intent);
            }

            LoadUI ();
		}

        private void LoadUI()
		{
            // Extraction runs on a pool thread. The WebView calls are posted back to the main
            // thread, because the view must be used from the thread that created it.
            ThreadPool.QueueUserWorkItem(state =>
            {
                string url = System.IO.Path.Combine(OS_Actions.Instance.UpdateAndExtractUI(), "Startup.htm");

                Application.SynchronizationContext.Post(_ =>
                {
                    OS_Actions_Droid.m_WebView.LoadUrl("file://" + url);
                }, null);

                // The splash is hidden 1.5 seconds after the load is posted, whether or not the
                // page has finished.
                Thread.Sleep(1500);

                // hide the splash screen
                Application.SynchronizationContext.Post(_ =>
                {
                    HideSplash();
                }, null);
            });
        }

		public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
			// The new size may change both the portrait lock and the best splash image.
			SetOrientationLock();
            SetSplashImage ();
			base.OnConfigurationChanged (newConfig);
		}
			

		protected override void OnResume()
		{
            // Location updates are requested here, with zero minimum time and distance, and
            // removed in OnPause.
            SetOrientationLock();
            ((LocationManager) GetSystemService (LocationService)).RequestLocationUpdates (LocationManager.GpsProvider, 0, 0, this);

			// Example: resuming 7 hours after the last load with the last pause 45 minutes ago
			// reloads the UI. If the last pause was only 10 minutes ago, nothing reloads.
			if (DateTime.Now.Subtract(this.lastStartup).TotalHours > 6) {
				if (DateTime.Now.Subtract(this.lastResign).TotalMinutes > 30)
				{
                    // Resetting the load time means the next reload needs another six hours.
                    this.lastStartup = DateTime.Now;
					try {
                        // show the splash screen again while reloading
                        if (!m_DisplaySplash)
                        {
                            m_DisplaySplash = true;
                            SetSplashImage();
                        }

                        LoadUI ();
					}
						catch {}
				}
			}

			base.OnResume ();
		}

		protected override void OnPause()
		{
			// Pause and leave hint both record this time, which holds off a reload for thirty
			// minutes.
			lastResign = DateTime.Now;
			((LocationManager) GetSystemService (LocationService)).RemoveUpdates (this);
			base.OnPause ();
		}
		protected override void OnUserLeaveHint()
		{
			lastResign = DateTime.Now;
			base.OnUserLeaveHint ();
		}

		public override void OnBackPressed()
		{
            // Back steps through the web history first, and closes the activity only when there is
            // none.
            if (OS_Actions_Droid.m_WebView.CanGoBack())
            {
                OS_Actions_Droid.m_WebView.GoBack();
            }
            else base.OnBackPressed();
        }


        public override void OnWindowFocusChanged(bool hasFocus)
        { 
            // Focus often arrives after the first layout, so this is where a non-zero window size
            // is first seen.
            SetOrientationLock();
            SetSplashImage();
            base.OnWindowFocusChanged(hasFocus);
        }
    }


    /// <summary>
    /// Decides which navigations stay inside the app's WebView.
    /// </summary>
    public class CustomWebViewClient : WebViewClient
	{
		public CustomWebViewClient ()
		{
		}

		/// <summary>
		/// Returning true means the URL was handled here and the WebView does not load it; false
		/// lets the WebView load it.
		/// </summary>
		public override bool ShouldOverrideUrlLoading (Android.Webkit.WebView view, string url)
		{
			// The WebView's user agent is captured once, on the first navigation.
			if (Common.UserAgent == null)
			{
				Common.UserAgent = view.Settings.UserAgentString;
			}

			if (url.StartsWith ("mailto:"))
			{
				try
				{
					Android.Content.Intent mailIntent = new Android.Content.Intent (Android.Content.Intent.ActionSendto, Android.Net.Uri.Parse (url));
					// Errors are swallowed and true is still returned, so a mailto link never
					// loads in the WebView.
					mailIntent.PutExtra (Android.Content.Intent.ExtraSubject, "Demande d'informations");
					MainActivity.Instance.StartActivity (Android.Content.Intent.CreateChooser (mailIntent, "Contacter par email"));
				} catch {}
				return true;
			} else if (url.StartsWith ("tel:"))
			{
				try
				{
					// ActionCall places the call directly rather than opening the dialer.
					Android.Content.Intent teleIntent = new Android.Content.Intent (Android.Content.Intent.ActionCall, Android.Net.Uri.Parse (url));
					MainActivity.Instance.StartActivity (teleIntent);
				} catch {}
				return true;
			} else if (url.Contains ("maps.apple.com")) {
				// The text after the last '=' becomes the destination. Because this test comes
				// before the http test, such links go to the maps intent rather than the browser.
				string redirectURI = "https://maps.google.com/maps?daddr=" + url.Substring (url.LastIndexOf ('=') + 1);
				Android.Content.Intent mapsIntent = new Android.Content.Intent (Android.Content.Intent.ActionView, Android.Net.Uri.Parse (redirectURI));
				try { MainActivity.Instance.StartActivity (mapsIntent); }
				catch
				{
					Android.Widget.Toast.MakeText (MainActivity.Instance, "Aucune application n'est disponible pour afficher la navigation.", Android.Widget.ToastLength.Long).Show ();
				}
				return true;
			} else if (url.StartsWith ("http") && !url.Contains ("console.galrira.")) {
				Android.Content.Intent webIntent = new Android.Content.Intent (Android.Content.Intent.ActionView, Android.Net.Uri.Parse (url));
				try { MainActivity.Instance.StartActivity (webIntent); }
				catch (global::Android.Content.ActivityNotFoundException) {
					Android.Widget.Toast.MakeText (MainActivity.Instance, "Aucun navigateur n'a été trouvé pour ouvrir la page.", Android.Widget.ToastLength.Long).Show ();
				} catch {}
				return true;
			} else if (Common.IsDeviceAPIUrl (url)) {
				Common.ExecuteDeviceAPICall (url);
				return true;
			}

			return false;
		}

		public override void OnReceivedError(Android.Webkit.WebView view, ClientError errorCode, string description, string failingUrl)
		{ base.OnReceivedError (view, errorCode, description, failingUrl); }

		public override void OnLoadResource(Android.Webkit.WebView view, string url)
		{
			// Device API URLs requested as resources are also run, not only those reached by
			// navigation.
			if (Common.IsDeviceAPIUrl (url))
			{
				Common.ExecuteDeviceAPICall (url);
			}
			base.OnLoadResource (view, url);
		}

		public override void OnPageFinished (Android.Webkit.WebView view, string url)
		{
			
			base.OnPageFinished (view, url);
		}
	}
}
