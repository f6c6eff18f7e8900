SELECT * FROM FInfoReadExcel WHERE IsActive = 1;
