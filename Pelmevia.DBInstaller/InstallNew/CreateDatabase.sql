-- Creates the inventory database.
USE [master]
GO
IF NOT EXISTS (select * from dbo.sysdatabases where name = N'PelmeviaTrackInventory')
CREATE DATABASE [PelmeviaTrackInventory]
GO
USE [PelmeviaTrackInventory]
GO
