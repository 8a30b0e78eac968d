-- 簽核流程設定：表單、關卡、各關卡的按鈕與執行後頁面、簽核與決行人員、可報支人員、通知信範本。
-- 人員代號（payCode）：E002 單位主管、E003 決行主管、E004 會計（可報支）。

-- 表單；StageName 請示者為請購表單（完成後轉交承辦人確認核銷），核銷者為核銷、報支表單。
INSERT INTO sfwForm (FormID, FormName, SortCode, StageName) VALUES
    ('Payment0', '一般動支請購', 1, '請示'),
    ('Payment1', '計畫動支請購', 2, '請示'),
    ('Payment2', '零用金動支', 3, '請示'),
    ('Payment3', '專案動支請購', 4, '請示'),
    ('Advance', '預支申請', 5, '請示'),
    ('WorkingForm', '公差申請', 6, '請示'),
    ('Trip0Form', '國內出差旅費', 7, '請示'),
    ('Trip1Form', '國外出差旅費', 8, '請示'),
    ('NationalTripForm', '出國申請', 9, '請示'),
    ('Expense', '出納結報', 10, '核銷'),
    ('SubPayable', '應付帳款', 11, '核銷'),
    ('BusBookWash', '公務車預約', 12, NULL),
    ('todoAndConfirm', '待辦與確認', 13, NULL),
    ('PaymentList', '付款清單', 14, NULL),
    ('PaymentRecord', '付款紀錄', 15, NULL),
    ('INCOMEBASE', '收入基本資料', 16, NULL),
    ('EXPENSEBASE', '支出基本資料', 17, NULL)
GO

-- 簽核流程的表單都有兩關：1 單位主管、2 決行；附件頁屬表單系統，不在本程式內（TargetURI 留空）。
INSERT INTO sfwLevel (FormID, LevelID, LevelName, SignRoleCaption, TargetURI)
SELECT FormID, '1', '單位主管審核', '單位主管', '' FROM sfwForm WHERE StageName IS NOT NULL
GO

INSERT INTO sfwLevel (FormID, LevelID, LevelName, SignRoleCaption, TargetURI)
SELECT FormID, '2', '決行', NULL, '' FROM sfwForm WHERE StageName IS NOT NULL
GO

-- 第一關：同意、繼續派送、退承辦人、代為決行。
INSERT INTO sfwLevelButtonSet (FormID, LevelID, ActID, ActName, DispBtnText, SortCode)
SELECT FormID, '1', 'Approve', '同意', '同意', 0 FROM sfwForm WHERE StageName IS NOT NULL
GO

INSERT INTO sfwLevelButtonSet (FormID, LevelID, ActID, ActName, DispBtnText, SortCode)
SELECT FormID, '1', 'Sending', '繼續派送', '繼續派送', 1 FROM sfwForm WHERE StageName IS NOT NULL
GO

INSERT INTO sfwLevelButtonSet (FormID, LevelID, ActID, ActName, DispBtnText, SortCode)
SELECT FormID, '1', 'Back_to_applicant', '退承辦人', '退承辦人', 3 FROM sfwForm WHERE StageName IS NOT NULL
GO

-- 完成流程的按鈕執行的頁面：請購表單同步會計系統並轉交確認核銷；出納結報同步會計系統；
-- 應付帳款轉入待報支並同步會計系統。
INSERT INTO sfwLevelButtonSet (FormID, LevelID, ActID, ActName, DispBtnText, SortCode, URL_A1, URL_A2, ExecProcsAfterHint)
SELECT FormID, '1', 'REPLACE_DECIDE', '代為決行', '代為決行', 5,
    (CASE FormID WHEN 'Expense' THEN 'UI.SignFlow.Web/Procs/SyncExpense/Default.aspx'
        WHEN 'SubPayable' THEN 'UI.SignFlow.Web/Procs/ToPayable/Default.aspx'
        ELSE 'UI.SignFlow.Web/Procs/SyncApply/Default.aspx' END),
    (CASE FormID WHEN 'Expense' THEN ''
        WHEN 'SubPayable' THEN 'UI.SignFlow.Web/Procs/SyncPayment/Default.aspx'
        ELSE 'UI.SignFlow.Web/Procs/ToConfirmable/Default.aspx' END),
    (CASE FormID WHEN 'Expense' THEN '已同步會計系統。'
        WHEN 'SubPayable' THEN '已轉入待報支。'
        ELSE '已轉交承辦人確認核銷。' END)
FROM sfwForm WHERE StageName IS NOT NULL
GO

-- 第二關：同意（完成流程）、退上一關、退承辦人、決行；同意與決行執行與代為決行相同的頁面。
-- 同意的訊息「您已經同意了這個關卡」沒有句號，它的提示以「，」接上。
INSERT INTO sfwLevelButtonSet (FormID, LevelID, ActID, ActName, DispBtnText, SortCode, URL_A1, URL_A2, ExecProcsAfterHint)
SELECT FormID, '2', 'Approve', '同意', '同意', 0, URL_A1, URL_A2, '，' + ExecProcsAfterHint
FROM sfwLevelButtonSet WHERE LevelID = '1' AND ActID = 'REPLACE_DECIDE'
GO

INSERT INTO sfwLevelButtonSet (FormID, LevelID, ActID, ActName, DispBtnText, SortCode, URL_A1, URL_A2, ExecProcsAfterHint)
SELECT FormID, '2', 'DECIDE', '決行', '決行', 4, URL_A1, URL_A2, ExecProcsAfterHint
FROM sfwLevelButtonSet WHERE LevelID = '1' AND ActID = 'REPLACE_DECIDE'
GO

-- 退回第一關時通知第一關的簽核人員。
INSERT INTO sfwLevelButtonSet (FormID, LevelID, ActID, ActName, DispBtnText, SortCode, URL_A1)
SELECT FormID, '2', 'Back_to_Previous_Level', '退上一關', '退上一關', 2,
    (CASE FormID WHEN 'Advance' THEN 'UI.SignFlow.Web/MailNotify/Advance/Default.aspx'
        ELSE 'UI.SignFlow.Web/MailNotify/ToFirst/Default.aspx' END)
FROM sfwForm WHERE StageName IS NOT NULL
GO

INSERT INTO sfwLevelButtonSet (FormID, LevelID, ActID, ActName, DispBtnText, SortCode)
SELECT FormID, '2', 'Back_to_applicant', '退承辦人', '退承辦人', 3 FROM sfwForm WHERE StageName IS NOT NULL
GO

-- 簽核人員：第一關單位主管，第二關決行主管；決行主管也可在第一關代為決行。
INSERT INTO sfwLevelPassUsers (FormID, LevelID, payCode, ReplaceFlag)
SELECT FormID, '1', 'E002', '0' FROM sfwForm WHERE StageName IS NOT NULL
GO

INSERT INTO sfwLevelPassUsers (FormID, LevelID, payCode, ReplaceFlag)
SELECT FormID, '2', 'E003', '0' FROM sfwForm WHERE StageName IS NOT NULL
GO

INSERT INTO sfwLevelDecideUsers (FormID, LevelID, payCode, ReplaceFlag)
SELECT FormID, '2', 'E003', '0' FROM sfwForm WHERE StageName IS NOT NULL
GO

INSERT INTO sfwLevelDecideUsers (FormID, LevelID, payCode, ReplaceFlag)
SELECT FormID, '1', 'E003', '1' FROM sfwForm WHERE StageName IS NOT NULL
GO

INSERT INTO sfwPayableUsers (FormID, payCode)
SELECT FormID, 'E004' FROM sfwForm WHERE StageName IS NOT NULL
GO

-- 通知信：4 通知第一關簽核人員有待處理的表單，5 通知表單已執行某個動作。
INSERT INTO msgMailTemplate (MailID, Body) VALUES
    (4, '{Receiver} 您好：

{Applicant} 送出的{FormName}等待您簽核。
請購編號：{FormNumber}
說明：{Descript}
流程開始時間：{CreateDTimeString}

請至簽核系統的待辦事項處理。'),
    (5, '{Receiver} 您好：

{Applicant} 送出的{FormName}已由 {ExecUserName} 執行「{ActName}」。
請購編號：{FormNumber}
說明：{Descript}
流程開始時間：{CreateDTimeString}
執行日期：{ExecDateString}
執行時間：{ExecuteDTimeString}
意見：{Memo}')
GO
