// 同一批資料表的另一組名稱（小寫開頭）；欄位值與資料表存取同 SELMEREN.SignFlow.DataAccessLayer。
namespace NCDR.SignFlow.DataAccessLayer.ColumnModel
{
    /// <summary>
    /// Lowercase names for four sfwRecMain columns; each value equals the like-named constant in
    /// the SELMEREN sfwRecMain class, e.g. finishFlag and FinishFlag both give FinishFlag.
    /// </summary>
    public static class sfwRecMain
    {
        public const string finishFlag = "FinishFlag";
        public const string execDate = "ExecDate";
        public const string execDTime = "ExecDTime";
        public const string execUserName = "ExecUserName";
    }

    /// <summary>
    /// 設定頁的執行後頁面 afterExecSuccUrl…3 即簽核頁執行的 URL_A1、URL_A2、URL_B、URL_C。
    /// </summary>
    public static class sfwLevelButtonSet
    {
        public const string formID = "FormID";
        public const string levelID = "LevelID";
        public const string actID = "ActID";
        public const string actName = "ActName";
        public const string dispBtnText = "DispBtnText";
        public const string sortCode = "SortCode";
        public const string afterExecSuccUrl = "URL_A1";
        public const string afterExecSuccUrl1 = "URL_A2";
        public const string afterExecSuccUrl2 = "URL_B";
        public const string afterExecSuccUrl3 = "URL_C";
    }
}

namespace NCDR.SignFlow.DataAccessLayer.TableModel
{
    using SELMEREN.SignFlow.DataAccessLayer;

    public static class SysTable
    {
        /// <summary>
        /// Both fields hold the same SignFlowTable objects as the SELMEREN SysTable, so queries and
        /// updates through either name use one table definition. Reading them first runs that
        /// class's static initializer.
        /// </summary>
        public static readonly SignFlowTable sfwRecMain = SELMEREN.SignFlow.DataAccessLayer.TableModel.SysTable.sfwRecMain;
        public static readonly SignFlowTable sfwLevelButtonSet = SELMEREN.SignFlow.DataAccessLayer.TableModel.SysTable.sfwLevelButtonSet;
    }
}
