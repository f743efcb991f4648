-- Creates the asset database and its user data types.
USE [master]
GO
IF NOT EXISTS (select * from dbo.sysdatabases where name = N'PelmeviaTrackAsset')
CREATE DATABASE [PelmeviaTrackAsset]
GO
USE [PelmeviaTrackAsset]
GO
