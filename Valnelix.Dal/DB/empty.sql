-- Empty Valnelix database for SQLite. The 004 build turns this file into DB/empty.db3 in the
-- output folder (sqlite3, see Valnelix.Dal.csproj); the programs copy that template.
-- Tables and columns are those the Dal classes use (SetTableName in PWValnelix.PreinitClasses
-- and InitClasses, the classes' fields and queries) in the state the upgrade steps of
-- PWValnelix.UpdateStructure leave them, with the defaults those steps give. Dates are text in
-- the form the Dal writes: 'yyyy-MM-dd HH:mm:ss'. Type names are those Mono.Data.Sqlite maps to
-- the .NET types the classes read: INTEGER (int), DOUBLE (double), DATETIME, TEXT, BIT (bool).

-- Class tables (PWClassObject)
CREATE TABLE [Setting] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 1,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] TEXT DEFAULT '',
    [Value] TEXT DEFAULT ''
);
CREATE TABLE [TextWord] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 1,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Form] TEXT DEFAULT '',
    [Code] TEXT DEFAULT '',
    [en] TEXT DEFAULT '',
    [nl] TEXT DEFAULT ''
);
CREATE TABLE [PersonalInfo] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 1,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] TEXT DEFAULT '',
    [Value] TEXT DEFAULT '',
    [Required] BIT DEFAULT 0,
    [XmlOrder] INTEGER DEFAULT 0
);
CREATE TABLE [Gateway] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 0,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] TEXT DEFAULT '',
    [Model] TEXT DEFAULT '',
    [MacAddress] TEXT DEFAULT '',
    [Host] TEXT DEFAULT '',
    [Port] INTEGER DEFAULT 0,
    [FirmwareVersion] TEXT DEFAULT '',
    [FirstSeenDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [LastSeenDate] DATETIME DEFAULT '2007-01-01 00:00:00'
);
CREATE TABLE [Stretch] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 0,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] TEXT DEFAULT '',
    [Model] TEXT DEFAULT '',
    [MCMACAddress] TEXT DEFAULT '',
    [NCMACAddress] TEXT DEFAULT '',
    [HostAddress] TEXT DEFAULT '',
    [FirstSeenDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [LastSeenDate] DATETIME DEFAULT '2007-01-01 00:00:00'
);
CREATE TABLE [Network] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 0,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] TEXT DEFAULT '',
    [MCMACAddress] TEXT DEFAULT '',
    [NCMACAddress] TEXT DEFAULT ''
);
CREATE TABLE [Module] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 0,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] INTEGER DEFAULT -1,
    [MACAddress] TEXT DEFAULT '',
    [FWVersion] DATETIME DEFAULT '2000-01-01 00:00:00',
    [ProtocolVersion] TEXT DEFAULT '',
    [HWVersion] TEXT DEFAULT '',
    [Hz] INTEGER DEFAULT 0,
    [OffNoise] DOUBLE DEFAULT 0,
    [OffTotal] DOUBLE DEFAULT 0,
    [GainA] DOUBLE DEFAULT 0,
    [GainB] DOUBLE DEFAULT 0,
    [FirstSeenDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [LastSeenDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [LastInfoDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [FirstSeenLogAddress] INTEGER DEFAULT 0,
    [LogAddress] INTEGER DEFAULT 0,
    [LastCompleteAddress] INTEGER DEFAULT 0,
    [LogDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [ResetLog] INTEGER DEFAULT 0,
    [FeatureSet] TEXT DEFAULT ''
);
CREATE TABLE [Appliance] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 0,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] TEXT DEFAULT 'zz_misc',
    [FirstSeenDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [LastSeenDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [DoNotSwitch] INTEGER DEFAULT 0,
    [NotInNetwork] INTEGER DEFAULT 0,
    [ResetDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [TotalUsage] DOUBLE DEFAULT 0,
    [TariffType] INTEGER DEFAULT 1,
    [SkipInTotals] INTEGER DEFAULT 0
);
CREATE TABLE [Room] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 0,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] TEXT DEFAULT 'zz_misc'
);
CREATE TABLE [Group] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 0,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] TEXT DEFAULT '',
    [Hidden] INTEGER DEFAULT 0,
    [BroadcastMac] TEXT DEFAULT '',
    [BroadcastPort] INTEGER DEFAULT 0
);
CREATE TABLE [Schedule] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 0,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] TEXT DEFAULT '',
    [Day_0] TEXT DEFAULT '',
    [Day_1] TEXT DEFAULT '',
    [Day_2] TEXT DEFAULT '',
    [Day_3] TEXT DEFAULT '',
    [Day_4] TEXT DEFAULT '',
    [Day_5] TEXT DEFAULT '',
    [Day_6] TEXT DEFAULT ''
);
CREATE TABLE [ScheduleItem] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 0,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] TEXT DEFAULT '',
    [Priority] INTEGER DEFAULT 0
);
CREATE TABLE [Trigger] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 0,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] INTEGER DEFAULT -1,
    [PortMask] INTEGER DEFAULT -1,
    [Task] INTEGER DEFAULT -1,
    [EventCount] INTEGER DEFAULT 0,
    [LastEventDate] DATETIME DEFAULT '2007-01-01 00:00:00'
);
CREATE TABLE [Tariff] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] TEXT DEFAULT '',
    [Status] INTEGER DEFAULT 0,
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [DeletedDate] DATETIME DEFAULT '2007-01-01 00:00:00',
    [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00',
    [UUID] TEXT DEFAULT '',
    [Parameters] TEXT DEFAULT '',
    [Type] INTEGER DEFAULT 1,
    [CompanyName] TEXT DEFAULT '',
    [ProductName] TEXT DEFAULT '',
    [StartDate] DATETIME,
    [EndDate] DATETIME,
    [FirstPeakHour] INTEGER DEFAULT -1,
    [LastPeakHour] INTEGER DEFAULT -1,
    [Tariff] DOUBLE DEFAULT 0,
    [PeakTariff] DOUBLE DEFAULT 0,
    [CO2PerkWh] DOUBLE DEFAULT 0,
    [PeakDaysOfWeek] TEXT DEFAULT 'mo,tu,we,th,fr'
);
-- Relation tables r_<A>_<B> (PWClassObject.Relate, PWValnelix.CreateRelation)
CREATE TABLE [r_Network_Module] (
    [NetworkID] INTEGER DEFAULT 0, [ModuleID] INTEGER DEFAULT 0, [NetworkUUID] TEXT DEFAULT '', [ModuleUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Module_Appliance] (
    [ModuleID] INTEGER DEFAULT 0, [ApplianceID] INTEGER DEFAULT 0, [ModuleUUID] TEXT DEFAULT '', [ApplianceUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Room_Appliance] (
    [RoomID] INTEGER DEFAULT 0, [ApplianceID] INTEGER DEFAULT 0, [RoomUUID] TEXT DEFAULT '', [ApplianceUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Room_Module] (
    [RoomID] INTEGER DEFAULT 0, [ModuleID] INTEGER DEFAULT 0, [RoomUUID] TEXT DEFAULT '', [ModuleUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Group_Appliance] (
    [GroupID] INTEGER DEFAULT 0, [ApplianceID] INTEGER DEFAULT 0, [GroupUUID] TEXT DEFAULT '', [ApplianceUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Schedule_ScheduleItem] (
    [ScheduleID] INTEGER DEFAULT 0, [ScheduleItemID] INTEGER DEFAULT 0, [ScheduleUUID] TEXT DEFAULT '', [ScheduleItemUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Appliance_ScheduleItem] (
    [ApplianceID] INTEGER DEFAULT 0, [ScheduleItemID] INTEGER DEFAULT 0, [ApplianceUUID] TEXT DEFAULT '', [ScheduleItemUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Group_ScheduleItem] (
    [GroupID] INTEGER DEFAULT 0, [ScheduleItemID] INTEGER DEFAULT 0, [GroupUUID] TEXT DEFAULT '', [ScheduleItemUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Group_Trigger] (
    [GroupID] INTEGER DEFAULT 0, [TriggerID] INTEGER DEFAULT 0, [GroupUUID] TEXT DEFAULT '', [TriggerUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Module_Trigger] (
    [ModuleID] INTEGER DEFAULT 0, [TriggerID] INTEGER DEFAULT 0, [ModuleUUID] TEXT DEFAULT '', [TriggerUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Gateway_Module] (
    [GatewayID] INTEGER DEFAULT 0, [ModuleID] INTEGER DEFAULT 0, [GatewayUUID] TEXT DEFAULT '', [ModuleUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Gateway_Appliance] (
    [GatewayID] INTEGER DEFAULT 0, [ApplianceID] INTEGER DEFAULT 0, [GatewayUUID] TEXT DEFAULT '', [ApplianceUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Gateway_Group] (
    [GatewayID] INTEGER DEFAULT 0, [GroupID] INTEGER DEFAULT 0, [GatewayUUID] TEXT DEFAULT '', [GroupUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Gateway_Room] (
    [GatewayID] INTEGER DEFAULT 0, [RoomID] INTEGER DEFAULT 0, [GatewayUUID] TEXT DEFAULT '', [RoomUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Gateway_Trigger] (
    [GatewayID] INTEGER DEFAULT 0, [TriggerID] INTEGER DEFAULT 0, [GatewayUUID] TEXT DEFAULT '', [TriggerUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Gateway_Network] (
    [GatewayID] INTEGER DEFAULT 0, [NetworkID] INTEGER DEFAULT 0, [GatewayUUID] TEXT DEFAULT '', [NetworkUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [r_Gateway_Schedule] (
    [GatewayID] INTEGER DEFAULT 0, [ScheduleID] INTEGER DEFAULT 0, [GatewayUUID] TEXT DEFAULT '', [ScheduleUUID] TEXT DEFAULT '',
    [CreatedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [DeletedDate] DATETIME DEFAULT '2007-06-01 00:00:00', [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
-- Logs and buffers (PWDataObject)
CREATE TABLE [Appliance_Log] (
    [ApplianceID] INTEGER DEFAULT 0, [LogDate] DATETIME, [TariffType] INTEGER DEFAULT 1, [TariffIndex] INTEGER DEFAULT 1, [Peak_startHour] INTEGER DEFAULT 0, [Peak_endHour] INTEGER DEFAULT 0,
    [Usage_0] DOUBLE DEFAULT 0, [Usage_1] DOUBLE DEFAULT 0, [Usage_2] DOUBLE DEFAULT 0, [Usage_3] DOUBLE DEFAULT 0, [Usage_4] DOUBLE DEFAULT 0, [Usage_5] DOUBLE DEFAULT 0,
    [Usage_6] DOUBLE DEFAULT 0, [Usage_7] DOUBLE DEFAULT 0, [Usage_8] DOUBLE DEFAULT 0, [Usage_9] DOUBLE DEFAULT 0, [Usage_10] DOUBLE DEFAULT 0, [Usage_11] DOUBLE DEFAULT 0,
    [Usage_12] DOUBLE DEFAULT 0, [Usage_13] DOUBLE DEFAULT 0, [Usage_14] DOUBLE DEFAULT 0, [Usage_15] DOUBLE DEFAULT 0, [Usage_16] DOUBLE DEFAULT 0, [Usage_17] DOUBLE DEFAULT 0,
    [Usage_18] DOUBLE DEFAULT 0, [Usage_19] DOUBLE DEFAULT 0, [Usage_20] DOUBLE DEFAULT 0, [Usage_21] DOUBLE DEFAULT 0, [Usage_22] DOUBLE DEFAULT 0, [Usage_23] DOUBLE DEFAULT 0,
    [Usage_peak] DOUBLE DEFAULT 0, [Usage_offpeak] DOUBLE DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
CREATE TABLE [Minute_Log_1] (
    [ModuleID] INTEGER DEFAULT 0, [ApplianceID] INTEGER DEFAULT 0, [TariffType] INTEGER DEFAULT 1, [TariffIndex] INTEGER DEFAULT 1,
    [Interval] INTEGER DEFAULT 1, [LogDate] DATETIME DEFAULT '2000-01-01 00:00:00', [TotalUsage] DOUBLE DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [Usage_00] DOUBLE DEFAULT 1e-09, [Usage_01] DOUBLE DEFAULT 1e-09, [Usage_02] DOUBLE DEFAULT 1e-09, [Usage_03] DOUBLE DEFAULT 1e-09,
    [Usage_04] DOUBLE DEFAULT 1e-09, [Usage_05] DOUBLE DEFAULT 1e-09, [Usage_06] DOUBLE DEFAULT 1e-09, [Usage_07] DOUBLE DEFAULT 1e-09,
    [Usage_08] DOUBLE DEFAULT 1e-09, [Usage_09] DOUBLE DEFAULT 1e-09, [Usage_10] DOUBLE DEFAULT 1e-09, [Usage_11] DOUBLE DEFAULT 1e-09,
    [Usage_12] DOUBLE DEFAULT 1e-09, [Usage_13] DOUBLE DEFAULT 1e-09, [Usage_14] DOUBLE DEFAULT 1e-09, [Usage_15] DOUBLE DEFAULT 1e-09,
    [Usage_16] DOUBLE DEFAULT 1e-09, [Usage_17] DOUBLE DEFAULT 1e-09, [Usage_18] DOUBLE DEFAULT 1e-09, [Usage_19] DOUBLE DEFAULT 1e-09,
    [Usage_20] DOUBLE DEFAULT 1e-09, [Usage_21] DOUBLE DEFAULT 1e-09, [Usage_22] DOUBLE DEFAULT 1e-09, [Usage_23] DOUBLE DEFAULT 1e-09,
    [Usage_24] DOUBLE DEFAULT 1e-09, [Usage_25] DOUBLE DEFAULT 1e-09, [Usage_26] DOUBLE DEFAULT 1e-09, [Usage_27] DOUBLE DEFAULT 1e-09,
    [Usage_28] DOUBLE DEFAULT 1e-09, [Usage_29] DOUBLE DEFAULT 1e-09, [Usage_30] DOUBLE DEFAULT 1e-09, [Usage_31] DOUBLE DEFAULT 1e-09,
    [Usage_32] DOUBLE DEFAULT 1e-09, [Usage_33] DOUBLE DEFAULT 1e-09, [Usage_34] DOUBLE DEFAULT 1e-09, [Usage_35] DOUBLE DEFAULT 1e-09,
    [Usage_36] DOUBLE DEFAULT 1e-09, [Usage_37] DOUBLE DEFAULT 1e-09, [Usage_38] DOUBLE DEFAULT 1e-09, [Usage_39] DOUBLE DEFAULT 1e-09,
    [Usage_40] DOUBLE DEFAULT 1e-09, [Usage_41] DOUBLE DEFAULT 1e-09, [Usage_42] DOUBLE DEFAULT 1e-09, [Usage_43] DOUBLE DEFAULT 1e-09,
    [Usage_44] DOUBLE DEFAULT 1e-09, [Usage_45] DOUBLE DEFAULT 1e-09, [Usage_46] DOUBLE DEFAULT 1e-09, [Usage_47] DOUBLE DEFAULT 1e-09,
    [Usage_48] DOUBLE DEFAULT 1e-09, [Usage_49] DOUBLE DEFAULT 1e-09, [Usage_50] DOUBLE DEFAULT 1e-09, [Usage_51] DOUBLE DEFAULT 1e-09,
    [Usage_52] DOUBLE DEFAULT 1e-09, [Usage_53] DOUBLE DEFAULT 1e-09, [Usage_54] DOUBLE DEFAULT 1e-09, [Usage_55] DOUBLE DEFAULT 1e-09,
    [Usage_56] DOUBLE DEFAULT 1e-09, [Usage_57] DOUBLE DEFAULT 1e-09, [Usage_58] DOUBLE DEFAULT 1e-09, [Usage_59] DOUBLE DEFAULT 1e-09
);
CREATE TABLE [Minute_Log_2] (
    [ModuleID] INTEGER DEFAULT 0, [ApplianceID] INTEGER DEFAULT 0, [TariffType] INTEGER DEFAULT 1, [TariffIndex] INTEGER DEFAULT 1,
    [Interval] INTEGER DEFAULT 2, [LogDate] DATETIME DEFAULT '2000-01-01 00:00:00', [TotalUsage] DOUBLE DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [Usage_00] DOUBLE DEFAULT 1e-09, [Usage_02] DOUBLE DEFAULT 1e-09, [Usage_04] DOUBLE DEFAULT 1e-09, [Usage_06] DOUBLE DEFAULT 1e-09,
    [Usage_08] DOUBLE DEFAULT 1e-09, [Usage_10] DOUBLE DEFAULT 1e-09, [Usage_12] DOUBLE DEFAULT 1e-09, [Usage_14] DOUBLE DEFAULT 1e-09,
    [Usage_16] DOUBLE DEFAULT 1e-09, [Usage_18] DOUBLE DEFAULT 1e-09, [Usage_20] DOUBLE DEFAULT 1e-09, [Usage_22] DOUBLE DEFAULT 1e-09,
    [Usage_24] DOUBLE DEFAULT 1e-09, [Usage_26] DOUBLE DEFAULT 1e-09, [Usage_28] DOUBLE DEFAULT 1e-09, [Usage_30] DOUBLE DEFAULT 1e-09,
    [Usage_32] DOUBLE DEFAULT 1e-09, [Usage_34] DOUBLE DEFAULT 1e-09, [Usage_36] DOUBLE DEFAULT 1e-09, [Usage_38] DOUBLE DEFAULT 1e-09,
    [Usage_40] DOUBLE DEFAULT 1e-09, [Usage_42] DOUBLE DEFAULT 1e-09, [Usage_44] DOUBLE DEFAULT 1e-09, [Usage_46] DOUBLE DEFAULT 1e-09,
    [Usage_48] DOUBLE DEFAULT 1e-09, [Usage_50] DOUBLE DEFAULT 1e-09, [Usage_52] DOUBLE DEFAULT 1e-09, [Usage_54] DOUBLE DEFAULT 1e-09,
    [Usage_56] DOUBLE DEFAULT 1e-09, [Usage_58] DOUBLE DEFAULT 1e-09
);
CREATE TABLE [Minute_Log_3] (
    [ModuleID] INTEGER DEFAULT 0, [ApplianceID] INTEGER DEFAULT 0, [TariffType] INTEGER DEFAULT 1, [TariffIndex] INTEGER DEFAULT 1,
    [Interval] INTEGER DEFAULT 3, [LogDate] DATETIME DEFAULT '2000-01-01 00:00:00', [TotalUsage] DOUBLE DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [Usage_00] DOUBLE DEFAULT 1e-09, [Usage_03] DOUBLE DEFAULT 1e-09, [Usage_06] DOUBLE DEFAULT 1e-09, [Usage_09] DOUBLE DEFAULT 1e-09,
    [Usage_12] DOUBLE DEFAULT 1e-09, [Usage_15] DOUBLE DEFAULT 1e-09, [Usage_18] DOUBLE DEFAULT 1e-09, [Usage_21] DOUBLE DEFAULT 1e-09,
    [Usage_24] DOUBLE DEFAULT 1e-09, [Usage_27] DOUBLE DEFAULT 1e-09, [Usage_30] DOUBLE DEFAULT 1e-09, [Usage_33] DOUBLE DEFAULT 1e-09,
    [Usage_36] DOUBLE DEFAULT 1e-09, [Usage_39] DOUBLE DEFAULT 1e-09, [Usage_42] DOUBLE DEFAULT 1e-09, [Usage_45] DOUBLE DEFAULT 1e-09,
    [Usage_48] DOUBLE DEFAULT 1e-09, [Usage_51] DOUBLE DEFAULT 1e-09, [Usage_54] DOUBLE DEFAULT 1e-09, [Usage_57] DOUBLE DEFAULT 1e-09
);
CREATE TABLE [Minute_Log_5] (
    [ModuleID] INTEGER DEFAULT 0, [ApplianceID] INTEGER DEFAULT 0, [TariffType] INTEGER DEFAULT 1, [TariffIndex] INTEGER DEFAULT 1,
    [Interval] INTEGER DEFAULT 5, [LogDate] DATETIME DEFAULT '2000-01-01 00:00:00', [TotalUsage] DOUBLE DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [Usage_00] DOUBLE DEFAULT 1e-09, [Usage_05] DOUBLE DEFAULT 1e-09, [Usage_10] DOUBLE DEFAULT 1e-09, [Usage_15] DOUBLE DEFAULT 1e-09,
    [Usage_20] DOUBLE DEFAULT 1e-09, [Usage_25] DOUBLE DEFAULT 1e-09, [Usage_30] DOUBLE DEFAULT 1e-09, [Usage_35] DOUBLE DEFAULT 1e-09,
    [Usage_40] DOUBLE DEFAULT 1e-09, [Usage_45] DOUBLE DEFAULT 1e-09, [Usage_50] DOUBLE DEFAULT 1e-09, [Usage_55] DOUBLE DEFAULT 1e-09
);
CREATE TABLE [Minute_Log_15] (
    [ModuleID] INTEGER DEFAULT 0, [ApplianceID] INTEGER DEFAULT 0, [TariffType] INTEGER DEFAULT 1, [TariffIndex] INTEGER DEFAULT 1,
    [Interval] INTEGER DEFAULT 15, [LogDate] DATETIME DEFAULT '2000-01-01 00:00:00', [TotalUsage] DOUBLE DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [Usage_00] DOUBLE DEFAULT 1e-09, [Usage_15] DOUBLE DEFAULT 1e-09, [Usage_30] DOUBLE DEFAULT 1e-09, [Usage_45] DOUBLE DEFAULT 1e-09
);
CREATE TABLE [Module_Data_Buffer] (
    [ModuleID] INTEGER DEFAULT 0, [LogAddress] INTEGER DEFAULT 0,
    [Retries] INTEGER DEFAULT 0, [Processed] DATETIME DEFAULT '2007-01-01 00:00:00',
    [LogDate0] DATETIME, [UsagekWh0] DOUBLE DEFAULT 0,
    [LogDate1] DATETIME, [UsagekWh1] DOUBLE DEFAULT 0,
    [LogDate2] DATETIME, [UsagekWh2] DOUBLE DEFAULT 0,
    [LogDate3] DATETIME, [UsagekWh3] DOUBLE DEFAULT 0
);
CREATE TABLE [Sensor_Data_Buffer] (
    [ModuleID] INTEGER DEFAULT 0, [LogAddress] INTEGER DEFAULT 0, [Retries] INTEGER DEFAULT 0,
    [Processed] DATETIME DEFAULT '2007-01-01 00:00:00', [LogDate0] DATETIME, [SensorValueA0] DOUBLE DEFAULT 0,
    [SensorValueB0] DOUBLE DEFAULT 0, [LogDate1] DATETIME, [SensorValueA1] DOUBLE DEFAULT 0,
    [SensorValueB1] DOUBLE DEFAULT 0, [LogDate2] DATETIME, [SensorValueA2] DOUBLE DEFAULT 0,
    [SensorValueB2] DOUBLE DEFAULT 0, [LogDate3] DATETIME, [SensorValueA3] DOUBLE DEFAULT 0,
    [SensorValueB3] DOUBLE DEFAULT 0
);
CREATE TABLE [Scan_Log] (
    [RoomID] INTEGER DEFAULT 0, [ModuleID] INTEGER DEFAULT 0, [SwitchOnDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [SwitchOffDate] DATETIME DEFAULT '2000-01-01 00:00:00', [Minutes] INTEGER DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2007-01-01 00:00:00'
);
CREATE TABLE [Scan_Log_tmp] (
    [RoomID] INTEGER DEFAULT 0, [ModuleID] INTEGER DEFAULT 0, [SwitchOnDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [SwitchOffDate] DATETIME DEFAULT '2000-01-01 00:00:00', [Minutes] INTEGER DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2007-01-01 00:00:00'
);
CREATE TABLE [Sense_Log] (
    [RoomID] INTEGER DEFAULT 0, [ModuleID] INTEGER DEFAULT 0, [LogDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [Temperature] DOUBLE DEFAULT 0, [Humidity] DOUBLE DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2007-01-01 00:00:00'
);
CREATE TABLE [Sense_Log_tmp] (
    [RoomID] INTEGER DEFAULT 0, [ModuleID] INTEGER DEFAULT 0, [LogDate] DATETIME DEFAULT '2000-01-01 00:00:00',
    [Temperature] DOUBLE DEFAULT 0, [Humidity] DOUBLE DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2007-01-01 00:00:00'
);
CREATE TABLE [Sensor_Log] (
    [RoomID] INTEGER DEFAULT 0, [ModuleID] INTEGER DEFAULT 0, [LogDate] DATETIME DEFAULT '2000-01-01 00:00:00', [Value1] DOUBLE DEFAULT 0,
    [Value2] DOUBLE DEFAULT 0, [Value3] DOUBLE DEFAULT 0, [Value4] DOUBLE DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2000-01-01 00:00:00'
);
CREATE TABLE [Sensor_Log_tmp] (
    [RoomID] INTEGER DEFAULT 0, [ModuleID] INTEGER DEFAULT 0, [LogDate] DATETIME DEFAULT '2000-01-01 00:00:00', [Value1] DOUBLE DEFAULT 0,
    [Value2] DOUBLE DEFAULT 0, [Value3] DOUBLE DEFAULT 0, [Value4] DOUBLE DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2000-01-01 00:00:00'
);
CREATE TABLE [Pulse_Log] (
    [ModuleID] INTEGER DEFAULT 0, [LogDate] DATETIME DEFAULT '2000-01-01 00:00:00', [PulseCount] DOUBLE DEFAULT 0, [ChangedDate] DATETIME DEFAULT '2000-01-01 00:00:00'
);
-- Rows the code reads before anyone has entered data.
-- DatabaseVersion: the newest version PWValnelix.FinishUpgrade knows (LastSupportedDbVersion), so no
-- upgrade step runs on the template; FeatureFormat 1: expiration dates already in the new format (PWCore).
INSERT INTO [Setting] ([Name],[Type],[Value]) VALUES ('DatabaseVersion','T','2014-07-01');
INSERT INTO [Setting] ([Name],[Type],[Value]) VALUES ('FeatureFormat','I','1');
-- WebserverPort: the port PWApplication.InitWebServerSettings gives the web server (its default).
INSERT INTO [Setting] ([Name],[Type],[Value]) VALUES ('WebserverPort','I','8080');

-- The personal info rows PWValnelix.UpdateStructure inserts when they are missing, with its values.
INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('SendData','B',0,'True',20);
INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('SendData2','B',0,'True',20);
INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('SendData_text','I',0,'',0);
INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('SendInfo','B',0,'True',13);
INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('DataPostalCode','T',1,'',21);
INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('ReceiveUpdate','B',0,'True',31);
INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('EmailAddress','T',1,'',30);
INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('EmailAddress_text','I',0,'',0);
INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('Activate_text','I',0,'',0);
INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('DataCountry','S',1,'',22);

-- Type lists (PWClassObject.GetTypeList, PWTranslate.GetTypeList): Form '<Table>Types', lower-case
-- Code, English title. GetApplianceType/GetRoomType fall back on 'zz_misc', so it must exist. The
-- appliance types and their titles are those of the gateway model (011 Rest.Core ApplianceType).
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (1,'ApplianceTypes','zz_misc','Miscellaneous');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (2,'ApplianceTypes','airconditioner','Airconditioner');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (3,'ApplianceTypes','amplifier','Amplifier');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (4,'ApplianceTypes','charger','Charger');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (5,'ApplianceTypes','coffee_maker','Coffee Maker');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (6,'ApplianceTypes','computer_desktop','Desktop Computer');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (7,'ApplianceTypes','computer_notebook','Notebook Computer');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (8,'ApplianceTypes','cooler_water','Water Cooler');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (9,'ApplianceTypes','deepfryer','Deepfryer');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (10,'ApplianceTypes','dishwasher','Dishwasher');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (11,'ApplianceTypes','dryer','Dryer');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (12,'ApplianceTypes','electricfan','Electric fan');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (13,'ApplianceTypes','fax','Fax');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (14,'ApplianceTypes','foodprocessor','Foodprocessor');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (15,'ApplianceTypes','freezer','Freezer');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (16,'ApplianceTypes','game_console','Game Console');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (17,'ApplianceTypes','heater_central','Central Heater');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (18,'ApplianceTypes','heater_electric','Electric Heater');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (19,'ApplianceTypes','hometheater','Home Theater');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (20,'ApplianceTypes','lamp','Lamp');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (21,'ApplianceTypes','lightning','Lightning');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (22,'ApplianceTypes','machine_vending','Vending Machine');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (23,'ApplianceTypes','monitor','Monitor');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (24,'ApplianceTypes','multifunctional','Multifunctional');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (25,'ApplianceTypes','oven','Oven');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (26,'ApplianceTypes','over_microwave','Microwave Oven');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (27,'ApplianceTypes','player_disk','Disc Player');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (28,'ApplianceTypes','printer','Printer');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (29,'ApplianceTypes','projector','Projector');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (30,'ApplianceTypes','pump_heater','Heater Pump');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (31,'ApplianceTypes','pwcentral','Central Meter');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (32,'ApplianceTypes','radio','Radio');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (33,'ApplianceTypes','refrigerator','Refrigerator');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (34,'ApplianceTypes','router','Router');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (35,'ApplianceTypes','satelitedish','Satellite Dish');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (36,'ApplianceTypes','scanner_pc','PC Scanner');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (37,'ApplianceTypes','settop','SetTop Box');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (38,'ApplianceTypes','solarpanel','Solar Panel');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (39,'ApplianceTypes','speakers','Speakers');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (40,'ApplianceTypes','tanningbed','Tanningbed');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (41,'ApplianceTypes','telephone','Telephone');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (42,'ApplianceTypes','toaster','Toaster');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (43,'ApplianceTypes','turbine_wind','Wind Turbine');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (44,'ApplianceTypes','tv','Television');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (45,'ApplianceTypes','vcr','VCR');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (46,'ApplianceTypes','ventilation','Ventilation');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (47,'ApplianceTypes','washingmachine','Washing Machine');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (48,'ApplianceTypes','water_bed','Water Bed');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (49,'ApplianceTypes','water_heater_vessel','Water Heater Vessel');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (50,'ApplianceTypes','watercooker','Watercooker');
INSERT INTO [TextWord] ([ID],[Form],[Code],[en]) VALUES (51,'RoomTypes','zz_misc','Miscellaneous');
