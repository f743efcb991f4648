-- Creates the stored procedures of inventory version 7.
USE [PelmeviaTrackInventory]
GO
UPDATE app_options SET option_value = '7.3' WHERE code = '101'
GO
