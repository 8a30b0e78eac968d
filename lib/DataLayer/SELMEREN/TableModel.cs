/*
 * Creates one SignFlowTable per sign-flow table, once, during static initialization, and shares
 * each through a read-only field. Each key array becomes the WHERE of Update and Delete. Unless
 * filter columns follow it, the key array also gives the columns GetDataRow compares, in order;
 * e.g. sfwRecMain.GetDataRow(f, p) matches FormID and FormPK.
 */
namespace SELMEREN.SignFlow.DataAccessLayer.TableModel
{
    /// <summary>
    /// 簽核流程的資料表（主鍵見 db/schema.sql）。
    /// </summary>
    public static class SysTable
    {
        public static readonly SignFlowTable sfwRecMain = new SignFlowTable("sfwRecMain", new[] { "FormID", "FormPK" });
        public static readonly SignFlowTable sfwRecDtl = new SignFlowTable("sfwRecDtl", new[] { "FormID", "FormPK", "LevelID" });
        public static readonly SignFlowTable sfwRecDtlLog = new SignFlowTable("sfwRecDtlLog", new[] { "FormID", "FormPK", "SNo" });
        public static readonly SignFlowTable sfwLevel = new SignFlowTable("sfwLevel", new[] { "FormID", "LevelID" });
        public static readonly SignFlowTable sfwLevelButtonSet = new SignFlowTable("sfwLevelButtonSet", new[] { "FormID", "LevelID", "ActID" });
        public static readonly SignFlowTable sfwLevelPassUsers = new SignFlowTable("sfwLevelPassUsers", new[] { "FormID", "LevelID", "payCode" });
        /// <summary>
        /// ReplaceFlag is part of the key here, so an update or delete must match it too.
        /// </summary>
        public static readonly SignFlowTable sfwLevelDecideUsers = new SignFlowTable("sfwLevelDecideUsers", new[] { "FormID", "LevelID", "payCode", "ReplaceFlag" });
        public static readonly SignFlowTable sfwPayableUsers = new SignFlowTable("sfwPayableUsers", new[] { "FormID", "payCode" });

        /// <summary>
        /// 案件的表單鏈：依 (CaseID, 狀態, FormID, FormPK) 查詢，依 (CaseID, SNo) 修改、刪除。
        /// </summary>
        public static readonly SignFlowTable sfwRecTop = new SignFlowTable("sfwRecTop", new[] { "CaseID", "SNo" }, "CaseID", "CaseStatus", "FormID", "FormPK");
        public static readonly SignFlowTable sfwPayable = new SignFlowTable("sfwPayable", new[] { "CaseID", "FormID", "FormPK" });
        public static readonly SignFlowTable sfwConfirmable = new SignFlowTable("sfwConfirmable", new[] { "CaseID", "FormID", "FormPK" });
        public static readonly SignFlowTable sfwConfirmableBak = new SignFlowTable("sfwConfirmableBak", new[] { "CaseID", "NewFormID", "NewFormPK" });
    }
}
