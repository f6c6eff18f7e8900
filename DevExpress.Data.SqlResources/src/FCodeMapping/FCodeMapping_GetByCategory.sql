SELECT * FROM FCodeMapping WHERE CategoryCode = @CategoryCode;
