/*
 * Groups SQL script file names as string constants, with one nested static class for each set of
 * scripts. Most groups build each name from a private prefix plus a file name, while Migrate holds
 * bare file names. Callers can then refer to a name such as SqlScripts.FCodeMapping.Upsert instead
 * of repeating string literals.
 */
namespace DevExpress.Data.SqlResources
{
    public static class SqlScripts
    {
        public static class BienBan
        {
            /// <summary>
            /// Root is private, so callers see only the composed names. Concatenating constants
            /// still gives a compile-time constant, so GetAll becomes "BienBan.BienBan_GetAll.sql".
            /// </summary>
            private const string Root = "BienBan.";
            public const string GetAll = Root + "BienBan_GetAll.sql";
            public const string GetFileDataById = Root + "BienBan_Get_FileData_ById.sql";
            public const string UpdateFileData = Root + "BienBan_Update_FileData.sql";
        }

        public static class FCategoryReadExcel
        {
            private const string Root = "FCategoryReadExcel.";
            public const string CreateTable = Root + "FCategoryReadExcel_CreateTable.sql";
            public const string SelectActive = Root + "FCategoryReadExcel_SelectActive.sql";
        }

        public static class FInfoReadExcel
        {
            private const string Root = "FInfoReadExcel.";
            public const string CreateTable = Root + "FInfoReadExcel_CreateTable.sql";
            public const string SelectActive = Root + "FInfoReadExcel_SelectActive.sql";
        }

        public static class FCodeMapping
        {
            /// <summary>
            /// Changing Root renames every entry below at once, because each entry is built from
            /// it.
            /// </summary>
            private const string Root = "FCodeMapping.";
            public const string CreateTable = Root + "FCodeMapping_CreateTable.sql";
            public const string GetByCategory = Root + "FCodeMapping_GetByCategory.sql";
            public const string GetOne = Root + "FCodeMapping_GetOne.sql";
            public const string Upsert = Root + "FCodeMapping_Upsert.sql";
        }

        public static class VatTu
        {
            private const string Root = "VatTu.";
            public const string GetAll = Root + "VatTu_GetAll.sql";
        }

        public static class Migrate
        {
            /// <summary>
            /// Unlike the other groups, these names have no prefix, so each is just a file name
            /// such as "Migrate_GetUserTables.sql".
            /// </summary>
            public const string GetUserTables = "Migrate_GetUserTables.sql";
            public const string GetTableCreateSql = "Migrate_GetTableCreateSql.sql";
            public const string GetTableColumns = "Migrate_GetTableColumns.sql";
        }
        public static class TemplateResource
        {
            /// <summary>
            /// As in the other prefixed groups, each entry repeats the group name after the prefix,
            /// as in "TemplateResource.TemplateResource_Upsert.sql".
            /// </summary>
            private const string Root = "TemplateResource.";
            public const string CreateTable = Root + "TemplateResource_CreateTable.sql";
            public const string Upsert = Root + "TemplateResource_Upsert.sql";
            public const string GetByCode = Root + "TemplateResource_GetByCode.sql";
            public const string GetAllActive = Root + "TemplateResource_GetAllActive.sql";
            public const string DeleteByCode = Root + "TemplateResource_DeleteByCode.sql";
            public const string GetByGroup = Root + "TemplateResource_GetByGroup.sql";
        }
    }
}
