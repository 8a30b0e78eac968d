/*
 * Keeps the signed-in user's identity and working year in session state under fixed keys. SignIn
 * writes all six keys for one person, so the default_ (acting) identity and the login_ identity
 * start out equal. The read-only properties then fetch the values through GetInt and GetString.
 * Before SignIn, or in a session without these keys, numbers read as 0 and texts as empty strings.
 */
using System.Web;
using System.Web.SessionState;

namespace Sys.BusinessLayer.Info
{
    /// <summary>
    /// 登入者資訊（存於 Session）：default_ 為執行作業的身分，login_ 為實際登入的人員。
    /// </summary>
    public static class SysSessions
    {
        private const string DEFAULT_USER_SYS_NO_KEY = "default_UserSysNo";
        private const string DEFAULT_USER_NO_KEY = "default_UserNo";
        private const string DEFAULT_USER_NAME_KEY = "default_UserName";
        private const string LOGIN_USER_SYS_NO_KEY = "login_UserSysNo";
        private const string LOGIN_USER_NAME_KEY = "login_UserName";
        private const string DEFAULT_YEAR_KEY = "default_Year";

        /// <summary>人員系統編號（sysBaseUser.PK_usrNo）。</summary>
        public static int default_UserSysNo
        {
            get { return GetInt(DEFAULT_USER_SYS_NO_KEY); }
        }

        /// <summary>人員代號（payCode）。</summary>
        public static string default_UserNo
        {
            get { return GetString(DEFAULT_USER_NO_KEY); }
        }

        public static string default_UserName
        {
            get { return GetString(DEFAULT_USER_NAME_KEY); }
        }

        public static int login_UserSysNo
        {
            get { return GetInt(LOGIN_USER_SYS_NO_KEY); }
        }

        public static string login_UserName
        {
            get { return GetString(LOGIN_USER_NAME_KEY); }
        }

        /// <summary>作業年度（民國年）。</summary>
        public static int default_Year
        {
            get { return GetInt(DEFAULT_YEAR_KEY); }
        }

        /// <summary>
        /// 以一位人員登入：執行身分與登入人員皆為此人。
        /// </summary>
        public static void SignIn(int UserSysNo, string UserNo, string UserName, int Year)
        {
            // Needs a request with session state enabled; the ints are stored boxed, which is the
            // form GetInt unboxes.
            HttpSessionState session = HttpContext.Current.Session;
            session[DEFAULT_USER_SYS_NO_KEY] = UserSysNo;
            session[DEFAULT_USER_NO_KEY] = UserNo;
            session[DEFAULT_USER_NAME_KEY] = UserName;
            session[LOGIN_USER_SYS_NO_KEY] = UserSysNo;
            session[LOGIN_USER_NAME_KEY] = UserName;
            session[DEFAULT_YEAR_KEY] = Year;
        }

        private static int GetInt(string key)
        {
            object value = HttpContext.Current.Session[key];
            // The stored value must be a boxed int, as SignIn stores it; any other stored type
            // makes the cast throw.
            return value == null ? 0 : (int)value;
        }

        private static string GetString(string key)
        {
            // The as cast turns a non-string value under the key into an empty string.
            return (HttpContext.Current.Session[key] as string) ?? string.Empty;
        }
    }
}
