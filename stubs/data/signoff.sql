-- 替代資料：代替入口網站的人員與表單系統送出的單據（及其會計系統資料），供簽核頁、執行後頁面、
-- 確認核銷、報支與抽回清單使用。單據 115:601 至 115:632（編號 T601 至 T632），案件編號同單據序號。
-- 人員：601 F601 流程承辦人（單據承辦人）、602 F602 清單承辦人（11 張待確認核銷，供分頁）、
-- 603 F603 抽回決行人（決行 115:618 至 115:620）。
--   待第一關：115:601 開啟、115:602 同意、115:604 派送、115:607 退承辦人、
--             應付帳款 115:608:115:0:1 退承辦人、115:610:115:0:1 代為決行、115:632:115:0:1 不動
--   待第二關：115:603 同意、115:605 退上一關、預支 115:606 退上一關、出納結報 115:609:115:1 決行
--   已完成、待確認核銷：115:611 確認、115:612 前手鍵入、115:613 退上一關、115:617 確認後退回、
--             115:618、115:619（抽回）、出納結報 115:620:115:1、115:621 至 115:631（F602）
--   已完成、待報支：115:614、115:616；報支中：115:615

INSERT INTO sysBaseUser (PK_usrNo, payCode, usrYear) VALUES
    (601, 'F601', 115),
    (602, 'F602', 115),
    (603, 'F603', 115)
GO

INSERT INTO basPayName (payCode, payName, payEMail, payKind, dptCode) VALUES
    ('F601', '流程承辦人', 'f601@example.com', '1', '11'),
    ('F602', '清單承辦人', 'f602@example.com', '1', '11'),
    ('F603', '抽回決行人', 'f603@example.com', '1', '20')
GO

INSERT INTO sfwRecMain (FormID, FormPK, FormNumber, Descript, CurrentLevelID, WorkUserNo, WorkUserName, CreateUnitNo, CreateUserNo, CreateUserName, CreateDTime, FinishFlag, ExecFlag, ExecDate, ExecDTime, ExecUserNo, ExecUserName, MailToFirstLevel) VALUES
    ('Payment0', '115:601', 'T601', '簽核測試：開啟', '1', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-12-01 09:00:00', '0', '0', NULL, NULL, NULL, NULL, '0'),
    ('Payment1', '115:602', 'T602', '簽核測試：同意', '1', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-12-01 09:00:00', '0', '0', NULL, NULL, NULL, NULL, '0'),
    ('Payment0', '115:603', 'T603', '簽核測試：最後一關同意', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-12-01 09:00:00', '0', '0', NULL, NULL, NULL, NULL, '0'),
    ('Payment2', '115:604', 'T604', '簽核測試：派送', '1', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-12-01 09:00:00', '0', '0', NULL, NULL, NULL, NULL, '0'),
    ('Payment3', '115:605', 'T605', '簽核測試：退上一關', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-12-01 09:00:00', '0', '0', NULL, NULL, NULL, NULL, '0'),
    ('Advance', '115:606', 'T606', '簽核測試：預支退上一關', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-12-01 09:00:00', '0', '0', NULL, NULL, NULL, NULL, '0'),
    ('WorkingForm', '115:607', 'T607', '簽核測試：退承辦人', '1', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-12-01 09:00:00', '0', '0', NULL, NULL, NULL, NULL, '0'),
    ('SubPayable', '115:608:115:0:1', 'T608', '簽核測試：應付帳款退承辦人', '1', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-12-01 09:00:00', '0', '0', NULL, NULL, NULL, NULL, '0'),
    ('Expense', '115:609:115:1', 'T609', '簽核測試：出納結報決行', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-12-01 09:00:00', '0', '0', NULL, NULL, NULL, NULL, '0'),
    ('SubPayable', '115:610:115:0:1', 'T610', '簽核測試：應付帳款代為決行', '1', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-12-01 09:00:00', '0', '0', NULL, NULL, NULL, NULL, '0'),
    ('Payment0', '115:611', 'T611', '核銷測試：確認核銷', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-11-01 09:00:00', '1', '1', '2026-11-03', '2026-11-03 16:00:00', 3, '李美華', '1'),
    ('Trip0Form', '115:612', 'T612', '核銷測試：前手鍵入', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-11-01 09:00:00', '1', '1', '2026-11-03', '2026-11-03 16:00:00', 3, '李美華', '1'),
    ('Payment1', '115:613', 'T613', '核銷測試：退上一關', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-11-01 09:00:00', '1', '1', '2026-11-03', '2026-11-03 16:00:00', 3, '李美華', '1'),
    ('Payment3', '115:614', 'T614', '報支測試：待報支', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-11-01 09:00:00', '1', '1', '2026-11-03', '2026-11-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:615', 'T615', '報支測試：報支中', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-11-01 09:00:00', '1', '1', '2026-11-03', '2026-11-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:616', 'T616', '報支測試：其他表單', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-11-01 09:00:00', '1', '1', '2026-11-03', '2026-11-03 16:00:00', 3, '李美華', '1'),
    ('Payment2', '115:617', 'T617', '報支測試：確認後退回', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-11-01 09:00:00', '1', '1', '2026-11-03', '2026-11-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:618', 'T618', '抽回測試：清單', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-11-01 09:00:00', '1', '1', '2026-11-03', '2026-11-03 16:00:00', 603, '抽回決行人', '1'),
    ('Payment1', '115:619', 'T619', '抽回測試：退上一關', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-11-01 09:00:00', '1', '1', '2026-11-03', '2026-11-03 16:00:00', 603, '抽回決行人', '1'),
    ('Expense', '115:620:115:1', 'T620', '抽回測試：核銷表單', '2', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-11-01 09:00:00', '1', '1', '2026-11-03', '2026-11-03 16:00:00', 603, '抽回決行人', '1'),
    ('Payment0', '115:621', 'T621', '分頁測試 1', '2', 602, '清單承辦人', 10, 602, '清單承辦人', '2026-10-01 09:00:00', '1', '1', '2026-10-03', '2026-10-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:622', 'T622', '分頁測試 2', '2', 602, '清單承辦人', 10, 602, '清單承辦人', '2026-10-01 09:00:00', '1', '1', '2026-10-03', '2026-10-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:623', 'T623', '分頁測試 3', '2', 602, '清單承辦人', 10, 602, '清單承辦人', '2026-10-01 09:00:00', '1', '1', '2026-10-03', '2026-10-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:624', 'T624', '分頁測試 4', '2', 602, '清單承辦人', 10, 602, '清單承辦人', '2026-10-01 09:00:00', '1', '1', '2026-10-03', '2026-10-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:625', 'T625', '分頁測試 5', '2', 602, '清單承辦人', 10, 602, '清單承辦人', '2026-10-01 09:00:00', '1', '1', '2026-10-03', '2026-10-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:626', 'T626', '分頁測試 6', '2', 602, '清單承辦人', 10, 602, '清單承辦人', '2026-10-01 09:00:00', '1', '1', '2026-10-03', '2026-10-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:627', 'T627', '分頁測試 7', '2', 602, '清單承辦人', 10, 602, '清單承辦人', '2026-10-01 09:00:00', '1', '1', '2026-10-03', '2026-10-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:628', 'T628', '分頁測試 8', '2', 602, '清單承辦人', 10, 602, '清單承辦人', '2026-10-01 09:00:00', '1', '1', '2026-10-03', '2026-10-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:629', 'T629', '分頁測試 9', '2', 602, '清單承辦人', 10, 602, '清單承辦人', '2026-10-01 09:00:00', '1', '1', '2026-10-03', '2026-10-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:630', 'T630', '分頁測試 10', '2', 602, '清單承辦人', 10, 602, '清單承辦人', '2026-10-01 09:00:00', '1', '1', '2026-10-03', '2026-10-03 16:00:00', 3, '李美華', '1'),
    ('Payment0', '115:631', 'T631', '分頁測試 11', '2', 602, '清單承辦人', 10, 602, '清單承辦人', '2026-10-01 09:00:00', '1', '1', '2026-10-03', '2026-10-03 16:00:00', 3, '李美華', '1'),
    ('SubPayable', '115:632:115:0:1', 'T632', '應付帳款：尚未簽核', '1', 601, '流程承辦人', 10, 601, '流程承辦人', '2026-12-01 09:00:00', '0', '0', NULL, NULL, NULL, NULL, '0')
GO

-- 表單系統指定的第一關簽核人員。
INSERT INTO sfwLevelPassUsersDync (FormID, LevelID, FormPK, payCode) VALUES
    ('Payment0', '1', '115:601', 'E002'),
    ('Payment3', '1', '115:605', 'E002'),
    ('Advance', '1', '115:606', 'E002')
GO

-- 案件（CaseStatus 1 為案件的起始單據，2 為始辦中）；應付帳款由請購單 115:608、115:610 轉入。
INSERT INTO sfwRecTop (CaseID, SNo, FormID, FormPK, CaseStatus) VALUES
    (601, 1, 'Payment0', '115:601', 1),
    (602, 1, 'Payment1', '115:602', 1),
    (603, 1, 'Payment0', '115:603', 1),
    (604, 1, 'Payment2', '115:604', 1),
    (608, 1, 'Payment0', '115:608', 1),
    (608, 2, 'SubPayable', '115:608:115:0:1', 2),
    (610, 1, 'Payment0', '115:610', 1),
    (610, 2, 'SubPayable', '115:610:115:0:1', 2),
    (614, 1, 'Payment3', '115:614', 1),
    (614, 2, 'CONFIRMABLE', '115:614', 2),
    (615, 1, 'Payment0', '115:615', 1),
    (615, 2, 'CONFIRMABLE', '115:615', 2),
    (616, 1, 'Payment0', '115:616', 1),
    (616, 2, 'CONFIRMABLE', '115:616', 2),
    (617, 1, 'Payment2', '115:617', 1)
GO

INSERT INTO sfwConfirmableBak (CaseID, FormID, FormPK, WorkUserNo, WorkUserName, FormNumber, Descript, Memo, CreateDTime, CreateUserNo, CreateUserName, NewFormID, NewFormPK) VALUES
    (608, 'Payment0', '115:608', 601, '流程承辦人', 'T608-0', '請購：應付帳款退承辦人', NULL, '2026-11-20 16:00:00', 3, '李美華', 'SubPayable', '115:608:115:0:1'),
    (610, 'Payment0', '115:610', 601, '流程承辦人', 'T610-0', '請購：應付帳款代為決行', NULL, '2026-11-20 16:00:00', 3, '李美華', 'SubPayable', '115:610:115:0:1')
GO

INSERT INTO sfwRecDtl (FormID, FormPK, LevelID, ActID, ActName, DispBtnText, PassFlag, PassDate, PassDTime, PassUserNo, PassUserName, PassMemo, LoginUserNo, LoginUserName, CreateDTime, ClientIP) VALUES
    ('Payment0', '115:603', '1', 'Approve', '同意', '同意', '1', '2026-12-02', '2026-12-02 10:00:00', 2, '陳大文', '同意此案件', 2, '陳大文', '2026-12-02 10:00:00', '127.0.0.1'),
    ('Payment3', '115:605', '1', 'Approve', '同意', '同意', '1', '2026-12-02', '2026-12-02 10:00:00', 2, '陳大文', '同意此案件', 2, '陳大文', '2026-12-02 10:00:00', '127.0.0.1'),
    ('Advance', '115:606', '1', 'Approve', '同意', '同意', '1', '2026-12-02', '2026-12-02 10:00:00', 2, '陳大文', '同意此案件', 2, '陳大文', '2026-12-02 10:00:00', '127.0.0.1'),
    ('Expense', '115:609:115:1', '1', 'Approve', '同意', '同意', '1', '2026-12-02', '2026-12-02 10:00:00', 2, '陳大文', '同意此案件', 2, '陳大文', '2026-12-02 10:00:00', '127.0.0.1'),
    ('Payment1', '115:613', '1', 'Approve', '同意', '同意', '1', '2026-11-02', '2026-11-02 10:00:00', 2, '陳大文', '同意此案件', 2, '陳大文', '2026-11-02 10:00:00', '127.0.0.1'),
    ('Payment1', '115:613', '2', 'DECIDE', '決行', '決行', '1', '2026-11-03', '2026-11-03 16:00:00', 3, '李美華', '決行此案件', 3, '李美華', '2026-11-03 16:00:00', '127.0.0.1'),
    ('Payment1', '115:619', '1', 'Approve', '同意', '同意', '1', '2026-11-02', '2026-11-02 10:00:00', 2, '陳大文', '同意此案件', 2, '陳大文', '2026-11-02 10:00:00', '127.0.0.1'),
    ('Payment1', '115:619', '2', 'DECIDE', '決行', '決行', '1', '2026-11-03', '2026-11-03 16:00:00', 603, '抽回決行人', '決行此案件', 603, '抽回決行人', '2026-11-03 16:00:00', '127.0.0.1')
GO

-- 其餘已完成的單據：第一關由陳大文同意，第二關由決行人決行。
INSERT INTO sfwRecDtl (FormID, FormPK, LevelID, ActID, ActName, DispBtnText, PassFlag, PassDate, PassDTime, PassUserNo, PassUserName, PassMemo, LoginUserNo, LoginUserName, CreateDTime, ClientIP)
SELECT FormID, FormPK, '1', 'Approve', '同意', '同意', '1', ExecDate, ExecDTime, 2, '陳大文', '同意此案件', 2, '陳大文', ExecDTime, '127.0.0.1'
FROM sfwRecMain WHERE FormNumber LIKE 'T6%' AND FinishFlag = '1' AND FormNumber NOT IN ('T613', 'T619')
GO

INSERT INTO sfwRecDtl (FormID, FormPK, LevelID, ActID, ActName, DispBtnText, PassFlag, PassDate, PassDTime, PassUserNo, PassUserName, PassMemo, LoginUserNo, LoginUserName, CreateDTime, ClientIP)
SELECT FormID, FormPK, '2', 'DECIDE', '決行', '決行', '1', ExecDate, ExecDTime, ExecUserNo, ExecUserName, '決行此案件', ExecUserNo, ExecUserName, ExecDTime, '127.0.0.1'
FROM sfwRecMain WHERE FormNumber LIKE 'T6%' AND FinishFlag = '1' AND FormNumber NOT IN ('T613', 'T619')
GO

INSERT INTO sfwConfirmable (CaseID, FormID, FormPK, WorkUserNo, WorkUserName, FormNumber, Descript, Memo, CreateDTime, CreateUserNo, CreateUserName)
SELECT CAST(SUBSTRING(FormNumber, 2, 3) AS INT), FormID, FormPK, WorkUserNo, WorkUserName, FormNumber, Descript, Memo, ExecDTime, ExecUserNo, ExecUserName
FROM sfwRecMain WHERE FormNumber IN ('T611', 'T612', 'T613', 'T617', 'T618', 'T619', 'T620')
    OR FormNumber BETWEEN 'T621' AND 'T631'
GO

INSERT INTO sfwPayable (CaseID, FormID, FormPK, WorkUserNo, WorkUserName, FormNumber, Descript, Memo, CreateDTime, CreateUserNo, CreateUserName)
SELECT CAST(SUBSTRING(FormNumber, 2, 3) AS INT), FormID, FormPK, WorkUserNo, WorkUserName, FormNumber, Descript, Memo, ExecDTime, WorkUserNo, WorkUserName
FROM sfwRecMain WHERE FormNumber IN ('T614', 'T615', 'T616')
GO

-- 待報支、報支中的單據確認核銷時留下的備份，退上一關時還原為待確認核銷。
INSERT INTO sfwConfirmableBak (CaseID, FormID, FormPK, WorkUserNo, WorkUserName, FormNumber, Descript, Memo, CreateDTime, CreateUserNo, CreateUserName, NewFormID, NewFormPK)
SELECT CAST(SUBSTRING(FormNumber, 2, 3) AS INT), FormID, FormPK, WorkUserNo, WorkUserName, FormNumber, Descript, Memo, ExecDTime, ExecUserNo, ExecUserName, 'CONFIRMABLE', FormPK
FROM sfwRecMain WHERE FormNumber IN ('T614', 'T615', 'T616')
GO

-- 會計系統：請示單 115:603、115:613、115:619；出納結報 115:609:115:1（預支）；
-- 應付帳款 115:610:115:0:1 的付款 115:610:115:2；115:615 尚有未報支的核銷資料（報支中）。
INSERT INTO actMain (acmYear, acmNo, acmKidNum, acmPassFlag, acmPassDate, acmPassDTime, acmPassUser, acmReadyFlag) VALUES
    (115, 603, 'Pay', NULL, NULL, NULL, NULL, NULL),
    (115, 613, 'Pay', '1', '2026-11-03', '2026-11-03 16:00:00', '李美華', '1'),
    (115, 619, 'Pay', '1', '2026-11-03', '2026-11-03 16:00:00', '抽回決行人', '1')
GO

INSERT INTO actPay (acmYear, acmNo, acpPayYear, acpPayNo, acpPayNoPrv, acpAutoPrePayFlag, acpPassFlag, acpPassDate, acpPassDTime, acpPassUser, acpReadyFlag) VALUES
    (115, 609, 115, 1, 0, '1', NULL, NULL, NULL, NULL, NULL),
    (115, 610, 115, 2, 1, '0', NULL, NULL, NULL, NULL, NULL)
GO

INSERT INTO actPay1 (acmYear, acmNo, acpPayYear, acpPayNoPrv, acpPassFlag, acpPassDate, acpPassDTime, acpPassUser) VALUES
    (115, 610, 115, 1, NULL, NULL, NULL, NULL)
GO

INSERT INTO actPayVisa (acmYear, acmNo, acvPrePayFlag) VALUES
    (115, 615, '0')
GO
