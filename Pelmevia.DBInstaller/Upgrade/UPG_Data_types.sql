-- Upgrades the user data types of the asset database.
USE [PelmeviaTrackAsset]
GO
