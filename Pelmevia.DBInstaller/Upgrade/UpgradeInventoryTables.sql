-- Upgrades the tables of the inventory database.
USE [PelmeviaTrackInventory]
GO
UPDATE app_options SET option_value = '6.3.5' WHERE code = '101'
GO
