namespace Net.AfritXia.Data
{
    /// <summary>
    /// Factory for the SQLHelper objects
    /// </summary>
    public sealed class SQLHelperFactory
    {
        private SQLHelperFactory()
        { }

        /// <summary>
        /// Creates a new SQLHelper
        /// </summary>
        public static SQLHelper Create()
        {
            return new SQLHelper();
        }
    }
}
