using Newtonsoft.Json;

namespace DordeNex.Class
{
    public static class Common
    {
        public static InfoLogin? LoggedInUserInfo { get; set; }
        public static string? Username { get; set; }
        public static string? Password { get; set; }
        public static InfoVersion? version { get; set; }
        public static GetInfo? DpmuData { get; set; }

        /// <summary>
        /// Restores what LoginPage saved in Preferences and, for the password, SecureStorage. A
        /// session already held in memory is newer than the saved one, so it is kept.
        /// </summary>
        public static async Task LoadFromPreferences()
        {
            Username = Preferences.Get("Username", string.Empty);
            Password = await SecureStorage.Default.GetAsync("Password") ?? string.Empty;

            string json = Preferences.Get("LoggedInUserInfo", string.Empty);
            if (LoggedInUserInfo == null && !string.IsNullOrEmpty(json))
            {
                LoggedInUserInfo = JsonConvert.DeserializeObject<InfoLogin>(json);
            }
        }
    }
}
