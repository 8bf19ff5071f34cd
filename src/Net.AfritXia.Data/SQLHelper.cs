/*
 * Wraps ADO.NET command execution and maps reader rows onto objects by reflection. The three
 * public execute methods share one generic helper that builds the command and takes a delegate
 * choosing which DbCommand call to make. When the helper opened the connection itself, the reader
 * from ExecuteReader carries CommandBehavior.CloseConnection. CreateEntity makes a new object and
 * passes it to PutEntityProperties, which reads only the reader's current row, so the caller
 * positions the reader with Read first.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Reflection;
using Net.AfritXia.Data.Mapping;

namespace Net.AfritXia.Data
{
    /// <summary>
    /// Runs commands on a given connection and puts reader rows into entities. A connection that
    /// comes in closed is closed again when the call ends, or when its reader is closed.
    /// </summary>
    public class SQLHelper
    {
        private bool m_includeDebugInformation;

        /// <summary>
        /// When true, PutEntityProperties traces each column it puts.
        /// </summary>
        public bool IncludeDebugInformation
        {
            set { this.m_includeDebugInformation = value; }
            get { return this.m_includeDebugInformation; }
        }

        #region  Execute methods

        public int ExecuteNoneQuery(string cmdText, CommandType cmdType, DbParameter[] dbParams, DbConnection dbConn, DbTransaction dbTran)
        {
            return Execute(cmdText, cmdType, dbParams, dbConn, dbTran, (cmd, behavior) => cmd.ExecuteNonQuery());
        }

        public DbDataReader ExecuteReader(string cmdText, CommandType cmdType, DbParameter[] dbParams, DbConnection dbConn, DbTransaction dbTran)
        {
            return Execute(cmdText, cmdType, dbParams, dbConn, dbTran, (cmd, behavior) => cmd.ExecuteReader(behavior));
        }

        public object ExecuteScalar(string cmdText, CommandType cmdType, DbParameter[] dbParams, DbConnection dbConn, DbTransaction dbTran)
        {
            return Execute(cmdText, cmdType, dbParams, dbConn, dbTran, (cmd, behavior) => cmd.ExecuteScalar());
        }

        private static T Execute<T>(string cmdText, CommandType cmdType, DbParameter[] dbParams, DbConnection dbConn, DbTransaction dbTran, Func<DbCommand, CommandBehavior, T> run)
        {
            // Only a connection whose state is exactly Closed is opened here and closed later; a
            // connection in any other state is used as found and left to the caller.
            bool opened = dbConn.State == ConnectionState.Closed;
            T result = default(T);

            if (opened)
                dbConn.Open();

            try
            {
                DbCommand cmd = dbConn.CreateCommand();
                cmd.CommandText = cmdText;
                cmd.CommandType = cmdType;
                cmd.Transaction = dbTran;

                if (dbParams != null)
                    cmd.Parameters.AddRange(dbParams);

                // The result is stored before returning so the finally block can tell whether a
                // reader came back; for example, ExecuteReader on a closed connection returns a
                // reader whose Close also closes dbConn.
                return result = run(cmd, opened ? CommandBehavior.CloseConnection : CommandBehavior.Default);
            }
            finally
            {
                // If run throws, result is still the default, so the connection is closed even for
                // ExecuteReader.
                if (opened && !(result is DbDataReader))
                    dbConn.Close();
            }
        }

        #endregion

        #region  CreateEntity<T>(), PutEntityProperties<T>() methods

        public T CreateEntity<T>(DbDataReader dr) where T : class, new()
        {
            T obj = new T();
            this.PutEntityProperties<T>(obj, dr);
            return obj;
        }

        /// <summary>
        /// Puts each column of the row into the property whose DataColumnAttribute names it,
        /// ignoring case; a missing column or a DBNull leaves the property as it is.
        /// </summary>
        public void PutEntityProperties<T>(T obj, DbDataReader dr) where T : class
        {
            // Only public properties of T are considered.
            foreach (PropertyInfo prop in typeof(T).GetProperties())
            {
                DataColumnAttribute column = (DataColumnAttribute)Attribute.GetCustomAttribute(prop, typeof(DataColumnAttribute));

                if (column == null)
                    continue;

                for (int i = 0; i < dr.FieldCount; i++)
                {
                    // A property tagged with the name user_id takes a column named USER_ID; if two
                    // columns differ only in case, the first one wins because of the break.
                    if (!string.Equals(dr.GetName(i), column.Name, StringComparison.OrdinalIgnoreCase) || dr.IsDBNull(i))
                        continue;

                    object value = dr.GetValue(i);

                    if (this.IncludeDebugInformation)
                        Trace.WriteLine(string.Format("{0} -> {1}.{2} = {3}", column.Name, typeof(T).Name, prop.Name, value));

                    // The value is assigned without conversion, so the property's type must accept
                    // the type the provider returns, or SetValue throws.
                    prop.SetValue(obj, value, null);
                    break;
                }
            }
        }

        #endregion
    }
}
