using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Iid;

namespace norvoMex
{
	/** Registers the device for push notifications on the app's global topic. */
	[Service]
	public class RegistrationIntentService : IntentService
	{
		/** The project number from the Google developers console. */
		private const string SenderID = "000000000000";

		public RegistrationIntentService () : base ("RegistrationIntentService")
		{ }

		protected override void OnHandleIntent (Intent intent)
		{
			try {
				// OnHandleIntent runs on IntentService's worker thread, so these blocking calls
				// stay off the UI thread. Exceptions other than IOException are not caught.
				string token = InstanceID.GetInstance (this).GetToken (SenderID, GoogleCloudMessaging.InstanceIdScope, null);
				GcmPubSub.GetInstance (this).Subscribe (token, "/topics/global", null);
			} catch (Java.IO.IOException) {
				// offline: the next start registers again
			}
		}
	}
}
