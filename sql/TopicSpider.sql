-- TopicSpider's tables and stored procedures (T-SQL; batches separated by GO).
CREATE TABLE Vocabulary (Word nvarchar(50) NOT NULL, WordWeight int NOT NULL, CategoryID nvarchar(50) NOT NULL)
GO
CREATE TABLE UrlPool (Url nvarchar(500) NOT NULL, Grade int NOT NULL)
GO
CREATE TABLE ResourcePool (Link nvarchar(500) NOT NULL, Title nvarchar(500), Abstract nvarchar(500), Weight int,
	Keywords nvarchar(500), Cate1 nvarchar(50), Cate2 nvarchar(50), Cate3 nvarchar(50), Type nvarchar(10))
GO
CREATE PROCEDURE InsertUrl @Url nvarchar(500), @Grade int AS
INSERT INTO UrlPool (Url, Grade) VALUES (@Url, @Grade)
GO
CREATE PROCEDURE InsertResource @Link nvarchar(500), @Title nvarchar(500), @Abstract nvarchar(500), @Weight int,
	@Keywords nvarchar(500), @Cate1 nvarchar(50), @Cate2 nvarchar(50), @Cate3 nvarchar(50), @Type nvarchar(10) AS
INSERT INTO ResourcePool (Link, Title, Abstract, Weight, Keywords, Cate1, Cate2, Cate3, Type)
VALUES (@Link, @Title, @Abstract, @Weight, @Keywords, @Cate1, @Cate2, @Cate3, @Type)
GO
