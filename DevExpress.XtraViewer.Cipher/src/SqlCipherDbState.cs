/*
 * Results of checking a database file against a given password.
 */
namespace DevExpress.XtraViewer.Cipher
{
    public enum SqlCipherDbState
    {
        PlainDatabase,
        EncryptedWithPassword,
        CannotOpen
    }
}
