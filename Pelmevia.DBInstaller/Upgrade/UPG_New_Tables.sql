-- Creates the tables new in asset version 6.3.1.
USE [PelmeviaTrackAsset]
GO
UPDATE app_options SET option_value = '6.3.1' WHERE code = '101'
GO
