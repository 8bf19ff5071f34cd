/*
 * Represents one row of the rsm_LWord table. The class attribute names the table, and each
 * property's attribute names a column identical to the property name. The properties only read or
 * write their private fields, with no validation.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.Common;
using Net.AfritXia.Data;
using Net.AfritXia.Data.Mapping;

namespace WebTest.TestProj
{
    // Summary:
    //     Express LWord entity description
    [DataTableAttribute(Name = "rsm_LWord")]
    public class LWordEntity
    {
        #region private member variables
        private int m_lwordUID;
        private string m_postUser;
        private DateTime m_postTime;
        private string m_textContent;
        private string m_clientIP;
        #endregion

        #region constructor functions
        /// <summary>
        /// The public parameterless constructor satisfies the new() constraint of
        /// CustomSQLHelper.CreateEntity&lt;T&gt;.
        /// </summary>
        public LWordEntity() { }

        /// <summary>
        /// Sets only the identifier; the strings stay null and PostTime stays DateTime.MinValue.
        /// </summary>
        public LWordEntity(int lwordUID)
        {
            this.LWordUID = lwordUID;
        }
        #endregion

        #region public properties

        [DataColumnAttribute(Name = "LWordUID")]
        public int LWordUID
        {
            set { this.m_lwordUID = value; }
            get { return this.m_lwordUID; }
        }

        [DataColumnAttribute(Name = "PostUser")]
        public string PostUser
        {
            set { this.m_postUser = value; }
            get { return this.m_postUser; }
        }

        [DataColumnAttribute(Name = "PostTime")]
        public DateTime PostTime
        {
            set { this.m_postTime = value; }
            get { return this.m_postTime; }
        }

        [DataColumnAttribute(Name = "TextContent")]
        public string TextContent
        {
            set { this.m_textContent = value; }
            get { return this.m_textContent; }
        }

        [DataColumnAttribute(Name = "ClientIP")]
        public string ClientIP
        {
            set { this.m_clientIP = value; }
            get { return this.m_clientIP; }
        }

        #endregion

        // Summary:
        //    Put the identifier from the DbDataReader into the entity.
        private void PutEntityProperties(LWordEntity entity, DbDataReader dr)
        {
            // Writes to the entity argument, not this instance, reading the column named ID; the
            // unboxing cast throws InvalidCastException when that value is DBNull or not an int.
            entity.LWordUID = (int)dr["ID"];
        }
    }
}
