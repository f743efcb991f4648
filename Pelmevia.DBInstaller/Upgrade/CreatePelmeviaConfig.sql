-- Creates the configuration database PelmeviaConfig and its tables; an existing one is kept.
USE [master]
GO
IF NOT EXISTS (select * from dbo.sysdatabases where name = N'PelmeviaConfig')
CREATE DATABASE [PelmeviaConfig]
GO
USE [PelmeviaConfig]
GO
IF NOT EXISTS (select * from dbo.sysobjects where name = N'applications')
CREATE TABLE applications (app_id int NOT NULL PRIMARY KEY, app_name nvarchar(50) NULL, app_type nvarchar(10) NULL, app_code nvarchar(10) NULL, access_code nvarchar(50) NULL, license1 nvarchar(50) NULL, license2 nvarchar(50) NULL)
GO
IF NOT EXISTS (select * from dbo.sysobjects where name = N'application_databases')
CREATE TABLE application_databases (db_server_name nvarchar(128) NOT NULL, db_database_name nvarchar(128) NOT NULL, db_update_user nvarchar(50) NULL, db_update_password nvarchar(50) NULL, db_read_user nvarchar(50) NULL, db_read_password nvarchar(50) NULL, db_is_demo nchar(1) NULL, app_id int NULL, db_description nvarchar(255) NULL, db_integrated nchar(1) NULL, db_version nvarchar(20) NULL)
GO
