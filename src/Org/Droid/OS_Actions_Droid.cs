/*
 * Android side of OS_Actions. UpdateAndExtractUI walks the packaged asset tree recursively and
 * copies it under FilesDir/UI, and ExecuteJavaScript runs script in the page. Both rely on the
 * static Assets and m_WebView, which must be set before either is called.
 */
using System.IO;
using Android.App;
using Android.Content.Res;
using Android.Webkit;
using norvoMex.Core;

namespace norvoMex
{
	public class OS_Actions_Droid : OS_Actions
	{
		public static AssetManager Assets;
		public static WebView m_WebView;

		/** Copies the packaged assets, folders included, to FilesDir/UI. */
		public override string UpdateAndExtractUI ()
		{
			string folder = Path.Combine (MainActivity.Instance.FilesDir.AbsolutePath, "UI");
			Extract (string.Empty, folder);
			return folder;
		}

		private static void Extract (string asset, string target)
		{
			string[] children = Assets.List (asset);
			if (children.Length == 0) {
				using (Stream input = Assets.Open (asset))
				using (Stream output = File.Create (target)) {
					input.CopyTo (output);
				}
				return;
			}
			Directory.CreateDirectory (target);
			foreach (string child in children) {
				Extract (Path.Combine (asset, child), Path.Combine (target, child));
			}
		}

		public override void ExecuteJavaScript (string script)
		{
			// Going through the application's synchronization context lets callers off the UI
			// thread run script, and a javascript: URL runs it in the current page.
			Application.SynchronizationContext.Post (_ => m_WebView.LoadUrl ("javascript:" + script), null);
		}
	}
}
