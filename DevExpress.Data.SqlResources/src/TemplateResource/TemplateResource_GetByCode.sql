SELECT * FROM TemplateResource WHERE Code = @Code;
