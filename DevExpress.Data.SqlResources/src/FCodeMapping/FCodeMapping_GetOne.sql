SELECT * FROM FCodeMapping WHERE CategoryCode = @CategoryCode AND SourceCode = @SourceCode;
