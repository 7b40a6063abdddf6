/**
 * Stand-in for the Google Play services bindings: available, a random token once per install.
 */
using System;
using Android.Content;
using Android.OS;

namespace Android.Gms.Common
{
	public class ConnectionResult
	{
		public const int Success = 0;
	}

	public class GoogleApiAvailability
	{
		public static GoogleApiAvailability Instance { get; } = new ();

		public int IsGooglePlayServicesAvailable (Context context) => ConnectionResult.Success;
	}
}

namespace Android.Gms.Iid
{
	public class InstanceID
	{
		/// <summary>
		/// One token per process here, whatever sender or scope; the real InstanceID gets it from
		/// Google's servers.
		/// </summary>
		static readonly string token = Guid.NewGuid ().ToString ("N");

		public static InstanceID GetInstance (Context context) => new ();

		public string GetToken (string authorizedEntity, string scope, Bundle extras) => token;
	}
}

namespace Android.Gms.Gcm
{
	public class GoogleCloudMessaging
	{
		public const string InstanceIdScope = "GCM";
	}

	public class GcmPubSub
	{
		public static GcmPubSub GetInstance (Context context) => new ();

		public void Subscribe (string registrationToken, string topic, Bundle extras) => Console.WriteLine ("GcmPubSub subscribes " + registrationToken + " to " + topic);
	}
}
