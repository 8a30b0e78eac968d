/*
 * Checks the SysModule rules on level navigation, log serials and the payable right against rows
 * that each test inserts under form BLTest and users 90001 and 90002, plus a path rule that needs
 * no database. Exec binds its values positionally as @p0, @p1 and so on. CleanUp deletes every row
 * under those keys, and it runs both before a test and in its finally block, so the test starts
 * from nothing and leaves nothing even when an assertion fails.
 */
using SignFlow.BusinessLayer.Module;
using TM.Controller;
using Xunit;

namespace SignFlow.Tests
{
    /// <summary>
    /// Rules of the business layer: level navigation, the log serial, relative paths and the payable
    /// right. The database tests add rows under keys of their own (form BLTest, users 9xxxx) and
    /// remove them again (the tests run one at a time, so no other test sees those rows).
    /// </summary>
    public class BusinessLayerTests
    {
        private const string Form = "BLTest";

        private static void Exec(string sql, params object[] values)
        {
            DBParam param = new DBParam();
            for (int i = 0; i < values.Length; i++)
            {
                param.Add("@p" + i, values[i]);
            }
            CtrlDB.ExecNonQuery(sql, param);
        }

        private static void CleanUp()
        {
            Exec("DELETE FROM sfwLevel WHERE FormID = @p0", Form);
            Exec("DELETE FROM sfwRecMain WHERE FormID = @p0", Form);
            Exec("DELETE FROM sfwRecDtlLog WHERE FormID = @p0", Form);
            Exec("DELETE FROM sfwPayableUsers WHERE FormID = @p0", Form);
            Exec("DELETE FROM sysBaseUser WHERE PK_usrNo IN (90001, 90002)");
        }

        [Fact]
        public void LevelNavigationStopsAtTheEndsOfTheFlow()
        {
            // Cleaning first as well removes rows that an aborted earlier run left behind.
            CleanUp();
            try
            {
                // Levels are inserted out of order, so the assertions below only pass if first,
                // last, next and previous follow the level IDs rather than the order of insertion.
                foreach (string level in new[] { "3", "1", "2" })
                {
                    Exec("INSERT INTO sfwLevel (FormID, LevelID, LevelName) VALUES (@p0, @p1, @p1)", Form, level);
                }
                // Record A stands at level 2 and record B at the last level 3, which is the
                // difference the last-level check has to tell.
                Exec("INSERT INTO sfwRecMain (FormID, FormPK, CurrentLevelID) VALUES (@p0, 'A', '2')", Form);
                Exec("INSERT INTO sfwRecMain (FormID, FormPK, CurrentLevelID) VALUES (@p0, 'B', '3')", Form);

                Assert.Equal("1", SysModule.GetFirstLevelID(Form));
                Assert.Equal("3", SysModule.GetLastLevelID(Form));
                Assert.Equal("3", SysModule.GetNextLevelID(Form, "2"));
                // Past either end of the flow the navigation gives an empty string, not null.
                Assert.Equal("", SysModule.GetNextLevelID(Form, "3"));
                Assert.Equal("1", SysModule.GetPreviousLevelID(Form, "2"));
                Assert.Equal("", SysModule.GetPreviousLevelID(Form, "1"));
                Assert.False(SysModule.GetIsEqualToLastLevelID(Form, "A"));
                Assert.True(SysModule.GetIsEqualToLastLevelID(Form, "B"));
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void LogSerialIsTheNextFreeOneOfTheRecord()
        {
            CleanUp();
            try
            {
                // With no log rows the serial starts at 1; after serials 1 and 2 for record A it
                // is 3, and the 7 of record B does not count, so the maximum is taken per record.
                Assert.Equal((short)1, SysModule.GetMAXLogSerialNo(Form, "A"));
                Exec("INSERT INTO sfwRecDtlLog (FormID, FormPK, LevelID, SNo) VALUES (@p0, 'A', '1', 1)", Form);
                Exec("INSERT INTO sfwRecDtlLog (FormID, FormPK, LevelID, SNo) VALUES (@p0, 'A', '2', 2)", Form);
                Exec("INSERT INTO sfwRecDtlLog (FormID, FormPK, LevelID, SNo) VALUES (@p0, 'B', '1', 7)", Form);
                Assert.Equal((short)3, SysModule.GetMAXLogSerialNo(Form, "A"));
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void PayableRightGoesToPayableUsersAndHandlers()
        {
            CleanUp();
            try
            {
                // BL901 has the right directly through sfwPayableUsers, BL902 only because user
                // 90001 with that pay code is the WorkUserNo of a BLTest record, and BL903 is a
                // user of the same year who handles nothing, so it has none.
                Exec("INSERT INTO sfwPayableUsers (FormID, payCode) VALUES (@p0, 'BL901')", Form);
                Exec("INSERT INTO sysBaseUser (PK_usrNo, payCode, usrYear) VALUES (90001, 'BL902', 115)");
                Exec("INSERT INTO sysBaseUser (PK_usrNo, payCode, usrYear) VALUES (90002, 'BL903', 115)");
                Exec("INSERT INTO sfwRecMain (FormID, FormPK, CurrentLevelID, WorkUserNo) VALUES (@p0, 'A', '1', 90001)", Form);

                Assert.True(SysModule.VerifyHasPayableRight("BL901"));
                Assert.True(SysModule.VerifyHasPayableRight("BL902"));
                Assert.False(SysModule.VerifyHasPayableRight("BL903"));
            }
            finally
            {
                CleanUp();
            }
        }

        [Theory]
        [InlineData("/site/UI.SignFlow.Web/Action/default.aspx", "/site/UI.SignFlow.Web/Procs/SyncApply/Default.aspx", "../Procs/SyncApply/Default.aspx")]
        [InlineData("/site/UI.SignFlow.Web/Action/default.aspx", "/site/UI.BasicData.Web.Extend/ControlPlan/Default.aspx", "../../UI.BasicData.Web.Extend/ControlPlan/Default.aspx")]
        public void RelativePathLeadsFromOnePageToTheOther(string from, string to, string expected)
        {
            // Both cases start from a page in Action under /site/UI.SignFlow.Web: a target in the
            // same application climbs one folder (../Procs/...), and a target in another
            // application climbs two to the shared /site/ (../../UI.BasicData.Web.Extend/...),
            // keeping the file name as given.
            Assert.Equal(expected, SysModule.GetRelativePath(from, to));
        }
    }
}
