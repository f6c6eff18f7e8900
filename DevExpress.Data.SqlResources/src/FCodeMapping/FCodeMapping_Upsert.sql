INSERT OR REPLACE INTO FCodeMapping (CategoryCode, SourceCode, TargetCode)
VALUES (@CategoryCode, @SourceCode, @TargetCode);
