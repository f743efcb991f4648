-- Creates the tables of the asset database.
USE [PelmeviaTrackAsset]
GO
CREATE TABLE app_options (code nvarchar(10) NOT NULL PRIMARY KEY, option_value nvarchar(50) NULL)
GO
INSERT INTO app_options (code, option_value) VALUES ('101', '6.3.1')
GO
