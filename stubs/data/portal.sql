-- 替代資料：代替入口網站的人員與單位（sysBaseUser、basPayName、codDepartName、codDepMgr），
-- 以及基本資料系統的計畫（codPlan*、codControlPlanPN）。
-- 人員（PK_usrNo）：1 王小明 承辦人、2 陳大文 單位主管（第一關）、3 李美華 決行主管（第二關）、
-- 4 張志強 會計（可報支）、5 系統管理員；作業年度為民國 115 年。

INSERT INTO sysBaseUser (PK_usrNo, payCode, usrYear) VALUES
    (1, 'E001', 115),
    (2, 'E002', 115),
    (3, 'E003', 115),
    (4, 'E004', 115),
    (5, 'E005', 115)
GO

-- payKind 1 為員工；V001 為廠商，沒有登入帳號。
INSERT INTO basPayName (payCode, payName, payEMail, payKind, dptCode) VALUES
    ('E001', '王小明', 'e001@example.com', '1', '11'),
    ('E002', '陳大文', 'e002@example.com', '1', '10'),
    ('E003', '李美華', 'e003@example.com', '1', '20'),
    ('E004', '張志強', 'e004@example.com', '1', '30'),
    ('E005', '系統管理員', 'e005@example.com', '1', '30'),
    ('V001', '大同文具行', NULL, '2', NULL)
GO

INSERT INTO codDepartName (dptCode, dptName, dptLevel) VALUES
    ('10', '總務處', 0),
    ('11', '事務組', 1),
    ('20', '研究發展處', 0),
    ('30', '會計室', 0)
GO

-- 事務組尚未設定主管。
INSERT INTO codDepMgr (dptCode, payCode) VALUES
    ('10', 'E002'),
    ('20', 'E003'),
    ('30', 'E004')
GO

INSERT INTO codPlanProjectCategory (ppcCode, ppcName) VALUES
    ('A', '研究計畫'),
    ('B', '行政計畫')
GO

INSERT INTO codPlanCodePN (codCodeVer, plnPlanCode, plnPlanName) VALUES
    (115, 'P001', '智慧防災研究計畫'),
    (115, 'P002', '資料庫維運計畫'),
    (115, 'P003', '教育訓練計畫'),
    (114, 'P001', '智慧防災研究計畫')
GO

INSERT INTO codPlanDtlPN (codCodeVer, plnPlanCode, plnPrjCategory) VALUES
    (115, 'P001', 'A'),
    (115, 'P002', 'B'),
    (115, 'P003', 'B'),
    (114, 'P001', 'A')
GO

INSERT INTO codControlPlanPN (codCodeVer, plnPlanCode) VALUES
    (115, 'P001')
GO
