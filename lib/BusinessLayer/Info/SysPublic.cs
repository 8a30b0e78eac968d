/*
 * Reads appSettings on every access; a missing CompanyName setting yields an empty string rather
 * than null.
 */
using System.Configuration;

namespace Sys.BusinessLayer.Info
{
    /// <summary>
    /// 系統共用設定（Web.config appSettings）。
    /// </summary>
    public static class SysPublic
    {
        /// <summary>客戶名稱（appSettings "CompanyName"）。</summary>
        public static string CompanyName
        {
            get { return ConfigurationManager.AppSettings["CompanyName"] ?? string.Empty; }
        }
    }
}
