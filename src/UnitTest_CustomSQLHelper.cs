/*
 * Runs CustomSQLHelper against the wtest_LWord table on a database reached once per assembly run,
 * and each test asserts through the helper's own calls what it returns or leaves behind. The
 * private Insert, Count and Select wrappers build the parameterized statements that the tests
 * share. Every test writes rows under its own block of LWordUID values (101-102, 201, 301, 401),
 * so the shared table holds every test's rows and Count ranges still see only their own.
 * Connection state is checked only in Connections_OpenStaysOpen_ClosedIsClosedAgain, which needs
 * no table rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Stubs.SqlServer;

namespace WebTest.TestProj
{
    /// <summary>
    ///Tests of CustomSQLHelper on wtest_LWord; each test keeps to its own keys
    ///</summary>
    [TestClass()]
    public class UnitTest_CustomSQLHelper
    {
        /// <summary>
        /// Every inserted row gets this post time, and CreateEntity_ReadsEveryMappedColumn expects
        /// it back unchanged.
        /// </summary>
        static readonly DateTime g_postTime = new DateTime(2026, 12, 14, 10, 30, 15);

        [AssemblyInitialize()]
        public static void StartDatabase(TestContext context)
        {
            // MSTest runs this once before any test in the assembly, so the listener must be up
            // before the setup script below is sent through the helper.
            new SqlServerStub(1433).Start();
            CustomSQLHelper.ExecuteNoneQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "wtest_LWord.sql")));
        }

        private static int Insert(int uid, string clientIP, SqlConnection sqlConn, SqlTransaction sqlTran)
        {
            // The cast to object lets ?? pick between a string and DBNull, and a null IP must
            // become DBNull.Value because ADO.NET does not send a parameter whose Value is null.
            return CustomSQLHelper.ExecuteNoneQuery("insert into wtest_LWord values (@UID, @User, @Time, @Text, @IP)", new SqlParameter[] {
                new SqlParameter("@UID", uid), new SqlParameter("@User", "user" + uid), new SqlParameter("@Time", g_postTime),
                new SqlParameter("@Text", "text" + uid), new SqlParameter("@IP", (object)clientIP ?? DBNull.Value) }, sqlConn, sqlTran);
        }

        /// <summary>
        /// The result comes back as the raw scalar, so comparing it with an int literal passes only
        /// if count(*) arrives as a boxed int.
        /// </summary>
        private static object Count(int from, int to)
        {
            return CustomSQLHelper.ExecuteScalar("select count(*) from wtest_LWord where LWordUID between @From and @To",
                new SqlParameter[] { new SqlParameter("@From", from), new SqlParameter("@To", to) });
        }

        private static SqlDataReader Select(string columns, int uid)
        {
            SqlDataReader dr = CustomSQLHelper.ExecuteReader("select " + columns + " from wtest_LWord where LWordUID = @UID", new SqlParameter[] { new SqlParameter("@UID", uid) });
            // Positions the reader on the one expected row before the caller maps it, and fails
            // the test if the UID was not inserted; the caller owns and disposes the reader.
            Assert.IsTrue(dr.Read());
            return dr;
        }

        [TestMethod()]
        public void ExecuteNoneQuery_InsertsRows_ExecuteScalarCountsThem()
        {
            // Null connection and transaction make the helper run the statement on its own terms,
            // and the test expects it to report one affected row per insert.
            Assert.AreEqual(1, Insert(101, "ip", null, null));
            Assert.AreEqual(1, Insert(102, "ip", null, null));
            Assert.AreEqual(2, Count(101, 102));
        }

        [TestMethod()]
        public void CreateEntity_ReadsEveryMappedColumn()
        {
            Insert(201, null, null, null);

            using (SqlDataReader dr = Select("*", 201))
            {
                LWordEntity entity = CustomSQLHelper.CreateEntity<LWordEntity>(dr);
                Assert.AreEqual(201, entity.LWordUID);
                Assert.AreEqual("user201", entity.PostUser);
                Assert.AreEqual(g_postTime, entity.PostTime);
                Assert.AreEqual("text201", entity.TextContent);
                // The row was inserted with a null IP, so the entity must map DBNull back to null.
                Assert.IsNull(entity.ClientIP);
            }
        }

        [TestMethod()]
        public void PutEntityProperties_PutsOnlyTheSelectedColumns()
        {
            Insert(301, "ip", null, null);
            LWordEntity entity = new LWordEntity(301);
            entity.TextContent = "kept";

            // The lowercase alias checks that columns are matched to properties regardless of
            // case, and TextContent is not selected, so its "kept" value must survive.
            using (SqlDataReader dr = Select("PostUser as postuser, ClientIP", 301))
                CustomSQLHelper.PutEntityProperties<LWordEntity>(entity, dr);

            Assert.AreEqual("user301", entity.PostUser);
            Assert.AreEqual("ip", entity.ClientIP);
            Assert.AreEqual("kept", entity.TextContent);
        }

        [TestMethod()]
        public void Transaction_RollbackDropsTheRow_CommitKeepsIt()
        {
            using (SqlConnection sqlConn = ConnectionFactory.CreateConnection())
            {
                sqlConn.Open();
                using (SqlTransaction sqlTran = sqlConn.BeginTransaction())
                {
                    Insert(401, null, sqlConn, sqlTran);
                    // Count uses its own connection, so it sees only what this transaction has
                    // committed: 0 after the rollback, 1 after the commit.
                    sqlTran.Rollback();
                }
                Assert.AreEqual(0, Count(401, 401));

                using (SqlTransaction sqlTran = sqlConn.BeginTransaction())
                {
                    Insert(401, null, sqlConn, sqlTran);
                    sqlTran.Commit();
                }
                Assert.AreEqual(1, Count(401, 401));
            }
        }

        [TestMethod()]
        public void Connections_OpenStaysOpen_ClosedIsClosedAgain()
        {
            using (SqlConnection sqlConn = ConnectionFactory.CreateConnection())
            {
                CustomSQLHelper.ExecuteScalar("select 1", sqlConn, null);
                // The connection was closed when passed in, so the helper is expected to close it
                // again after the call.
                Assert.AreEqual(ConnectionState.Closed, sqlConn.State);

                // Even when the statement fails, the helper is expected to leave a closed
                // connection closed.
                Assert.ThrowsExactly<SqlException>(() => CustomSQLHelper.ExecuteNoneQuery("insert into wtest_Missing values (1)", sqlConn, null));
                Assert.AreEqual(ConnectionState.Closed, sqlConn.State);

                SqlDataReader dr = CustomSQLHelper.ExecuteReader("select * from wtest_LWord", sqlConn, null);
                // A reader needs its connection open until it is read, so it stays open and closes
                // only when the reader is closed.
                Assert.AreEqual(ConnectionState.Open, sqlConn.State);
                dr.Close();
                Assert.AreEqual(ConnectionState.Closed, sqlConn.State);

                sqlConn.Open();
                CustomSQLHelper.ExecuteScalar("select 1", sqlConn, null);
                // A connection the caller opened must stay open after the helper is done with it.
                Assert.AreEqual(ConnectionState.Open, sqlConn.State);
            }
        }

        [TestMethod()]
        public void GetMinTime_RaisesTimesUpToTheFloor()
        {
            // Times up to and including the floor come back as the floor, and later times, such as
            // one second past it, come back unchanged.
            DateTime floor = new DateTime(1981, 11, 11, 11, 15, 22);
            Assert.AreEqual(floor, CustomSQLHelper.GetMinTime(DateTime.MinValue));
            Assert.AreEqual(floor, CustomSQLHelper.GetMinTime(floor));
            Assert.AreEqual(floor.AddSeconds(1), CustomSQLHelper.GetMinTime(floor.AddSeconds(1)));
        }
    }
}
