INSERT OR REPLACE INTO TemplateResource (Code, GroupCode, Name, Content, IsActive)
VALUES (@Code, @GroupCode, @Name, @Content, @IsActive);
