-- Creates the tables of the inventory web module.
USE [PelmeviaTrackInventory]
GO
