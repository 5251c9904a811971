// Stand-in for TPNetwork, the client of the sign-in server, which is not rebuilt here. It never
// signs in by itself: LoggedIn stays false until a caller sets it, and SetUserLicense only keeps
// the licence in LoginInfo, where a signed-in client would find the server's copy.
namespace TPNetwork
{
    public class UserLoginInfo
    {
        public string userLicenseName;
        public string userLicenseCode;
    }

    public class NetworkClient
    {
        public bool LoggedIn { get; set; }
        public UserLoginInfo LoginInfo { get; private set; } = new UserLoginInfo();

        public void SetUserLicense(string licenseName, string licenseCode)
        {
            LoginInfo.userLicenseName = licenseName;
            LoginInfo.userLicenseCode = licenseCode;
        }
    }
}
