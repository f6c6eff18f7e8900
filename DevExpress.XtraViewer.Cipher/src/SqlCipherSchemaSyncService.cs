using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace DevExpress.XtraViewer.Cipher
{
    /// <summary>
    /// Adds the columns that a target schema lacks compared with a source schema. Both schemas must
    /// be reachable from the same connection.
    /// </summary>
    public class SqlCipherSchemaSyncService
    {
        private readonly SqlCipherDb _db;

        public SqlCipherSchemaSyncService(SqlCipherDb db)
        {
            if (db == null) throw new ArgumentNullException(nameof(db));
            _db = db;
        }

        /// <summary>
        /// So cột từ source schema -> target schema.
        /// Nếu target thiếu cột thì ADD COLUMN vào target.
        /// </summary>
        public List<SchemaSyncResult> SyncMissingColumns(
            string sourceSchema,
            string targetSchema,
            IEnumerable<string> tableNames)
        {
            var results = new List<SchemaSyncResult>();

            // A null list returns an empty result without opening a transaction.
            if (tableNames == null)
                return results;

            using (var tx = _db.BeginTransaction())
            {
                try
                {
                    // Every table is handled in one transaction. If any table throws, all columns
                    // added so far are rolled back.
                    foreach (var tableName in tableNames)
                    {
                        var result = SyncTableMissingColumns(
                            tableName,
                            sourceSchema,
                            targetSchema,
                            tx);

                        results.Add(result);
                    }

                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }

            return results;
        }

        /// <summary>
        /// Đồng bộ 1 bảng: nếu target thiếu cột của source thì ALTER TABLE ADD COLUMN.
        /// </summary>
        public SchemaSyncResult SyncTableMissingColumns(
            string tableName,
            string sourceSchema,
            string targetSchema,
            IDbTransaction transaction = null)
        {
            var result = new SchemaSyncResult
            {
                TableName = tableName,
                SourceSchema = sourceSchema,
                TargetSchema = targetSchema
            };

            // A missing table is not an error. The result keeps Success false and explains why in
            // Message.
            if (!_db.TableExists(tableName, sourceSchema))
            {
                result.Message = "Bảng nguồn không tồn tại.";
                return result;
            }

            if (!_db.TableExists(tableName, targetSchema))
            {
                result.Message = "Bảng đích không tồn tại.";
                return result;
            }

            var sourceColumns = _db.GetTableInfo(tableName, sourceSchema);
            var targetColumns = _db.GetTableInfo(tableName, targetSchema);

            // Column names are matched without regard to case, so a name like Id in the source
            // matches ID in the target.
            var targetColumnSet = new HashSet<string>(
                targetColumns.Select(x => x.name),
                StringComparer.OrdinalIgnoreCase);

            // Rows with a blank name are dropped, so they can never produce an ALTER statement.
            var missingColumns = sourceColumns
                .Where(x => !string.IsNullOrWhiteSpace(x.name))
                .Where(x => !targetColumnSet.Contains(x.name))
                .ToList();

            foreach (var col in missingColumns)
            {
                // Không thêm PK vào schema đích nếu đang tự tạo bảng rỗng tạm
                // Nếu target cũng tự tạo từ resource chuẩn thì không nên ADD PK qua ALTER TABLE.
                if (col.pk == 1)
                    continue;

                // The type, NOT NULL flag and a constant default are copied from the source
                // column's table_info row.
                var columnDefinition = BuildColumnDefinition(col);

                _db.AddColumnIfMissing(
                    tableName: tableName,
                    columnName: col.name,
                    columnDefinition: columnDefinition,
                    schema: targetSchema,
                    transaction: transaction);

                result.AddedColumns.Add(new AddedColumnInfo
                {
                    ColumnName = col.name,
                    ColumnDefinition = columnDefinition
                });
            }

            result.Success = true;
            result.Message =
                result.AddedColumns.Count == 0
                ? "Không có cột thiếu."
                : $"Đã thêm {result.AddedColumns.Count} cột.";

            return result;
        }

        /// <summary>
        /// Example: a source column with type INTEGER, NOT NULL and no default becomes "INTEGER NOT
        /// NULL DEFAULT 0". A blank type becomes TEXT.
        /// </summary>
        private static string BuildColumnDefinition(SqliteColumnInfo col)
        {
            var type = string.IsNullOrWhiteSpace(col.type)
                ? "TEXT"
                : col.type;

            var definition = type;

            // dflt_value is the default's SQL text as table_info reports it, so it is appended
            // without quoting.
            if (col.notnull == 1)
            {
                definition += " NOT NULL";

                // SQLite ALTER TABLE ADD COLUMN với NOT NULL cần DEFAULT nếu bảng có dữ liệu cũ.
                // Bảng rỗng cũng vẫn nên có DEFAULT cho an toàn.
                if (IsConstantDefault(col.dflt_value))
                    definition += " DEFAULT " + col.dflt_value;
                else
                    definition += " DEFAULT " + GetDefaultValueByType(type);
            }
            else if (IsConstantDefault(col.dflt_value))
            {
                definition += " DEFAULT " + col.dflt_value;
            }

            return definition;
        }

        /// <summary>
        /// ADD COLUMN takes no CURRENT_TIME, CURRENT_DATE, CURRENT_TIMESTAMP or expression as a
        /// default (table_info reports an expression without its parentheses), so only a number,
        /// a bare word or a quoted literal is copied.
        /// </summary>
        private static bool IsConstantDefault(string value)
        {
            return !string.IsNullOrWhiteSpace(value)
                && !value.StartsWith("CURRENT_", StringComparison.OrdinalIgnoreCase)
                && Regex.IsMatch(value, @"^([+-]?[\w.]+|[Xx]?'([^']|'')*')$");
        }

        /// <summary>
        /// The match works on substrings, so BIGINT and NUMERIC give 0, while VARCHAR or any
        /// unknown type gives an empty string literal.
        /// </summary>
        private static string GetDefaultValueByType(string type)
        {
            var t = (type ?? "").ToUpperInvariant();

            if (t.Contains("INT") ||
                t.Contains("REAL") ||
                t.Contains("NUM") ||
                t.Contains("DECIMAL") ||
                t.Contains("DOUBLE") ||
                t.Contains("FLOAT"))
                return "0";

            if (t.Contains("BOOL"))
                return "0";

            return "''";
        }
    }

    public class SchemaSyncResult
    {
        public string TableName { get; set; }
        public string SourceSchema { get; set; }
        public string TargetSchema { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public List<AddedColumnInfo> AddedColumns { get; set; }

        public SchemaSyncResult()
        {
            AddedColumns = new List<AddedColumnInfo>();
        }
    }

    public class AddedColumnInfo
    {
        public string ColumnName { get; set; }
        public string ColumnDefinition { get; set; }
    }
}
