/*
 * Static values shared across the process: the server base URL, plus the session cookie and user
 * data set at login.
 */
namespace zennevio
{
    class MSMclass
    {
        public static string cookie = "";
        public static string URL = "http://www.sms-portal.example";
        public static string USER = "";
        public static string USERID = "";
        public static string USERHT = "";
        public static string clientqxz = "";
    }
}
