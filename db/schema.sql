-- 簽核流程資料庫結構（SQL Server）。
-- 欄位名稱以程式中 SQL 讀取的名稱為準；程式以其他名稱寫入的欄位，由資料存取層的欄位模型
-- （SELMEREN.SignFlow.DataAccessLayer.ColumnModel）對應到這裡的欄位。
-- 沒有欄位清單的 INSERT ... SELECT 依欄位順序寫入 sfwRecDtlLog、sfwConfirmable、sfwPayable、
-- codDepMgr、codControlPlanPN，這些資料表的欄位順序不可更動。

-- ===== 簽核流程 =====

CREATE TABLE sfwForm (
    FormID NVARCHAR(50) NOT NULL,
    FormName NVARCHAR(50) NOT NULL,
    SortCode INT NOT NULL,
    StageName NVARCHAR(20) NULL,
    PRIMARY KEY (FormID)
)
GO

CREATE TABLE sfwLevel (
    FormID NVARCHAR(50) NOT NULL,
    LevelID NVARCHAR(10) NOT NULL,
    LevelName NVARCHAR(50) NOT NULL,
    SignRoleCaption NVARCHAR(50) NULL,
    TargetURI NVARCHAR(200) NULL,
    PRIMARY KEY (FormID, LevelID)
)
GO

-- 關卡的按鈕；URL_A1、URL_A2、URL_B、URL_C 為執行成功後依序以 Server.Execute 執行的頁面（相對於網站根目錄）。
CREATE TABLE sfwLevelButtonSet (
    FormID NVARCHAR(50) NOT NULL,
    LevelID NVARCHAR(10) NOT NULL,
    ActID NVARCHAR(30) NOT NULL,
    ActName NVARCHAR(50) NULL,
    DispBtnText NVARCHAR(50) NULL,
    SortCode INT NULL,
    URL_A1 NVARCHAR(200) NULL,
    URL_A2 NVARCHAR(200) NULL,
    URL_B NVARCHAR(200) NULL,
    URL_C NVARCHAR(200) NULL,
    ExecProcsAfterHint NVARCHAR(200) NULL,
    PRIMARY KEY (FormID, LevelID, ActID)
)
GO

-- 關卡的簽核人員（ReplaceFlag 不使用，寫入 0）。
CREATE TABLE sfwLevelPassUsers (
    FormID NVARCHAR(50) NOT NULL,
    LevelID NVARCHAR(10) NOT NULL,
    payCode NVARCHAR(20) NOT NULL,
    ReplaceFlag NVARCHAR(1) NULL,
    PRIMARY KEY (FormID, LevelID, payCode)
)
GO

-- 關卡的決行人員；ReplaceFlag 為 1 者為代為決行人員。
CREATE TABLE sfwLevelDecideUsers (
    FormID NVARCHAR(50) NOT NULL,
    LevelID NVARCHAR(10) NOT NULL,
    payCode NVARCHAR(20) NOT NULL,
    ReplaceFlag NVARCHAR(1) NOT NULL,
    PRIMARY KEY (FormID, LevelID, payCode, ReplaceFlag)
)
GO

-- 個別單據在某關卡的簽核人員（由表單系統指定）。
CREATE TABLE sfwLevelPassUsersDync (
    FormID NVARCHAR(50) NOT NULL,
    LevelID NVARCHAR(10) NOT NULL,
    FormPK NVARCHAR(50) NOT NULL,
    payCode NVARCHAR(20) NOT NULL,
    PRIMARY KEY (FormID, LevelID, FormPK, payCode)
)
GO

-- 可報支人員。
CREATE TABLE sfwPayableUsers (
    FormID NVARCHAR(50) NOT NULL,
    payCode NVARCHAR(20) NOT NULL,
    PRIMARY KEY (FormID, payCode)
)
GO

-- 單據的流程主檔：FinishFlag 流程完成、ExecFlag 已決行、Exec* 決行日期時間與人員。
CREATE TABLE sfwRecMain (
    FormID NVARCHAR(50) NOT NULL,
    FormPK NVARCHAR(50) NOT NULL,
    FormNumber NVARCHAR(50) NULL,
    Descript NVARCHAR(500) NULL,
    CurrentLevelID NVARCHAR(10) NULL,
    WorkUserNo INT NULL,
    WorkUserName NVARCHAR(50) NULL,
    CreateUnitNo INT NULL,
    CreateUserNo INT NULL,
    CreateUserName NVARCHAR(50) NULL,
    CreateDTime DATETIME NULL,
    SendingUserName NVARCHAR(50) NULL,
    Memo NVARCHAR(500) NULL,
    LastModifyDTime DATETIME NULL,
    LastModifyUserNo INT NULL,
    LastLogMemo NVARCHAR(500) NULL,
    FinishFlag NVARCHAR(1) NULL,
    ExecFlag NVARCHAR(1) NULL,
    ExecDate DATETIME NULL,
    ExecDTime DATETIME NULL,
    ExecUserNo INT NULL,
    ExecUserName NVARCHAR(50) NULL,
    DecisionMemo NVARCHAR(500) NULL,
    MailToFirstLevel NVARCHAR(1) NULL,
    PRIMARY KEY (FormID, FormPK)
)
GO

-- 單據各關卡的簽核紀錄。
CREATE TABLE sfwRecDtl (
    FormID NVARCHAR(50) NOT NULL,
    FormPK NVARCHAR(50) NOT NULL,
    LevelID NVARCHAR(10) NOT NULL,
    ActID NVARCHAR(30) NULL,
    ActName NVARCHAR(50) NULL,
    DispBtnText NVARCHAR(50) NULL,
    PassFlag NVARCHAR(1) NULL,
    PassDate DATETIME NULL,
    PassDTime DATETIME NULL,
    PassUserNo INT NULL,
    PassUserName NVARCHAR(50) NULL,
    PassMemo NVARCHAR(500) NULL,
    LoginUserNo INT NULL,
    LoginUserName NVARCHAR(50) NULL,
    CreateDTime DATETIME NULL,
    ClientIP NVARCHAR(50) NULL,
    PRIMARY KEY (FormID, FormPK, LevelID)
)
GO

-- 簽核紀錄檔（欄位順序不可更動）。
CREATE TABLE sfwRecDtlLog (
    FormID NVARCHAR(50) NOT NULL,
    FormPK NVARCHAR(50) NOT NULL,
    LevelID NVARCHAR(10) NULL,
    SNo SMALLINT NOT NULL,
    ActID NVARCHAR(30) NULL,
    ActName NVARCHAR(50) NULL,
    DispBtnText NVARCHAR(50) NULL,
    PassFlag NVARCHAR(1) NULL,
    PassDate DATETIME NULL,
    PassDTime DATETIME NULL,
    PassUserNo INT NULL,
    PassUserName NVARCHAR(50) NULL,
    PassMemo NVARCHAR(500) NULL,
    LoginUserNo INT NULL,
    LoginUserName NVARCHAR(50) NULL,
    CreateDTime DATETIME NULL,
    ClientIP NVARCHAR(50) NULL,
    PRIMARY KEY (FormID, FormPK, SNo)
)
GO

-- 案件的表單鏈；CaseStatus 2 為始辦中（案件目前進行中的表單）。
CREATE TABLE sfwRecTop (
    CaseID INT NOT NULL,
    SNo SMALLINT NOT NULL,
    FormID NVARCHAR(50) NULL,
    FormPK NVARCHAR(50) NULL,
    CaseStatus SMALLINT NOT NULL DEFAULT 2,
    PRIMARY KEY (CaseID, SNo)
)
GO

-- 待確認核銷（欄位順序不可更動）。
CREATE TABLE sfwConfirmable (
    CaseID INT NOT NULL,
    FormID NVARCHAR(50) NOT NULL,
    FormPK NVARCHAR(50) NOT NULL,
    WorkUserNo INT NULL,
    WorkUserName NVARCHAR(50) NULL,
    FormNumber NVARCHAR(50) NULL,
    Descript NVARCHAR(500) NULL,
    Memo NVARCHAR(500) NULL,
    CreateDTime DATETIME NULL,
    CreateUserNo INT NULL,
    CreateUserName NVARCHAR(50) NULL,
    PRIMARY KEY (CaseID, FormID, FormPK)
)
GO

-- 待報支（欄位順序不可更動）。
CREATE TABLE sfwPayable (
    CaseID INT NOT NULL,
    FormID NVARCHAR(50) NOT NULL,
    FormPK NVARCHAR(50) NOT NULL,
    WorkUserNo INT NULL,
    WorkUserName NVARCHAR(50) NULL,
    FormNumber NVARCHAR(50) NULL,
    Descript NVARCHAR(500) NULL,
    Memo NVARCHAR(500) NULL,
    CreateDTime DATETIME NULL,
    CreateUserNo INT NULL,
    CreateUserName NVARCHAR(50) NULL,
    PRIMARY KEY (CaseID, FormID, FormPK)
)
GO

-- 轉入報支（NewFormID、NewFormPK）期間暫存的待確認核銷資料，退回時還原到 sfwConfirmable。
CREATE TABLE sfwConfirmableBak (
    CaseID INT NOT NULL,
    FormID NVARCHAR(50) NULL,
    FormPK NVARCHAR(50) NULL,
    WorkUserNo INT NULL,
    WorkUserName NVARCHAR(50) NULL,
    FormNumber NVARCHAR(50) NULL,
    Descript NVARCHAR(500) NULL,
    Memo NVARCHAR(500) NULL,
    CreateDTime DATETIME NULL,
    CreateUserNo INT NULL,
    CreateUserName NVARCHAR(50) NULL,
    NewFormID NVARCHAR(50) NOT NULL,
    NewFormPK NVARCHAR(50) NOT NULL,
    PRIMARY KEY (CaseID, NewFormID, NewFormPK)
)
GO

-- 通知信範本：Body 中的 {名稱} 由寄信時提供的同名值代入。
CREATE TABLE msgMailTemplate (
    MailID INT NOT NULL,
    Body NVARCHAR(4000) NOT NULL,
    PRIMARY KEY (MailID)
)
GO

-- ===== 入口網站：人員與單位 =====

-- 系統帳號；姓名、電子郵件與單位見 basPayName，usrYear 為作業年度（民國年）。
CREATE TABLE sysBaseUser (
    PK_usrNo INT NOT NULL,
    payCode NVARCHAR(20) NOT NULL,
    usrYear INT NOT NULL,
    PRIMARY KEY (PK_usrNo)
)
GO

-- payKind 1 為員工。
CREATE TABLE basPayName (
    payCode NVARCHAR(20) NOT NULL,
    payName NVARCHAR(50) NOT NULL,
    payEMail NVARCHAR(100) NULL,
    payKind NVARCHAR(1) NULL,
    dptCode NVARCHAR(10) NULL,
    PRIMARY KEY (payCode)
)
GO

CREATE TABLE codDepartName (
    dptCode NVARCHAR(10) NOT NULL,
    dptName NVARCHAR(50) NOT NULL,
    dptLevel INT NOT NULL,
    PRIMARY KEY (dptCode)
)
GO

-- 單位主管（欄位順序不可更動）。
CREATE TABLE codDepMgr (
    dptCode NVARCHAR(10) NOT NULL,
    payCode NVARCHAR(20) NULL,
    PRIMARY KEY (dptCode)
)
GO

-- ===== 計畫 =====

CREATE TABLE codPlanCodePN (
    codCodeVer INT NOT NULL,
    plnPlanCode NVARCHAR(20) NOT NULL,
    plnPlanName NVARCHAR(100) NOT NULL,
    PRIMARY KEY (codCodeVer, plnPlanCode)
)
GO

CREATE TABLE codPlanDtlPN (
    codCodeVer INT NOT NULL,
    plnPlanCode NVARCHAR(20) NOT NULL,
    plnPrjCategory NVARCHAR(10) NULL,
    PRIMARY KEY (codCodeVer, plnPlanCode)
)
GO

CREATE TABLE codPlanProjectCategory (
    ppcCode NVARCHAR(10) NOT NULL,
    ppcName NVARCHAR(50) NOT NULL,
    PRIMARY KEY (ppcCode)
)
GO

-- 管控計畫（欄位順序不可更動）。
CREATE TABLE codControlPlanPN (
    codCodeVer INT NOT NULL,
    plnPlanCode NVARCHAR(20) NOT NULL,
    PRIMARY KEY (codCodeVer, plnPlanCode)
)
GO

-- ===== 會計系統 =====
-- 單據的 FormPK 由鍵值組成：acmYear:acmNo（請示）、acmYear:acmNo:acpPayYear:acpPayNo（核銷）、
-- acmYear:acmNo:acpPayYear:0:acpPayNoPrv（應付帳款）。

CREATE TABLE actMain (
    acmYear SMALLINT NOT NULL,
    acmNo INT NOT NULL,
    acmKidNum NVARCHAR(10) NULL,
    acmPassFlag NVARCHAR(1) NULL,
    acmPassDate DATETIME NULL,
    acmPassDTime DATETIME NULL,
    acmPassUser NVARCHAR(50) NULL,
    acmReadyFlag NVARCHAR(1) NULL,
    PRIMARY KEY (acmYear, acmNo)
)
GO

CREATE TABLE actMainTrl (
    acmYear SMALLINT NOT NULL,
    acmNo INT NOT NULL,
    acmTrlNo NVARCHAR(20) NULL,
    PRIMARY KEY (acmYear, acmNo)
)
GO

CREATE TABLE actPay (
    acmYear SMALLINT NOT NULL,
    acmNo INT NOT NULL,
    acpPayYear SMALLINT NOT NULL,
    acpPayNo INT NOT NULL,
    acpPayNoPrv INT NULL,
    acpAutoPrePayFlag NVARCHAR(1) NULL,
    acpPassFlag NVARCHAR(1) NULL,
    acpPassDate DATETIME NULL,
    acpPassDTime DATETIME NULL,
    acpPassUser NVARCHAR(50) NULL,
    acpReadyFlag NVARCHAR(1) NULL,
    PRIMARY KEY (acmYear, acmNo, acpPayYear, acpPayNo)
)
GO

CREATE TABLE actPay1 (
    acmYear SMALLINT NOT NULL,
    acmNo INT NOT NULL,
    acpPayYear SMALLINT NOT NULL,
    acpPayNoPrv INT NOT NULL,
    acpPassFlag NVARCHAR(1) NULL,
    acpPassDate DATETIME NULL,
    acpPassDTime DATETIME NULL,
    acpPassUser NVARCHAR(50) NULL,
    PRIMARY KEY (acmYear, acmNo, acpPayYear, acpPayNoPrv)
)
GO

CREATE TABLE actPayVisa (
    acmYear SMALLINT NOT NULL,
    acmNo INT NOT NULL,
    acvPrePayFlag NVARCHAR(1) NULL
)
GO

CREATE TABLE actPayVisa1 (
    acmYear SMALLINT NOT NULL,
    acmNo INT NOT NULL,
    acpPayYear SMALLINT NOT NULL,
    acpPayNo INT NOT NULL,
    acvPrePayFlag NVARCHAR(1) NULL
)
GO

CREATE TABLE actVisa1 (
    acmYear SMALLINT NOT NULL,
    acmNo INT NOT NULL
)
GO

CREATE TABLE actVisa2 (
    acmYear SMALLINT NOT NULL,
    acmNo INT NOT NULL
)
GO

-- ===== 函數 =====

-- 單據在某關卡的簽核人員姓名（關卡設定的人員與該單據指定的人員），以逗號分隔；沒有時為空字串。
CREATE FUNCTION dbo.fn_GetSignFlowLevelPassUserNames(@FormID NVARCHAR(50), @LevelID NVARCHAR(50), @FormPK NVARCHAR(50)) RETURNS NVARCHAR(4000) AS BEGIN RETURN ISNULL((SELECT STRING_AGG(payName, ',') FROM basPayName WHERE payCode IN (SELECT payCode FROM sfwLevelPassUsers WHERE FormID = @FormID AND LevelID = @LevelID) OR payCode IN (SELECT payCode FROM sfwLevelPassUsersDync WHERE FormID = @FormID AND LevelID = @LevelID AND FormPK = @FormPK)), '') END
GO
