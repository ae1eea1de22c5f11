-- Sample feature words for the example (run by the SQL Server stand-in after sql/TopicSpider.sql).
INSERT INTO Vocabulary (Word, WordWeight, CategoryID) VALUES (N'网络爬虫', 6, N'Spider');
INSERT INTO Vocabulary (Word, WordWeight, CategoryID) VALUES (N'搜索引擎', 5, N'Search');
INSERT INTO Vocabulary (Word, WordWeight, CategoryID) VALUES (N'主题', 3, N'Spider');
INSERT INTO Vocabulary (Word, WordWeight, CategoryID) VALUES (N'下载', 2, N'Download');
GO
