/*
 * This is the Android entry point: a single landscape launcher activity that initialises
 * Xamarin.Essentials and Xamarin.Forms, then loads the shared App, and forwards permission results
 * to Essentials.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace PrileFen.Droid
{
    /// <summary>
    /// Listing these configuration changes stops Android from recreating the activity, and with it
    /// the Forms app, on rotation, resize or UI-mode switches.
    /// </summary>
    [Activity(Label = "PrileFen", Theme = "@style/MainTheme", MainLauncher = true, ScreenOrientation = ScreenOrientation.Landscape,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Both Init calls must run before LoadApplication, because the App constructor may
            // already use Forms or Essentials services.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Essentials completes its own permission requests only when this result is forwarded
            // to it.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
