/*
 * Tests the encrypted database layer against real files in a fresh temporary directory. They cover
 * opening with the right or wrong key, parameterised queries and transactions, attaching other
 * files, schema helpers in main and attached schemas, key changes, state checks, in-place
 * encryption, export in both directions, column syncing between schemas, and the embedded SQL
 * scripts. Each test class instance gets its own directory, which Dispose removes along with
 * everything the tests wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.Data.SqlResources;
using DevExpress.XtraViewer.Cipher;
using Microsoft.Data.Sqlite;
using Xunit;

public class SqlCipherTests : IDisposable
{
    /// <summary>
    /// The single quote in the password is carried through every open, attach and key change below.
    /// </summary>
    private const string Password = "p'ss";
    /// <summary>
    /// A new GUID per test instance keeps files from different tests apart.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "cipher-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Deletes recursively, so subdirectories such as "sub" and "out" go too.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    private string NewPath(string name) => Path.Combine(_dir, name);

    private string CreateEncrypted(string name, string password = Password)
    {
        var path = NewPath(name);
        // Creates the file and, as the "sub" path in the first test shows, its missing
        // directories.
        using (var db = SqlCipherDb.CreateOrOpen(path, password))
            db.Execute("CREATE TABLE T (Id INTEGER PRIMARY KEY, Name TEXT); INSERT INTO T (Name) VALUES ('a'), ('b');");
        return path;
    }

    /// <summary>
    /// An empty password leaves the file plain.
    /// </summary>
    private string CreatePlain(string name)
    {
        var path = CreateEncrypted(name, "");
        // An empty key makes CreateOrOpen write an ordinary SQLite file.
        Assert.True(IsPlainFile(path));
        return path;
    }

    /// <summary>
    /// A plain SQLite file starts with the 15-byte ASCII header "SQLite format 3". An encrypted
    /// file does not, so the comparison tells the two apart. A file shorter than 15 bytes makes
    /// GetString throw.
    /// </summary>
    private static bool IsPlainFile(string path) =>
        Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 15) == "SQLite format 3";

    [Fact]
    public void OpenAndCreateOrOpenEncryptTheFileAndCheckThePassword()
    {
        var path = CreateEncrypted(Path.Combine("sub", "a.db"));

        Assert.False(IsPlainFile(path));
        using (var db = SqlCipherDb.Open(path, Password))
            Assert.Equal(2, db.ExecuteScalar<int>("SELECT count(*) FROM T;"));
        // A wrong key fails when the file is opened, not on the first query.
        Assert.ThrowsAny<SqliteException>(() => SqlCipherDb.Open(path, "wrong"));
        // A blank path is refused before any file is touched.
        Assert.Throws<ArgumentException>(() => SqlCipherDb.Open(" ", Password));
    }

    [Fact]
    public void QueriesTakeParametersAndTransactionsCommitOrRollBack()
    {
        var path = CreateEncrypted("q.db");
        using (var session = SqlCipherWorkSession.Open(path, Password))
        {
            session.ExecuteInTransaction((db, tx) =>
                db.Execute("INSERT INTO T (Name) VALUES (@Name);", new { Name = "c" }, tx));
            // The exception rolls back the insert of "d" and is rethrown to the caller. The query
            // for "d" below therefore finds nothing.
            Assert.Throws<InvalidOperationException>(() => session.ExecuteInTransaction((db, tx) =>
            {
                db.Execute("INSERT INTO T (Name) VALUES (@Name);", new { Name = "d" }, tx);
                throw new InvalidOperationException();
            }));

            var db2 = session.Db;
            Assert.Equal(new[] { "a", "b", "c" }, db2.Query<string>("SELECT Name FROM T ORDER BY Id;"));
            Assert.Equal("b", db2.QueryFirstOrDefault<string>("SELECT Name FROM T WHERE Id = @Id;", new { Id = 2 }));
            Assert.Null(db2.QuerySingleOrDefault<string>("SELECT Name FROM T WHERE Name = @Name;", new { Name = "d" }));
            // ExecuteInTransaction passes back the delegate's result, here 3 rows: a, b and c.
            Assert.Equal(3, session.ExecuteInTransaction((db, tx) => db.ExecuteScalar<int>("SELECT count(*) FROM T;", null, tx)));
        }
    }

    [Fact]
    public void AttachesEncryptedAndPlainFilesAndRefusesABadAlias()
    {
        var other = CreateEncrypted("other.db", "other");
        var second = CreateEncrypted("second.db");

        using (var session = SqlCipherWorkSession.Open(CreateEncrypted("main.db"), Password))
        {
            // Each file is attached with its own key. The null entry is skipped without an error.
            session.AttachMany(new[]
            {
                new SqlCipherAttachInfo { DbPath = other, Alias = "enc", Password = "other" },
                null,
                new SqlCipherAttachInfo { DbPath = second, Alias = "second", Password = Password }
            });
            // Each attached T holds two rows, so 2 + 2 = 4.
            Assert.Equal(4, session.ExecuteScalar<int>("SELECT (SELECT count(*) FROM enc.T) + (SELECT count(*) FROM second.T);"));

            session.Db.Detach("enc");
            // After Detach the alias no longer resolves.
            Assert.Throws<SqliteException>(() => session.Execute("SELECT count(*) FROM enc.T;"));
            // An alias with a hyphen is refused with ArgumentException, before SQLite sees it.
            Assert.Throws<ArgumentException>(() => session.Attach(other, "a-b", "other"));
        }

        // A file attached without a password opens with the main connection's key: none here.
        using (var db = SqlCipherDb.Open(CreatePlain("plain.db"), ""))
        {
            // No password is given, so the attached plain file is opened without a key.
            db.Attach(CreatePlain("plain2.db"), "pln");
            Assert.Equal(2, db.ExecuteScalar<int>("SELECT count(*) FROM pln.T;"));
        }
    }

    [Fact]
    public void SchemaCallsWorkInMainAndInAnAttachedSchema()
    {
        var main = CreateEncrypted("main.db");
        var other = CreateEncrypted("other.db", "other");

        using (var db = SqlCipherDb.Open(main, Password))
        {
            db.Attach(other, "other", "other");
            // A null schema means the main database; "other" means the attached one.
            foreach (var schema in new[] { null, "other" })
            {
                Assert.True(db.TableExists("T", schema));
                Assert.False(db.TableExists("Missing", schema));
                Assert.Equal(new[] { "T" }, db.GetTableNames(schema));
                Assert.Equal(new[] { "Id", "Name" }, db.GetTableInfo("T", schema).Select(x => x.name));
                db.AddColumnIfMissing("T", "Note", "TEXT NOT NULL DEFAULT 'x'", schema);
                // "NOTE" matches the existing "Note" regardless of case, so no second column is
                // added. T ends with Id, Name and Note, which makes the count 3.
                db.AddColumnIfMissing("T", "NOTE", "TEXT", schema);
                Assert.True(db.ColumnExists("T", "note", schema));
                Assert.Equal(3, db.GetTableInfo("T", schema).Count);
            }
            // A schema name with a semicolon is refused before it reaches any SQL.
            Assert.Throws<ArgumentException>(() => db.TableExists("T", "x;y"));
        }
    }

    [Fact]
    public void ChangePasswordReencryptsTheFile()
    {
        var path = CreateEncrypted("c.db");
        using (var db = SqlCipherDb.Open(path, Password))
            db.ChangePassword("new'one");

        // Opening with the new key works and the rows survive the re-encryption.
        using (var db = SqlCipherDb.Open(path, "new'one"))
            Assert.Equal(2, db.ExecuteScalar<int>("SELECT count(*) FROM T;"));
        Assert.ThrowsAny<SqliteException>(() => SqlCipherDb.Open(path, Password));
    }

    [Fact]
    public void CheckStateTellsPlainEncryptedAndUnreadable()
    {
        var encrypted = CreateEncrypted("e.db");

        Assert.Equal(SqlCipherDbState.PlainDatabase, SqlCipherChecker.CheckState(CreatePlain("p.db"), Password));
        Assert.Equal(SqlCipherDbState.EncryptedWithPassword, SqlCipherChecker.CheckState(encrypted, Password));
        // A wrong key gives CannotOpen, not an exception.
        Assert.Equal(SqlCipherDbState.CannotOpen, SqlCipherChecker.CheckState(encrypted, "wrong"));
    }

    [Fact]
    public void EnsureEncryptedEncryptsAPlainFileInPlaceAndLeavesAnEncryptedOne()
    {
        var plain = CreatePlain("p.db");
        // Encrypts the plain file under the same path.
        SqlCipherDatabaseInitializer.EnsureEncrypted(plain, Password);

        Assert.False(IsPlainFile(plain));
        using (var db = SqlCipherDb.Open(plain, Password))
            Assert.Equal(2, db.ExecuteScalar<int>("SELECT count(*) FROM T;"));
        // Only p.db is left, so no temporary copy stays in the directory.
        Assert.Equal(new[] { "p.db" }, Directory.GetFiles(_dir).Select(Path.GetFileName));

        var encrypted = CreateEncrypted("e.db");
        var before = File.ReadAllBytes(encrypted);
        SqlCipherDatabaseInitializer.EnsureEncrypted(encrypted, Password);
        // An already encrypted file with the right key is left byte for byte.
        Assert.Equal(before, File.ReadAllBytes(encrypted));
        // Exactly Exception is expected, not a subclass.
        Assert.Throws<Exception>(() => SqlCipherDatabaseInitializer.EnsureEncrypted(encrypted, "wrong"));
    }

    [Fact]
    public void ExportHelperKeepsTheRowsBothWays()
    {
        var plain = NewPath("plain.db");
        var copy = NewPath(Path.Combine("out", "copy.db"));
        // Writes an unencrypted copy of the encrypted file.
        SqlCipherExportHelper.ExportToPlainDatabase(CreateEncrypted("e.db"), Password, plain);
        Assert.True(IsPlainFile(plain));

        // Encrypts the plain copy into a new file under "out", a directory that does not exist
        // yet.
        SqlCipherExportHelper.CreateCipherDbFromPlainDb(plain, copy, "copy");
        using (var db = SqlCipherDb.Open(copy, "copy"))
            Assert.Equal(new[] { "a", "b" }, db.Query<string>("SELECT Name FROM T ORDER BY Id;"));
    }

    [Fact]
    public void SyncMissingColumnsAddsColumnsReportsMissingTablesAndRollsBackOnFailure()
    {
        var main = CreateEncrypted("main.db");
        using (var db = SqlCipherDb.Open(main, Password))
        {
            // Gives main.T two extra columns with constant defaults and creates U in main only.
            db.Execute("ALTER TABLE T ADD COLUMN Qty INTEGER NOT NULL DEFAULT 5; ALTER TABLE T ADD COLUMN Code VARCHAR NOT NULL DEFAULT ''; CREATE TABLE U (Id INTEGER PRIMARY KEY);");
            db.Attach(CreateEncrypted("target.db"), "target", Password);
            // Main's V has two columns whose defaults are not constants. target.V has only Id.
            db.Execute("CREATE TABLE V (Id INTEGER PRIMARY KEY, At TEXT DEFAULT CURRENT_TIMESTAMP, Day TEXT NOT NULL DEFAULT (date('now'))); CREATE TABLE target.V (Id INTEGER PRIMARY KEY);");
            var sync = new SqlCipherSchemaSyncService(db);

            // The bad table name fails the whole call.
            Assert.Throws<ArgumentException>(() => sync.SyncMissingColumns("main", "target", new[] { "T", "a-b" }));
            // T comes before the bad name yet gets no column, so nothing from the failed call
            // stays.
            Assert.False(db.ColumnExists("T", "Qty", "target"));

            var results = sync.SyncMissingColumns("main", "target", new[] { "T", "U", "V" });
            // Each added column's definition is built from main's type, NOT NULL flag and default.
            Assert.Equal(new[] { "INTEGER NOT NULL DEFAULT 5", "VARCHAR NOT NULL DEFAULT ''" },
                results[0].AddedColumns.Select(x => x.ColumnDefinition));
            Assert.True(db.ColumnExists("T", "Code", "target"));
            // U has no table in target, so its result fails with a message instead of throwing.
            Assert.False(results[1].Success);
            Assert.Equal("Bảng đích không tồn tại.", results[1].Message);
            // ADD COLUMN refuses a non-constant default, so none is copied.
            Assert.Equal(new[] { "TEXT", "TEXT NOT NULL DEFAULT ''" }, results[2].AddedColumns.Select(x => x.ColumnDefinition));
        }
    }

    [Fact]
    public void InfoBaseEnsureCreatedAndOpenRead()
    {
        var path = NewPath("info.db");
        Assert.True(InfoBaseDatabaseInitializer.EnsureCreated(path, Password));
        // A second call on a file that already has its tables returns false.
        Assert.False(InfoBaseDatabaseInitializer.EnsureCreated(path, Password));

        using (var db = InfoBaseDatabaseInitializer.OpenRead(path, Password))
        {
            Assert.True(db.TableExists("FCodeMapping"));
            // The connection from OpenRead refuses writes.
            Assert.Throws<SqliteException>(() => db.Execute("INSERT INTO FCategoryReadExcel (Code) VALUES ('x');"));
        }
        // The right key but a database holding only T is refused by OpenRead.
        Assert.Throws<Exception>(() => InfoBaseDatabaseInitializer.OpenRead(CreateEncrypted("other.db"), Password));
    }

    [Fact]
    public void ResourceExtensionsRunTheEmbeddedScripts()
    {
        var path = NewPath("res.db");
        var asm = SqlResourceAssembly.Current;
        InfoBaseDatabaseInitializer.EnsureCreated(path, Password);

        using (var db = SqlCipherDb.Open(path, Password))
        {
            db.ExecuteSqlResource(asm, SqlScripts.FCodeMapping.Upsert, new { CategoryCode = "C", SourceCode = "s", TargetCode = "t1" });
            // Same category and source code, so the second upsert replaces the target code and
            // keeps one row.
            db.ExecuteSqlResource(asm, SqlScripts.FCodeMapping.Upsert, new { CategoryCode = "C", SourceCode = "s", TargetCode = "t2" });
            Assert.Single(db.QuerySqlResource<dynamic>(asm, SqlScripts.FCodeMapping.GetByCategory, new { CategoryCode = "C" }));
            Assert.Equal("t2", (string)db.QueryFirstOrDefaultSqlResource<dynamic>(asm, SqlScripts.FCodeMapping.GetOne, new { CategoryCode = "C", SourceCode = "s" }).TargetCode);
            // The scalar is the first column of the first row, here the first user table's name.
            Assert.Equal("FCategoryReadExcel", db.ExecuteScalarSqlResource<string>(asm, SqlScripts.Migrate.GetUserTables));
        }

        // Collects every const string in the nested classes of SqlScripts, which are the resource
        // names. Each one must resolve to a non-empty script.
        var names = typeof(SqlScripts).GetNestedTypes().SelectMany(t => t.GetFields()).Where(f => f.IsLiteral).Select(f => (string)f.GetValue(null)).ToList();
        Assert.Equal(21, names.Count);
        Assert.All(names, n => Assert.NotEmpty(SqlResourceReader.Read(asm, n).Trim()));
        // A name that matches no manifest resource throws, and the message names it.
        var error = Assert.Throws<InvalidOperationException>(() => SqlResourceReader.Read(asm, "Missing.sql"));
        Assert.Contains("Missing.sql", error.Message);
    }
}
