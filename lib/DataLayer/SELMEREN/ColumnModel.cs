// 欄位名稱：每個成員的值是它所代表的資料表欄位。程式以不同名稱寫入同一欄位時，
// 以讀取該欄位的 SQL 所用的名稱為準（例如簽核紀錄的 SerialNo 即 SNo）。
namespace SELMEREN.SignFlow.DataAccessLayer.ColumnModel
{
    /// <summary>
    /// Column names of sfwRecMain; a member assigned from another constant is an alias and reaches
    /// the same column.
    /// </summary>
    public static class sfwRecMain
    {
        public const string FormID = "FormID";
        public const string FormNumber = "FormNumber";
        public const string Descript = "Descript";
        public const string CurrentLevelID = "CurrentLevelID";
        public const string CreateUnitNo = "CreateUnitNo";
        public const string CreateUserNo = "CreateUserNo";
        public const string CreateUserName = "CreateUserName";
        public const string CreateDTime = "CreateDTime";
        public const string LastModifyDTime = "LastModifyDTime";
        public const string LastModifyUserNo = "LastModifyUserNo";
        /// <summary>送件人：待辦清單讀 SendingUserName。</summary>
        public const string LastModifyUserName = "SendingUserName";
        public const string LastLogMemo = "LastLogMemo";
        public const string MailToFirstLevel = "MailToFirstLevel";

        /// <summary>流程完成：各清單與轉交程序讀 FinishFlag。</summary>
        public const string FinishFlag = "FinishFlag";
        /// <summary>
        /// SubmitStatus and FinishFlag are one column, so setting row[SubmitStatus] and reading
        /// FinishFlag see the same value.
        /// </summary>
        public const string SubmitStatus = FinishFlag;

        /// <summary>已決行：應付帳款清單讀 ExecFlag。</summary>
        public const string ExecFlag = "ExecFlag";
        /// <summary>
        /// DecisionStatus writes the ExecFlag column.
        /// </summary>
        public const string DecisionStatus = ExecFlag;

        /// <summary>決行日期、時間與人員：決行清單與同步程序讀 Exec*。</summary>
        public const string ExecDate = "ExecDate";
        public const string ExecDTime = "ExecDTime";
        public const string ExecUserName = "ExecUserName";
        /// <summary>
        /// The Decision* names map onto the Exec* columns: DecisionDate to ExecDate, DecisionDTime
        /// to ExecDTime and DecisionUserName to ExecUserName. DecisionUserNo has its own text,
        /// ExecUserNo, and no Exec member names it here.
        /// </summary>
        public const string DecisionDate = ExecDate;
        public const string DecisionDTime = ExecDTime;
        public const string DecisionUserNo = "ExecUserNo";
        public const string DecisionUserName = ExecUserName;
        /// <summary>
        /// DecisionMemo is a column of its own, separate from LastLogMemo.
        /// </summary>
        public const string DecisionMemo = "DecisionMemo";
    }

    /// <summary>
    /// 各關卡的簽核紀錄；寫入紀錄檔的 SQL 讀 Pass*、Login*、ClientIP。
    /// </summary>
    public static class sfwRecDtl
    {
        public const string FormID = "FormID";
        public const string FormPK = "FormPK";
        public const string LevelID = "LevelID";
        public const string ActID = "ActID";
        public const string ActName = "ActName";
        public const string DispBtnText = "DispBtnText";
        public const string PassFlag = "PassFlag";
        public const string PassDate = "PassDate";
        public const string PassDTime = "PassDTime";
        public const string PassUserName = "PassUserName";
        public const string CreateDTime = "CreateDTime";
        /// <summary>
        /// From here the member names differ from the columns they hold: PassUserSysNo is
        /// PassUserNo, Memo is PassMemo, and the Create* members are the LoginUser* and ClientIP
        /// columns.
        /// </summary>
        public const string PassUserSysNo = "PassUserNo";
        public const string Memo = "PassMemo";
        public const string CreateUserSysNo = "LoginUserNo";
        public const string CreateUserName = "LoginUserName";
        public const string CreateIP = "ClientIP";
        /// <summary>
        /// These members alias the constants above and give the same texts as the members of the
        /// same name in sfwRecDtlLog. So copying a field by member name from a sfwRecDtl row to a
        /// log row reaches the matching column; e.g. ExecUserNo is PassUserNo in both.
        /// </summary>
        public const string IsComputingActionStat = PassFlag;
        public const string ExecDate = PassDate;
        public const string ExecuteDTime = PassDTime;
        public const string ExecUserNo = PassUserSysNo;
        public const string ExecUserName = PassUserName;
        public const string ExecPersonNo = CreateUserSysNo;
        public const string ExecPersonName = CreateUserName;
        public const string ExecPersonDTime = CreateDTime;
        public const string IP = CreateIP;
    }

    /// <summary>
    /// 簽核紀錄檔：欄位同 sfwRecDtl 另加序號 SNo（清單與列印讀 SNo、Pass*、Login*、CreateDTime）。
    /// </summary>
    public static class sfwRecDtlLog
    {
        public const string FormID = "FormID";
        public const string FormPK = "FormPK";
        public const string LevelID = "LevelID";
        /// <summary>
        /// SNo is part of the log's key in SysTable, and SysModule.GetMAXLogSerialNo gives the next
        /// value as MAX(SNo)+1.
        /// </summary>
        public const string SerialNo = "SNo";
        public const string ActID = "ActID";
        public const string ActName = "ActName";
        public const string DispBtnText = "DispBtnText";
        /// <summary>
        /// These are written as literals rather than aliases, but carry the same texts as the
        /// sfwRecDtl aliases.
        /// </summary>
        public const string IsComputingActionStat = "PassFlag";
        public const string ExecDate = "PassDate";
        public const string ExecuteDTime = "PassDTime";
        public const string ExecUserNo = "PassUserNo";
        public const string ExecUserName = "PassUserName";
        public const string Memo = "PassMemo";
        public const string ExecPersonNo = "LoginUserNo";
        public const string ExecPersonName = "LoginUserName";
        public const string ExecPersonDTime = "CreateDTime";
        public const string IP = "ClientIP";
    }

    public static class sfwLevel
    {
        /// <summary>
        /// The only sfwLevel column named here; the level key columns appear in SysTable.sfwLevel.
        /// </summary>
        public const string TargetURI = "TargetURI";
    }

    public static class sfwLevelButtonSet
    {
        public const string ActID = "ActID";
        public const string ActName = "ActName";
        public const string DispBtnText = "DispBtnText";
        /// <summary>
        /// The four after-execution addresses; NCDR's afterExecSuccUrl to afterExecSuccUrl3 give
        /// the same texts.
        /// </summary>
        public const string URL_A1 = "URL_A1";
        public const string URL_A2 = "URL_A2";
        public const string URL_B = "URL_B";
        public const string URL_C = "URL_C";
        public const string ExecProcsAfterHint = "ExecProcsAfterHint";
    }

    /// <summary>
    /// 關卡簽核人員；設定人員的查詢讀 LevelID、payCode、ReplaceFlag。
    /// </summary>
    public static class sfwLevelPassUsers
    {
        /// <summary>
        /// FormID and LevelID together with UserID form this table's key in SysTable, and
        /// GetNextPassAndDecideUsers filters on the first two.
        /// </summary>
        public const string FormID = "FormID";
        public const string LevelID = "LevelID";
        /// <summary>
        /// UserID holds payCode values, the code that SysModule's user queries match against
        /// basPayName.
        /// </summary>
        public const string UserID = "payCode";
        public const string ReplaceFlag = "ReplaceFlag";
    }

    /// <summary>
    /// 關卡決行人員；ReplaceFlag 為 1 者代為決行。
    /// </summary>
    public static class sfwLevelDecideUsers
    {
        public const string FormID = "FormID";
        public const string LevelID = "LevelID";
        public const string UserID = "payCode";
        /// <summary>
        /// ReplaceFlag is part of sfwLevelDecideUsers' key in SysTable, so one payCode can be
        /// listed at a level both with and without it.
        /// </summary>
        public const string ReplaceFlag = "ReplaceFlag";
    }

    public static class sfwPayableUsers
    {
        public const string FormID = "FormID";
        public const string UserID = "payCode";
    }

    /// <summary>
    /// 案件的表單鏈；報支清單的退上一關讀 FormID。
    /// </summary>
    public static class sfwRecTop
    {
        public const string CaseID = "CaseID";
        /// <summary>
        /// SNo orders a case's forms; SysModule.GetCaseID takes the row with the highest SNo.
        /// </summary>
        public const string SNo = "SNo";
        public const string FormID = "FormID";
        public const string FormPK = "FormPK";
    }

    /// <summary>
    /// 待報支：確認核銷的時間與人員即報支清單的確認核銷時間（CreateDTime）與承辦人（WorkUser*）。
    /// </summary>
    public static class sfwPayable
    {
        public const string CaseID = "CaseID";
        public const string FormID = "FormID";
        public const string FormPK = "FormPK";
        public const string FormNumber = "FormNumber";
        public const string Descript = "Descript";
        public const string CreateUserNo = "CreateUserNo";
        public const string CreateUserName = "CreateUserName";
        public const string CreateDTime = "CreateDTime";
        /// <summary>
        /// Writing ExecDTime or CreateDTime sets the same column.
        /// </summary>
        public const string ExecDTime = CreateDTime;
        public const string ExecUserNo = "WorkUserNo";
        public const string ExecUserName = "WorkUserName";
    }

    /// <summary>
    /// 轉報支中暫存的待確認資料：還原與查詢以 (CaseID, NewFormID, NewFormPK) 找到它，
    /// 還原時原表單為 (FormID, FormPK)。
    /// </summary>
    public static class sfwConfirmableBak
    {
        /// <summary>
        /// The three columns that SysTable uses as this table's key.
        /// </summary>
        public const string CaseID = "CaseID";
        public const string NewFormID = "NewFormID";
        public const string NewFormPK = "NewFormPK";
        public const string FormID = "FormID";
        public const string FormPK = "FormPK";
    }
}
