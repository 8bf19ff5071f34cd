using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace WebTest.TestProj
{
    /// <summary>
    ///This is a test class for creating LWordEntity objects
    ///from a data reader
    ///</summary>
    [TestClass()]
    public class UnitTest_Putter
    {
        private TestContext m_testContextInstance;

        /// <summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return m_testContextInstance;
            }
            set
            {
                m_testContextInstance = value;
            }
        }

        /// <summary>
        ///A test for CreateEntity<T>
        ///</summary>
        [TestMethod()]
        public void TestMethod1()
        {
            // Collects every mapped row, so the count reported below equals the rows read.
            IList<LWordEntity> entityList = new List<LWordEntity>();

            //-- Create command string
            string strSQL = "select top 1104 * from wtest_LWord";

            //-- Execute
            using (SqlDataReader dr = CustomSQLHelper.ExecuteReader(strSQL))
            {
                LWordEntity loEntity;
                // The reader comes from the no-connection overload, so it runs on a connection
                // created inside CustomSQLHelper. The using block disposes only the reader.
                while (dr.Read())
                {
                    // Builds a new entity for each row. Columns are matched through the attributes
                    // on LWordEntity.
                    loEntity = CustomSQLHelper.CreateEntity<LWordEntity>(dr);
                    entityList.Add(loEntity);
                }
            }   //-- using

            // Only writes the count to the test output. No assertion is made, so the test passes
            // on zero rows too.
            this.TestContext.WriteLine("Count = {0}", entityList.Count);
        }
    }
}
