CREATE TABLE IF NOT EXISTS FCodeMapping (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CategoryCode TEXT NOT NULL,
    SourceCode TEXT NOT NULL,
    TargetCode TEXT,
    UNIQUE (CategoryCode, SourceCode)
);
