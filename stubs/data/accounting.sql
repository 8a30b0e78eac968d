-- 替代資料：代替會計系統的資料表（act*）。鍵值與 stubs/data/forms.sql 的單據 FormPK 對應：
-- 請示 acmYear:acmNo、核銷 acmYear:acmNo:acpPayYear:acpPayNo、應付帳款 acmYear:acmNo:acpPayYear:0:acpPayNoPrv。

-- 已完成簽核的請示單已同步過（acmPassFlag 1）；115:7 為國外差旅（Trl2）。
INSERT INTO actMain (acmYear, acmNo, acmKidNum, acmPassFlag, acmPassDate, acmPassDTime, acmPassUser, acmReadyFlag) VALUES
    (115, 1, 'Pay', NULL, NULL, NULL, NULL, NULL),
    (115, 2, 'Pay', NULL, NULL, NULL, NULL, NULL),
    (115, 3, 'Adv', NULL, NULL, NULL, NULL, NULL),
    (115, 4, 'Trl1', NULL, NULL, NULL, NULL, NULL),
    (115, 5, 'Pay', '1', '2026-11-12', '2026-11-12 16:00:00', '李美華', '1'),
    (115, 6, 'Trl1', '1', '2026-11-13', '2026-11-13 16:00:00', '李美華', '1'),
    (115, 7, 'Trl2', '1', '2026-11-14', '2026-11-14 16:00:00', '李美華', '1'),
    (115, 8, 'Pay', '1', '2026-11-03', '2026-11-03 16:00:00', '李美華', '1'),
    (115, 9, 'Pay', '1', '2026-11-04', '2026-11-04 16:00:00', '李美華', '1'),
    (115, 10, 'Pay', '1', '2026-11-01', '2026-11-01 16:00:00', '李美華', '1'),
    (115, 11, 'Pay', '1', '2026-11-05', '2026-11-05 16:00:00', '李美華', '1'),
    (115, 13, 'Trl2', '1', '2026-11-06', '2026-11-06 16:00:00', '李美華', '1')
GO

INSERT INTO actMainTrl (acmYear, acmNo, acmTrlNo) VALUES
    (115, 6, 'T1150006'),
    (115, 7, 'T1150007'),
    (115, 13, 'T1150013')
GO

-- 115:10:115:1 為出納結報（預支），115:11:115:2 為應付帳款 115:11:115:0:1 的付款。
INSERT INTO actPay (acmYear, acmNo, acpPayYear, acpPayNo, acpPayNoPrv, acpAutoPrePayFlag, acpPassFlag, acpPassDate, acpPassDTime, acpPassUser, acpReadyFlag) VALUES
    (115, 10, 115, 1, 0, '1', NULL, NULL, NULL, NULL, NULL),
    (115, 11, 115, 2, 1, '0', NULL, NULL, NULL, NULL, NULL)
GO

INSERT INTO actPay1 (acmYear, acmNo, acpPayYear, acpPayNoPrv, acpPassFlag, acpPassDate, acpPassDTime, acpPassUser) VALUES
    (115, 11, 115, 1, NULL, NULL, NULL, NULL)
GO

-- 尚未報支的核銷資料（acvPrePayFlag 0）：115:6 不能確認核銷，115:9 不能報支；
-- 115:7 已預支（1），不能退回。
INSERT INTO actPayVisa (acmYear, acmNo, acvPrePayFlag) VALUES
    (115, 6, '0'),
    (115, 7, '1'),
    (115, 9, '0')
GO

INSERT INTO actPayVisa1 (acmYear, acmNo, acpPayYear, acpPayNo, acvPrePayFlag) VALUES
    (115, 9, 115, 1, '0')
GO

-- 115:13 已有核銷紀錄，待報支清單中不能退上一關。
INSERT INTO actVisa1 (acmYear, acmNo) VALUES
    (115, 13)
GO
