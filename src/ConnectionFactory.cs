/*
 * Builds SQL Server connections from one named connection string in the application configuration.
 */
using System.Data.SqlClient;
using System.Configuration;

namespace WebTest.TestProj
{
    /// <summary>
    /// 用来创建数据库连接的工厂类
    /// </summary>
    public sealed class ConnectionFactory
    {
        private ConnectionFactory()
        { }

        /// <summary>
        /// 创建数据库连接
        /// </summary>
        /// <returns>SqlConnection对象</returns>
        public static SqlConnection CreateConnection()
        {
            // Returns a new, unopened connection on each call; if the named entry is missing, the
            // indexer returns null and this line throws NullReferenceException.
            return new SqlConnection(ConfigurationManager.ConnectionStrings["Com.Meltatix.RSM.DBConnection(MSSQLServer2000)"].ConnectionString);
        }
    }

}
