DELETE FROM [TextWord] WHERE [Form]='_System_';
DELETE FROM [TextWord] WHERE [Form]<>'_System_';
INSERT INTO [TextWord] ([Form],[Code],[en],[ID],[Type]) VALUES ('_System_','_ListVersion_','2013-01-01',1,0);
