-- Creates the functions of asset version 7.
USE [PelmeviaTrackAsset]
GO
UPDATE app_options SET option_value = '7.1' WHERE code = '101'
GO
