SELECT FileData FROM BienBan WHERE Id = @Id;
