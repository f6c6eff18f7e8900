SELECT * FROM TemplateResource WHERE GroupCode = @GroupCode;
