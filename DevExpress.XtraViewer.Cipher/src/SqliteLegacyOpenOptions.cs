namespace DevExpress.XtraViewer.Cipher
{
    public class SqliteLegacyOpenOptions
    {
        /// <summary>
        /// ConnectionString gốc hoặc path file DB.
        /// Ví dụ:
        /// SQLiteClearTextConnectionString  = Data Source=D:\db\SQLiteClearText.sqlite;
        /// SQLiteSeeConnectionString        = Data Source=D:\db\SQLiteSee.sqlite;
        /// </summary>
        public string SourceDbPath { get; set; }

        /// <summary>
        /// The surrounding code contains no reader of these options.
        /// </summary>
        public bool IsEncryptedBySee { get; set; }

        public string License { get; set; }

        public string Password { get; set; }
    }
}
