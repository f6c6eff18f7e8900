UPDATE BienBan SET FileData = @FileData WHERE Id = @Id;
