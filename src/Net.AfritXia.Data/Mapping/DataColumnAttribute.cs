using System;

namespace Net.AfritXia.Data.Mapping
{
    /// <summary>
    /// Names the column whose value SQLHelper.PutEntityProperties puts into the property.
    /// </summary>
    public sealed class DataColumnAttribute : Attribute
    {
        private string m_name;

        public string Name
        {
            set { this.m_name = value; }
            get { return this.m_name; }
        }
    }
}
