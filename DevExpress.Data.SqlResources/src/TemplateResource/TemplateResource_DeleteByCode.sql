DELETE FROM TemplateResource WHERE Code = @Code;
