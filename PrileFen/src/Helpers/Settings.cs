/*
 * Persists the app's configuration as typed key-value pairs through Plugin.Settings, which on
 * Android keeps them in shared preferences, so they survive restarts. Each getter returns the
 * given fallback while the key has never been stored, and each setter adds the key or overwrites
 * it.
 */
using Plugin.Settings;

namespace PrileFen.Helpers
{
    /// <summary>
    /// The app's stored settings, kept through Plugin.Settings.
    /// </summary>
    public static class Settings
    {
        public static string Language
        {
            get { return CrossSettings.Current.GetValueOrDefault("Language", "en-US"); }
            set { CrossSettings.Current.AddOrUpdateValue("Language", value); }
        }

        public static string ServiceURL
        {
            get { return CrossSettings.Current.GetValueOrDefault("ServiceURL", ""); }
            set { CrossSettings.Current.AddOrUpdateValue("ServiceURL", value); }
        }

        public static int MachineId
        {
            // Reads as 0 until a machine id has been saved.
            get { return CrossSettings.Current.GetValueOrDefault("MachineId", 0); }
            set { CrossSettings.Current.AddOrUpdateValue("MachineId", value); }
        }

        public static string ProductionOrderPosLabelPrinter
        {
            get { return CrossSettings.Current.GetValueOrDefault("ProductionOrderPosLabelPrinter", ""); }
            set { CrossSettings.Current.AddOrUpdateValue("ProductionOrderPosLabelPrinter", value); }
        }

        public static string MinServiceVersion
        {
            get { return CrossSettings.Current.GetValueOrDefault("MinServiceVersion", ""); }
            set { CrossSettings.Current.AddOrUpdateValue("MinServiceVersion", value); }
        }
    }
}
