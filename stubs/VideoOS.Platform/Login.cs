// Stand-in for the hosts' VideoOS.Platform SDK: the logged-in user, from StandInServer.
namespace VideoOS.Platform.Login
{
    public class LoginSettings
    {
        public string UserIdentity { get; set; }

        public string FullyQualifiedUserName { get; set; }

        public string UserName { get; set; }
    }

    public static class LoginSettingsCache
    {
        /// <summary>The user logged in to the site, or null when nobody is.</summary>
        public static LoginSettings GetLoginSettings(Item site)
        {
            return StandInServer.Instance.User;
        }
    }
}
