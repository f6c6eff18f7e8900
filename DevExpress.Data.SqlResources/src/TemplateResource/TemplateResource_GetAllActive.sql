SELECT * FROM TemplateResource WHERE IsActive = 1;
