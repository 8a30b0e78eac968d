-- 替代資料：代替入口網站的人員與表單系統送出的單據，供設定頁（關卡按鈕、關卡人員、可報支人員）使用。
-- 付款紀錄（PaymentRecord）另設第 1 關，尚未設定按鈕與人員；單據 115:701（S0701）待第 1 關。
-- 人員：70 S070 設定管理員（承辦人）、71 S071 設定簽核員、72 S072 設定報支員；皆未設定任何權限。
-- 另有民國 114 年的管控計畫 P001，供管控計畫的儲存只更動作業年度的驗證。

INSERT INTO sysBaseUser (PK_usrNo, payCode, usrYear) VALUES
    (70, 'S070', 115),
    (71, 'S071', 115),
    (72, 'S072', 115)
GO

INSERT INTO basPayName (payCode, payName, payEMail, payKind, dptCode) VALUES
    ('S070', '設定管理員', 's070@example.com', '1', '30'),
    ('S071', '設定簽核員', 's071@example.com', '1', '30'),
    ('S072', '設定報支員', 's072@example.com', '1', '30')
GO

INSERT INTO sfwLevel (FormID, LevelID, LevelName, SignRoleCaption, TargetURI) VALUES
    ('PaymentRecord', '1', '付款紀錄審核', NULL, '')
GO

INSERT INTO sfwRecMain (FormID, FormPK, FormNumber, Descript, CurrentLevelID, WorkUserNo, WorkUserName, CreateUnitNo, CreateUserNo, CreateUserName, CreateDTime, FinishFlag, ExecFlag) VALUES
    ('PaymentRecord', '115:701', 'S0701', '付款紀錄 設定測試', '1', 70, '設定管理員', 30, 70, '設定管理員', '2026-12-10 09:00:00', '0', '0')
GO

INSERT INTO codControlPlanPN (codCodeVer, plnPlanCode) VALUES
    (114, 'P001')
GO
