/*
 * Gives static shortcuts for running SQL and for mapping rows to objects through one shared
 * SQLHelper created by SQLHelperFactory. In each Execute group, the shorter overloads fill in
 * whatever they omit (CommandType.Text, null parameters, or null connection and transaction) and
 * forward to the five-argument form. That form substitutes a new connection from ConnectionFactory
 * when none is passed, then hands everything to the shared helper. The entity methods switch off
 * the helper's debug information before mapping, and GetMinTime clamps dates to a fixed lower
 * bound.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using Net.AfritXia.Data;

namespace WebTest.TestProj
{
    internal class CustomSQLHelper
    {
        /// <summary>
        /// Private constructor: the class is used only through its static members.
        /// </summary>
        private CustomSQLHelper()
        { }

        #region  ExecuteNoneQuery() method group

        /// <summary>
        /// Every other ExecuteNoneQuery overload ends here; the return value is whatever the shared
        /// helper reports for the statement.
        /// </summary>
        public static int ExecuteNoneQuery(string cmdText, CommandType cmdType, SqlParameter[] dbParams, SqlConnection sqlConn, SqlTransaction sqlTran)
        {
            // A connection created here is never handed back to the caller, so only the shared
            // helper holds a reference to it.
            if (sqlConn == null)
                sqlConn = ConnectionFactory.CreateConnection();

            return g_sqlHelper.ExecuteNoneQuery(cmdText, cmdType, dbParams, sqlConn, sqlTran);
        }
        public static int ExecuteNoneQuery(string cmdText, SqlParameter[] dbParams, SqlConnection sqlConn, SqlTransaction sqlTran)
        {
            return ExecuteNoneQuery(cmdText, CommandType.Text, dbParams, sqlConn, sqlTran);
        }
        public static int ExecuteNoneQuery(string cmdText, SqlConnection sqlConn, SqlTransaction sqlTran)
        {
            return ExecuteNoneQuery(cmdText, CommandType.Text, null, sqlConn, sqlTran);
        }

        /// <summary>
        /// These overloads pass null for both connection and transaction, so each call gets its own
        /// newly created connection and no transaction.
        /// </summary>
        public static int ExecuteNoneQuery(string cmdText, CommandType cmdType, SqlParameter[] dbParams)
        {
            return ExecuteNoneQuery(cmdText, cmdType, dbParams, null, null);
        }
        public static int ExecuteNoneQuery(string cmdText, SqlParameter[] dbParams)
        {
            return ExecuteNoneQuery(cmdText, CommandType.Text, dbParams, null, null);
        }
        public static int ExecuteNoneQuery(string cmdText)
        {
            return ExecuteNoneQuery(cmdText, CommandType.Text, null, null, null);
        }

        #endregion

        #region  ExecuteReader() method group

        public static SqlDataReader ExecuteReader(string cmdText, CommandType cmdType, SqlParameter[] dbParams, SqlConnection sqlConn, SqlTransaction sqlTran)
        {
            if (sqlConn == null)
                sqlConn = ConnectionFactory.CreateConnection();

            // The as cast yields null instead of throwing when the helper's reader is not a
            // SqlDataReader. Reading the rows and disposing the reader are left to the caller, as
            // the using block in the test does.
            return g_sqlHelper.ExecuteReader(cmdText, cmdType, dbParams, sqlConn, sqlTran) as SqlDataReader;
        }
        public static SqlDataReader ExecuteReader(string cmdText, SqlParameter[] dbParams, SqlConnection sqlConn, SqlTransaction sqlTran)
        {
            return ExecuteReader(cmdText, CommandType.Text, dbParams, sqlConn, sqlTran);
        }
        public static SqlDataReader ExecuteReader(string cmdText, SqlConnection sqlConn, SqlTransaction sqlTran)
        {
            return ExecuteReader(cmdText, CommandType.Text, null, sqlConn, sqlTran);
        }

        public static SqlDataReader ExecuteReader(string cmdText, CommandType cmdType, SqlParameter[] dbParams)
        {
            return ExecuteReader(cmdText, cmdType, dbParams, null, null);
        }
        public static SqlDataReader ExecuteReader(string cmdText, SqlParameter[] dbParams)
        {
            return ExecuteReader(cmdText, CommandType.Text, dbParams, null, null);
        }
        public static SqlDataReader ExecuteReader(string cmdText)
        {
            return ExecuteReader(cmdText, CommandType.Text, null, null, null);
        }

        #endregion

        #region  ExecuteScalar() method group

        /// <summary>
        /// Same connection fallback as the other groups; the object result is passed through
        /// unconverted, so callers cast it themselves.
        /// </summary>
        public static object ExecuteScalar(string cmdText, CommandType cmdType, SqlParameter[] dbParams, SqlConnection sqlConn, SqlTransaction sqlTran)
        {
            if (sqlConn == null)
                sqlConn = ConnectionFactory.CreateConnection();

            return g_sqlHelper.ExecuteScalar(cmdText, cmdType, dbParams, sqlConn, sqlTran);
        }
        public static object ExecuteScalar(string cmdText, SqlParameter[] dbParams, SqlConnection sqlConn, SqlTransaction sqlTran)
        {
            return ExecuteScalar(cmdText, CommandType.Text, dbParams, sqlConn, sqlTran);
        }
        public static object ExecuteScalar(string cmdText, SqlConnection sqlConn, SqlTransaction sqlTran)
        {
            return ExecuteScalar(cmdText, CommandType.Text, null, sqlConn, sqlTran);
        }

        public static object ExecuteScalar(string cmdText, CommandType cmdType, SqlParameter[] dbParams)
        {
            return ExecuteScalar(cmdText, cmdType, dbParams, null, null);
        }
        public static object ExecuteScalar(string cmdText, SqlParameter[] dbParams)
        {
            return ExecuteScalar(cmdText, CommandType.Text, dbParams, null, null);
        }
        public static object ExecuteScalar(string cmdText)
        {
            return ExecuteScalar(cmdText, CommandType.Text, null, null, null);
        }

        #endregion

        #region  CreateEntity<T>(), PutEntityProperties<T>() method group

        public static T CreateEntity<T>(SqlDataReader dr) where T : class, new()
        {
            // The flag lives on the static helper shared by every method here, so it also stays
            // false for all later calls, including the Execute groups.
            g_sqlHelper.IncludeDebugInformation = false;
            return g_sqlHelper.CreateEntity<T>(dr);
        }

        public static void PutEntityProperties<T>(T obj, SqlDataReader dr) where T : class
        {
            // Same flag reset as CreateEntity; the values are written into the existing obj
            // instead of into a new instance.
            g_sqlHelper.IncludeDebugInformation = false;
            g_sqlHelper.PutEntityProperties<T>(obj, dr);
        }
        #endregion

        #region Data converter functions

        static readonly DateTime g_minTime = new DateTime(1981, 11, 11, 11, 15, 22);
        /// <summary>
        /// Returns t when it is later than the bound, otherwise the bound. Example:
        /// default(DateTime), which is DateTime.MinValue, comes back as the bound, and a value
        /// equal to the bound also returns the bound.
        /// </summary>
        public static DateTime GetMinTime(DateTime t)
        {
            if (t > g_minTime)
                return t;
            else
                return g_minTime;
        }
        #endregion


        // Summary:
        //    Common data access object.
        private static SQLHelper
            g_sqlHelper = SQLHelperFactory.Create();

    }
}
