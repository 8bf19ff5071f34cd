using System;

namespace Net.AfritXia.Data.Mapping
{
    /// <summary>
    /// Names the database table that an entity class stands for.
    /// </summary>
    public sealed class DataTableAttribute : Attribute
    {
        private string m_name;

        public string Name
        {
            set { this.m_name = value; }
            get { return this.m_name; }
        }
    }
}
