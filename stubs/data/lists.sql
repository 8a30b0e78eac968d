-- 替代資料：代替表單系統送出的公務車預約（BusBookWash）與待辦確認（todoAndConfirm）單據，供各清單頁使用，
-- 以及其關卡與人員。人員 50（L050，林測試）：公務車預約第 11 關簽核、第 12 關決行，
-- 待辦確認第 12 關簽核，單據 115:913 第 11 關由表單系統指定。
--   待第 11 關：115:901 至 115:911（公務車預約）、115:913、115:914（待辦確認）
--   待第 12 關：115:912
--   已完成：115:915（承辦人林測試）、115:916

INSERT INTO sysBaseUser (PK_usrNo, payCode, usrYear) VALUES (50, 'L050', 115)
GO

INSERT INTO basPayName (payCode, payName, payEMail, payKind, dptCode) VALUES ('L050', '林測試', 'l050@example.com', '1', '10')
GO

INSERT INTO sfwLevel (FormID, LevelID, LevelName, SignRoleCaption, TargetURI) VALUES
    ('BusBookWash', '11', '車輛管理審核', '車輛管理員', ''),
    ('BusBookWash', '12', '總務決行', NULL, ''),
    ('todoAndConfirm', '11', '承辦確認', NULL, ''),
    ('todoAndConfirm', '12', '主管確認', NULL, '')
GO

INSERT INTO sfwLevelPassUsers (FormID, LevelID, payCode, ReplaceFlag) VALUES
    ('BusBookWash', '11', 'L050', '0'),
    ('todoAndConfirm', '12', 'L050', '0')
GO

INSERT INTO sfwLevelDecideUsers (FormID, LevelID, payCode, ReplaceFlag) VALUES ('BusBookWash', '12', 'L050', '0')
GO

INSERT INTO sfwLevelPassUsersDync (FormID, LevelID, FormPK, payCode) VALUES ('todoAndConfirm', '11', '115:913', 'L050')
GO

INSERT INTO sfwRecMain (FormID, FormPK, FormNumber, Descript, CurrentLevelID, WorkUserNo, WorkUserName, CreateUnitNo, CreateUserNo, CreateUserName, CreateDTime, FinishFlag, ExecFlag, ExecDate, ExecDTime, ExecUserNo, ExecUserName) VALUES
    ('BusBookWash', '115:901', 'L0901', '公務車預約 清單測試 1', '11', 1, '王小明', 10, 1, '王小明', '2026-10-01 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('BusBookWash', '115:902', 'L0902', '公務車預約 清單測試 2', '11', 1, '王小明', 10, 1, '王小明', '2026-10-02 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('BusBookWash', '115:903', 'L0903', '公務車預約 清單測試 3', '11', 1, '王小明', 10, 1, '王小明', '2026-10-03 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('BusBookWash', '115:904', 'L0904', '公務車預約 清單測試 4', '11', 1, '王小明', 10, 1, '王小明', '2026-10-04 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('BusBookWash', '115:905', 'L0905', '公務車預約 清單測試 5', '11', 1, '王小明', 10, 1, '王小明', '2026-10-05 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('BusBookWash', '115:906', 'L0906', '公務車預約 清單測試 6', '11', 1, '王小明', 10, 1, '王小明', '2026-10-06 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('BusBookWash', '115:907', 'L0907', '公務車預約 清單測試 7', '11', 1, '王小明', 10, 1, '王小明', '2026-10-07 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('BusBookWash', '115:908', 'L0908', '公務車預約 清單測試 8', '11', 1, '王小明', 10, 1, '王小明', '2026-10-08 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('BusBookWash', '115:909', 'L0909', '公務車預約 清單測試 9', '11', 1, '王小明', 10, 1, '王小明', '2026-10-09 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('BusBookWash', '115:910', 'L0910', '公務車預約 清單測試 10', '11', 1, '王小明', 10, 1, '王小明', '2026-10-10 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('BusBookWash', '115:911', 'L0911', '公務車預約 清單測試 11', '11', 1, '王小明', 10, 1, '王小明', '2026-10-11 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('BusBookWash', '115:912', 'L0912', '公務車預約 清單測試 12', '12', 50, '林測試', 10, 50, '林測試', '2026-10-12 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('todoAndConfirm', '115:913', 'L0913', '待辦確認 清單測試 13', '11', 1, '王小明', 10, 1, '王小明', '2026-10-13 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('todoAndConfirm', '115:914', 'L0914', '待辦確認 清單測試 14', '11', 1, '王小明', 10, 1, '王小明', '2026-10-14 09:00:00', '0', '0', NULL, NULL, NULL, NULL),
    ('BusBookWash', '115:915', 'L0915', '公務車預約 清單測試 15', '12', 50, '林測試', 10, 50, '林測試', '2026-09-15 09:00:00', '1', '1', '2026-09-17', '2026-09-17 15:00:00', 50, '林測試'),
    ('todoAndConfirm', '115:916', 'L0916', '待辦確認 清單測試 16', '12', 1, '王小明', 10, 1, '王小明', '2026-09-16 09:00:00', '1', '1', '2026-09-18', '2026-09-18 15:00:00', 3, '李美華')
GO

INSERT INTO sfwRecDtl (FormID, FormPK, LevelID, ActID, ActName, DispBtnText, PassFlag, PassDate, PassDTime, PassUserNo, PassUserName, PassMemo, LoginUserNo, LoginUserName, CreateDTime, ClientIP) VALUES
    ('BusBookWash', '115:912', '11', 'Approve', '同意', '同意', '1', '2026-10-12', '2026-10-12 10:00:00', 50, '林測試', '同意借車', 50, '林測試', '2026-10-12 10:00:00', '127.0.0.1'),
    ('BusBookWash', '115:915', '11', 'Approve', '同意', '同意', '1', '2026-09-16', '2026-09-16 10:00:00', 50, '林測試', '車輛可借', 50, '林測試', '2026-09-16 10:00:00', '127.0.0.1'),
    ('BusBookWash', '115:915', '12', 'DECIDE', '決行', '決行', '1', '2026-09-17', '2026-09-17 15:00:00', 50, '林測試', '准予借車', 50, '林測試', '2026-09-17 15:00:00', '127.0.0.1'),
    ('todoAndConfirm', '115:916', '11', 'Approve', '同意', '同意', '1', '2026-09-17', '2026-09-17 10:00:00', 1, '王小明', '已確認', 1, '王小明', '2026-09-17 10:00:00', '127.0.0.1'),
    ('todoAndConfirm', '115:916', '12', 'Approve', '同意', '同意', '1', '2026-09-18', '2026-09-18 15:00:00', 3, '李美華', '確認無誤', 3, '李美華', '2026-09-18 15:00:00', '127.0.0.1')
GO

INSERT INTO sfwRecDtlLog (FormID, FormPK, LevelID, SNo, ActID, ActName, DispBtnText, PassFlag, PassDate, PassDTime, PassUserNo, PassUserName, PassMemo, LoginUserNo, LoginUserName, CreateDTime, ClientIP)
SELECT FormID, FormPK, LevelID, (CASE LevelID WHEN '11' THEN 1 ELSE 2 END), ActID, ActName, DispBtnText, PassFlag, PassDate, PassDTime, PassUserNo, PassUserName, PassMemo, LoginUserNo, LoginUserName, CreateDTime, ClientIP
FROM sfwRecDtl WHERE FormPK LIKE '115:9__'
GO
