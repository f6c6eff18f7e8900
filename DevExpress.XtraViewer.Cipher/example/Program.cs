/*
 * Example run: the database path comes from the first argument or defaults to the temp folder.
 * EnsureCreated builds the tables once, two unit mappings are upserted through embedded scripts,
 * read back by category and printed, and the file's encryption state is printed last.
 */
using System;
using System.IO;
using DevExpress.Data.SqlResources;
using DevExpress.XtraViewer.Cipher;

// Creates an encrypted configuration database, writes code mappings through the embedded
// scripts and prints them back.
var path = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "infobase-example.db");
const string password = "example";

// Prints true when the tables were created on this run and false when the file already had them.
Console.WriteLine($"{path}: tables created = {InfoBaseDatabaseInitializer.EnsureCreated(path, password)}");

using (var db = SqlCipherDb.Open(path, password))
{
    var scripts = SqlResourceAssembly.Current;
    db.ExecuteSqlResource(scripts, SqlScripts.FCodeMapping.Upsert, new { CategoryCode = "UNIT", SourceCode = "kg", TargetCode = "KGM" });
    db.ExecuteSqlResource(scripts, SqlScripts.FCodeMapping.Upsert, new { CategoryCode = "UNIT", SourceCode = "m", TargetCode = "MTR" });

    foreach (var row in db.QuerySqlResource<dynamic>(scripts, SqlScripts.FCodeMapping.GetByCategory, new { CategoryCode = "UNIT" }))
        Console.WriteLine($"{row.CategoryCode} {row.SourceCode} -> {row.TargetCode}");
}

// Checked after the using block, so the connection is closed by then.
Console.WriteLine($"state: {SqlCipherChecker.CheckState(path, password)}");
