SELECT * FROM FCategoryReadExcel WHERE IsActive = 1;
