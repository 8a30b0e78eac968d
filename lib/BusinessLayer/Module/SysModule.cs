/*
 * Serves the sign-flow pages with shared constants and database lookups. The level queries find
 * neighbouring LevelID values in sfwLevel by sorting and taking the top row. The record, case,
 * form and person lookups each build one parameterized query. They read it through GetValue (first
 * cell as text, empty when there is no row) or GetUsers (payCode to payName). Empty strings
 * therefore stand for "not found" throughout, and callers such as GetIsEqualToLastLevelID and
 * GetCaseID turn them into false or 0. GetRelativePath and SignFlowAbsoluteUri build addresses
 * from the current request and from file paths without touching the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using TM.Controller;

namespace SignFlow.BusinessLayer.Module
{
    /// <summary>
    /// 簽核流程共用：網址參數名稱、簽核網站位址，與流程關卡、人員的查詢。
    /// </summary>
    public static class SysModule
    {
        #region 網址參數名稱
        /// <summary>
        /// Query-string parameter names shared by pages that build links to each other and read
        /// them back; both sides must use the same constant.
        /// </summary>
        public const string FORM_ID_NAME = "FID";
        public const string FORM_PK_NAME = "PK";
        public const string LEVEL_ID_NAME = "VID";
        public const string CASE_ID_NAME = "CID";
        public const string CHECK_CODE_NAME = "CC";
        public const string DEFAULT_UNIT_NAME = "Unit";
        public const string FILTER_FORM_ID_NAME = "fFID";
        public const string FILTER_FORM_NUMBER_NAME = "fFN";
        public const string FILTER_WORK_USER_NAME_NAME = "fWU";
        public const string FILTER_DESCRIPT_NAME = "fDS";
        public const string FILTER_I_AM_APPLICANT_NAME = "fMe";
        public const string FILTER_FINISH_FLAG_NAME = "fFF";
        #endregion

        /// <summary>
        /// 簽核網站（UI.SignFlow.Web）的絕對位址，以 "/" 結尾。
        /// </summary>
        public static string SignFlowAbsoluteUri
        {
            get
            {
                HttpRequest request = HttpContext.Current.Request;
                // Scheme, host and port, then the application path with a trailing slash. For
                // application path /App this gives .../App/UI.SignFlow.Web/, and for the root
                // application it gives /UI.SignFlow.Web/ directly after the host.
                return request.Url.GetLeftPart(UriPartial.Authority)
                    + VirtualPathUtility.AppendTrailingSlash(request.ApplicationPath) + "UI.SignFlow.Web/";
            }
        }

        #region 流程關卡
        /// <summary>
        /// 單據目前所在的關卡代號；查無單據時為空字串。
        /// </summary>
        public static string GetCurrentLevelID(string FormID, string FormPK)
        {
            SQLScript script = new SQLScript();
            script.SQL = "SELECT CurrentLevelID FROM sfwRecMain";
            script.SQL = "WHERE FormID = @FormID AND FormPK = @FormPK";
            DBParam param = new DBParam();
            param.Add("@FormID", FormID);
            param.Add("@FormPK", FormPK);
            return GetValue(script, param);
        }

        /// <summary>
        /// 下一關的代號；已是最後一關時為空字串。
        /// </summary>
        public static string GetNextLevelID(string FormID, string LevelID)
        {
            // Smallest LevelID above the given one, in the column's sort order; with levels 10,
            // 20, 30 and LevelID 20 this returns 30, and with 30 it returns empty.
            return GetLevelID(FormID, "> @LevelID", LevelID, "ASC");
        }

        /// <summary>
        /// 上一關的代號；已是第一關時為空字串。
        /// </summary>
        public static string GetPreviousLevelID(string FormID, string LevelID)
        {
            // Largest LevelID below the given one; with levels 10, 20, 30 and LevelID 20 this
            // returns 10.
            return GetLevelID(FormID, "< @LevelID", LevelID, "DESC");
        }

        public static string GetFirstLevelID(string FormID)
        {
            // With no condition this is the lowest LevelID of the form; it is empty when the form
            // has no levels.
            return GetLevelID(FormID, null, null, "ASC");
        }

        /// <summary>
        /// 最後一關（決行關卡）的代號。
        /// </summary>
        public static string GetLastLevelID(string FormID)
        {
            return GetLevelID(FormID, null, null, "DESC");
        }

        /// <summary>
        /// 單據是否已到最後一關。
        /// </summary>
        public static bool GetIsEqualToLastLevelID(string FormID, string FormPK)
        {
            string CurrentLevelID = GetCurrentLevelID(FormID, FormPK);
            // The length test stops a form with no record and no levels from comparing empty with
            // empty and reporting true.
            return CurrentLevelID.Length > 0 && CurrentLevelID == GetLastLevelID(FormID);
        }

        private static string GetLevelID(string FormID, string Condition, string LevelID, string Order)
        {
            SQLScript script = new SQLScript();
            DBParam param = new DBParam();
            script.SQL = "SELECT TOP 1 LevelID FROM sfwLevel";
            script.SQL = "WHERE FormID = @FormID";
            param.Add("@FormID", FormID);
            if (Condition != null)
            {
                script.SQL = "AND LevelID " + Condition;
                param.Add("@LevelID", LevelID);
            }
            script.SQL = "ORDER BY LevelID " + Order;
            return GetValue(script, param);
        }
        #endregion

        /// <summary>
        /// 單據下一筆簽核紀錄（sfwRecDtlLog）的序號：目前最大序號加一。
        /// </summary>
        public static short GetMAXLogSerialNo(string FormID, string FormPK)
        {
            SQLScript script = new SQLScript();
            // An aggregate without GROUP BY always returns one row, and ISNULL turns an empty log
            // into 0. So the first entry gets 1, a form with entries 1 to 3 gets 4, and the result
            // must fit in a short.
            script.SQL = "SELECT ISNULL(MAX(SNo),0)+1 FROM sfwRecDtlLog";
            script.SQL = "WHERE FormID = @FormID AND FormPK = @FormPK";
            DBParam param = new DBParam();
            param.Add("@FormID", FormID);
            param.Add("@FormPK", FormPK);
            return short.Parse(GetValue(script, param));
        }

        /// <summary>
        /// 單據所屬案件的編號（sfwRecTop）；不屬任何案件時為 0。
        /// </summary>
        public static int GetCaseID(string FormID, string FormPK)
        {
            SQLScript script = new SQLScript();
            script.SQL = "SELECT TOP 1 CaseID FROM sfwRecTop";
            script.SQL = "WHERE FormID = @FormID AND FormPK = @FormPK";
            // When one form has rows for several cases, the row with the highest SNo decides the
            // result.
            script.SQL = "ORDER BY SNo DESC";
            DBParam param = new DBParam();
            param.Add("@FormID", FormID);
            param.Add("@FormPK", FormPK);
            string CaseID = GetValue(script, param);
            // An empty result means no case and maps to 0.
            return CaseID.Length > 0 ? int.Parse(CaseID) : 0;
        }

        public static string GetFormName(string FormID)
        {
            SQLScript script = new SQLScript();
            script.SQL = "SELECT FormName FROM sfwForm WHERE FormID = @FormID";
            return GetValue(script, new DBParam("@FormID", FormID));
        }

        #region 人員
        /// <summary>
        /// 單位負責付款人員的代號（codDepMgr）。
        /// </summary>
        public static string GetPayCode(int PaySubCode)
        {
            SQLScript script = new SQLScript();
            script.SQL = "SELECT payCode FROM codDepMgr WHERE dptCode = @dptCode";
            // The integer unit code is compared as text; the result is empty when the unit has no
            // row.
            return GetValue(script, new DBParam("@dptCode", PaySubCode.ToString()));
        }

        /// <summary>
        /// 人員的電子郵件；查無時為空字串。
        /// </summary>
        public static string GetPayEMail(string payCode)
        {
            SQLScript script = new SQLScript();
            script.SQL = "SELECT payEMail FROM basPayName WHERE payCode = @payCode";
            return GetValue(script, new DBParam("@payCode", payCode));
        }

        /// <summary>
        /// 可報支人員（sfwPayableUsers）：代號對姓名。
        /// </summary>
        public static Dictionary<string, string> GetPayableUsers()
        {
            SQLScript script = new SQLScript();
            script.SQL = "SELECT payCode, payName FROM basPayName";
            // Members of sfwPayableUsers are taken for every FormID alike.
            script.SQL = "WHERE payCode IN (SELECT payCode FROM sfwPayableUsers)";
            return GetUsers(script, new DBParam());
        }

        /// <summary>
        /// 關卡的簽核與決行人員：代號對姓名。
        /// </summary>
        public static Dictionary<string, string> GetNextPassAndDecideUsers(string FormID, string LevelID)
        {
            SQLScript script = new SQLScript();
            script.SQL = "SELECT payCode, payName FROM basPayName";
            // The OR of two IN tests returns each basPayName row at most once, so a person listed
            // as both passer and decider is not doubled.
            script.SQL = "WHERE payCode IN (SELECT payCode FROM sfwLevelPassUsers WHERE FormID = @FormID AND LevelID = @LevelID)";
            script.SQL = "OR payCode IN (SELECT payCode FROM sfwLevelDecideUsers WHERE FormID = @FormID AND LevelID = @LevelID)";
            DBParam param = new DBParam();
            param.Add("@FormID", FormID);
            param.Add("@LevelID", LevelID);
            return GetUsers(script, param);
        }

        /// <summary>
        /// 是否可執行報支：列為可報支人員，或是單據的承辦人（未設定可報支人員的表單由承辦人報支）。
        /// </summary>
        public static bool VerifyHasPayableRight(string payCode)
        {
            SQLScript script = new SQLScript();
            // Sum of two counts: rows in sfwPayableUsers for the payCode, plus sfwRecMain rows
            // whose WorkUserNo is the PK_usrNo of a sysBaseUser with that payCode. Any positive
            // total grants the right.
            script.SQL = "SELECT (SELECT COUNT(*) FROM sfwPayableUsers WHERE payCode = @payCode)";
            script.SQL = "+ (SELECT COUNT(*) FROM sfwRecMain";
            script.SQL = "\tWHERE WorkUserNo IN (SELECT PK_usrNo FROM sysBaseUser WHERE payCode = @payCode))";
            return int.Parse(GetValue(script, new DBParam("@payCode", payCode))) > 0;
        }

        private static Dictionary<string, string> GetUsers(SQLScript script, DBParam param)
        {
            Dictionary<string, string> users = new Dictionary<string, string>();
            foreach (DataRow row in CtrlDB.ExecQuery(script, param).Rows)
            {
                // Indexer assignment means a repeated payCode keeps the last name instead of
                // throwing.
                users[row["payCode"].ToString()] = row["payName"].ToString();
            }
            return users;
        }
        #endregion

        /// <summary>
        /// 由一個網頁的實體路徑到另一個網頁的相對網址（供 Server.Execute 使用）。
        /// </summary>
        public static string GetRelativePath(string fromPhysicalPath, string toPhysicalPath)
        {
            // Backslashes become slashes before splitting, so both path styles compare alike; the
            // last segment of each array is the file name.
            string[] from = fromPhysicalPath.Replace('\\', '/').Split('/');
            string[] to = toPhysicalPath.Replace('\\', '/').Split('/');

            int common = 0;
            // Counts leading folders shared by both paths, compared case-insensitively; the bound
            // of Length - 1 keeps either file name out of the count.
            while (common < from.Length - 1 && common < to.Length - 1
                && string.Equals(from[common], to[common], StringComparison.OrdinalIgnoreCase))
            {
                common++;
            }

            List<string> parts = new List<string>();
            // One ".." for each remaining folder of the source, then the rest of the target. E.g.
            // from C:\a\b\x.aspx to C:\a\c\y.aspx, common is 2, giving ../c/y.aspx.
            for (int i = common; i < from.Length - 1; i++)
            {
                parts.Add("..");
            }
            for (int i = common; i < to.Length; i++)
            {
                parts.Add(to[i]);
            }
            return string.Join("/", parts);
        }

        private static string GetValue(SQLScript script, DBParam param)
        {
            DataTable dt = CtrlDB.ExecQuery(script, param);
            // Only the first column of the first row is read; a DBNull cell also gives an empty
            // string.
            return (dt.Rows.Count > 0) ? dt.Rows[0][0].ToString() : string.Empty;
        }
    }
}
