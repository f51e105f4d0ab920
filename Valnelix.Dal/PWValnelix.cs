/*
 * Opens, upgrades, exports and imports the application's database through one static class.
 * PreinitClasses picks a Jet or SQLite source, patches the Setting table and maps the Setting and
 * TextWord classes. InitClasses then calls UpdateStructure, which applies SQL schema steps newer
 * than the stored DatabaseVersion string, and maps every entity, log and relation table.
 * FinishUpgrade later runs upgrade steps that work through the loaded objects and stores the final
 * version string. Export and FullExport write tables as a header line, a '\b'-separated column
 * line and one line per row; FullImport restores such a file table by table, and Import merges one
 * through ImportPhase1's relation maps and an id translation table. Most steps report progress
 * through the static _busyCallback and _step counter, so InitClasses must set the callback before
 * they run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO;
using Valnelix.Util;
using System.Reflection;

namespace Valnelix.Dal
{
    /// <summary>
    /// Static entry point for the data layer. It maps classes to tables, upgrades the schema step
    /// by step, and handles export, backup and import. All state is static, so only one
    /// initialisation or import may run at a time.
    /// </summary>
    public class PWValnelix
    {
        /// <summary>
        /// Progress callback set by InitClasses. Most upgrade and import helpers call it without a
        /// null check, so InitClasses must run before them.
        /// </summary>
        internal static BusyCallBackHandler _busyCallback = null;
        /// <summary>
        /// Running progress counter shared by every step that reports to _busyCallback. It only
        /// grows and is never reset outside InitClasses.
        /// </summary>
        internal static int _step = 0;
  
        /// <summary>
        /// Default for the LicenseFeatureNames setting. FinishUpgrade writes it only when that
        /// setting is empty, and it is stored as given without being read or parsed anywhere in
        /// this class.
        /// </summary>
        private const string _licenseFeatureNames = "PD94bWwgdmVyc2lvbj0iMS4wIiBlbmNvZGluZz0idXRmLTgiPz4NCjxMaWNlbnNlRmVhdHVyZXMgVmVyc2lvbj0iMS4wIiBUeXBlPSJTZXJ2aWNlIiBMYW5ndWFnZT0iZW4iIERhdGU9IjIwMKDqVTXwWKHJLHW3IBR5TYDrOIW4HFVmEb5XXJW1TiRubKPnWEHoj6UwUXSwSnUpOX2wXRBYt7YfF9KrYXAvKhHcIM6ckqtiKLMZuRP9DYNigBRor8AzYWPlosPjIXM0uOZtte1xRr5PEaCwFKJqGOB5dtRzC20cOE7zAmPdlyFeHL2aA9SfZTNsfkHbvaVhPt0NRGG9TgIosALfWSIqi1EhNARVSlQlMU3aEZTNVTEkEFG6zF0epEMrFy7KGQM4ArPtxNSkSYOgc3GhPNKJJoVfIR3fQAJPRNRtADowaR9fvWH8bCQvxPebHSVflizslLodPwVinqRdXSPnbk6sWwWpmOfkLGUkF9NbIkFhhIKjPbthLN6iKFDvSp4OZCL5GiEweBCkKNYtc0XgMPQEIgZjHG0uKQWLqJEcxjZnSAKbH3CsmKWsyzohTWWgnTXiv8F7BpQxbHKifgOvGVqBNcQrWz9GMPV1UhArvWOlOREuf8RxGROMSmOpZQ6xTNYPuhFrdAMvZ0EdsTCtzfwaSNCugUIbs6T9TnYvpFKialXmICxBJhGbYe2ZVTL2XxCacDKcGHBni1LeVGTUJiNtTM3tUNWTdHSfdJSthxUuHf16wQUuF1T0mE0hUYDqflAwI5FbPHFbgAFpq1G3OdWvbokhgxZxtZnoYGQqY9IlYj4+VBdsQTbBKUQ8fDLoEWMwZYL5IxNkLK1bcUH2PtAbWQcvEUG3oZ1wSJxjrB5cK8ivReYbhnQeAAHzpp1qWrMaMYK8MNQaWEYzr0MbiQZoJNObYj5+RLltSVpHDKW1kWXdKDMgNXQ7SlsmUE8hdFW1ZdhwD9UrxyXsDvOJCoAyRQ3doaqnAHNZBLitLQ4pKE1zhJqcYr1KQuVtASJcVCJ5lmAhH81zMV3gWiXtbaNrDK1rW7VfpvFjlaMqDuthKsKxMsNxMP8ojcjuVWGGTQHhhkMxALPaUSgqDYCuDIR4MnDvYy3JPuGoJPDtJBK0vbWlY31dGZ3wXXGishUvNZ6mPsKlbD9xEpGeNX5pEKXbSmBqJO5zxqhjBRAMw89eIWWqqETyZGDabtEpEi3AFDZ2WvFamQPyHCXxy0JlVPXHQpMoYR7pXEOqPIOlVC2tVP0lixZssw4zVMAxTJFkcTPho6R5QvFghwEyNn7RLWK5ErGmuBNoBPLkp7RxDONDNuNtQY8bVXLXnTh6jSFxPDHhHUT1t9DllbVcsyNxULHpxs1uO2r6oL48mBPeSZhsk3FfQpOuULhzjPt0CGYieM3rJlYvpf0gHAHfbV45PIcvNi7+NLsaIGaUYKV4tTGmOLEnSPV4OkHaJC5ngQE3LdT8Fa5sgAXjwR2zVhOzEM8evpfpXZMTfy6hOF9yBYX4rlFsnfKoBOV4AIIPsDDiFOJggQAezoQxITWvSz8JRAT5ZvItoFUaJMOpg6SvBNGSLhZrXU6vTQFNATlhZR7eBE3bNDA7hhGaerAuYDWsqh1zNWNkyqMhKAQteos7Ms4+OJpmDKqDBVX9eROuBXTnLIR4NiGnJJ0ewMV0QcDdlFtdeJDdWXbevICkjyAaQCmMqWAmkMHpRHNrzcEnVIZceg2qHXLbMAUbipKbwOWqfyEfBTJnGARjORQxYLKnsC60lSOmGPlflTOoprPxDtBryBTxUrifKQ0wLIGpDh4XBQX0VcEbdJAfIXHoj5KuDPP5KoUmKL5oZOY0XK2kroN2WAHmkxAbeeHgwAVcA0vvA5jqcriaQNIucXGff4L7XuAxuapkrO5ffDSwYYCcVLEhtrCjFUVcdNqxlLEkznJyrpEzmeDflCRcDWkoPZZnIKV8MyYxRm4ANlGnQSFhUMF5hiUcG53iWJ6xLqArcjNbAX2zRUThrI99rWKndQ53SYU4UFtrRLP3Po8tbFKybddxKINzdIUze1B9VhZjwhktfO8kgNRzVZXhHRTxcDfjvFRkaySkuuUsinOdgNBbWz6DQRM3EeNebVBqWLEvh2GjDTG1KmQoGX2yAFYgDJZusR01wTIjyH08JKY5UVseWIIbmrVjRMQhDgTiHQ5dvgltAOPRrn0uCYBwn2UlaRMeLCDoNs1+IAwmFCwVNEO1hKUaDJYwMSL6TvlwTD2dhXO3BhQ6AZ5cjbP0GKSmruSoizSsyZMeZ2FgpPQ2HVZnEVHqxeOeSQMlkm9tXSKxGw4+KSdgCCxTDAT4qFEtLJAnUFK6HnpmZQ0dcBI3HlSdfJTxeCKjt6C3LUYwoS90ZCK8WUtgCBBobhKnJCDnEPB5Zw6mnBIzqjtqRKCyqWVst2M3CyJfmoTzPIkiFGXgBHJ0EbYnCc7BRtJrEAAoQGB4byWfQ23gTN6gDpDjcdErVI2rLR10NE30RQUjg7S9hZ5jDGNbc4byNQShaPQur8X7ZvQuuugwwbXnpFzjFYChQ1CyLf1+RYuzKVmHTVM0eWCvBIHjDHA6GuYpRI0slSW3QfXgc90nnTdvzyVHp979zc2pZyEcFS2irpfzUIUHzu2mVMEiqQSlvaJlBWqKSdHxFb6BGSZ1FdWkcGUkHXRto8NyBIGJBlNvTX8eHAPZk8e8N6ejHDOxPVgyTNAdgMTtx0H4HwEuafywxuPdvPyoAKBtU1KkHb4+VSvfHTeEUEG4nSNjSYVfOJV9AsPbHI7avFF4YcDrenDgTRKoO6HtlrGNd71xNhDzBZ1zyelxBQWIoo4bJNCjhZIaguLiMVeJGeMfNk0OQP9LbVXkcbGmTuOvjVHqMMQ+YYf=";

        /// <summary>
        /// Consecutive-row state for RowProcessingHandler. These three fields are not reset inside
        /// that method, so a caller must clear them before each pass.
        /// </summary>
        private static int _rphPrevModId;
        /// <summary>
        /// Log address of the last row RowProcessingHandler accepted. A row is a repeat only when
        /// it matches both this value and _rphPrevModId.
        /// </summary>
        private static int _rphPrevLogAddress;
        /// <summary>
        /// Number of rows RowProcessingHandler has rejected as repeats since the caller last
        /// cleared it. The handler only ever increments it.
        /// </summary>
        private static int _rphDupCount;
        /// <summary>
        /// Filled by ImportPhase1 from r_Network_Module: network id in the file mapped to the
        /// module ids in the file that belong to it.
        /// </summary>
        private static Dictionary<int, List<int>> _importnetworkmodulerelation;
        /// <summary>
        /// Reverse map from ImportPhase1: module id in the file mapped to its network id in the
        /// file. The last relation read wins.
        /// </summary>
        private static Dictionary<int, int> _importmodulenetworkrelation;
        /// <summary>
        /// Module id in the file mapped to appliance id in the file, taken from r_Module_Appliance.
        /// The last relation read wins.
        /// </summary>
        private static Dictionary<int, int> _importmoduleappliancerelation;

        /// <summary>
        /// Progress callback. cnt is a running step number and msg may be null when only a tick is
        /// reported. The return value is ignored here.
        /// </summary>
        public delegate int BusyCallBackHandler(int cnt, string msg);
        
        /// <summary>
        /// Options that decide how Import treats records already present in the target database.
        /// </summary>
        public struct ImportSettings
        {
            /// <summary>
            /// Applies when an imported network has the same MCMACAddress as an existing one. True
            /// skips the imported network, or maps it onto the existing one when
            /// NetworksMergeModules is also set; false hard-deletes the existing network and
            /// imports the file's network as a new record.
            /// </summary>
            public bool NetworksIgnoreDuplicates;
            /// <summary>
            /// Used only together with NetworksIgnoreDuplicates or when a network is replaced. It
            /// decides whether modules of a matched network are kept.
            /// </summary>
            public bool NetworksMergeModules;
            /// <summary>
            /// Applies when an imported module matches an existing one, by MAC for types below 1000
            /// or by UUID otherwise. True skips the module and also its appliance; false
            /// hard-deletes the existing module and stores the imported one as a new record.
            /// </summary>
            public bool ModulesIgnoreDuplicates;
            /// <summary>
            /// When true, Stretch, Gateway, Group, Room, Schedule, ScheduleItem and Trigger records
            /// are matched by name instead of UUID. Appliances are never matched in this mode.
            /// </summary>
            public bool IgnoreUuid;
            public bool IgnoreAppliancelessModules;
            /// <summary>
            /// Applies when an imported group matches an existing one by UUID, or by name with
            /// IgnoreUuid. True maps the file's group id to the existing group; false leaves the id
            /// unmapped, so every relation row pointing at that group fails RenumberColumn and is
            /// dropped.
            /// </summary>
            public bool MergeDuplicateGroups;
            /// <summary>
            /// Same rule as MergeDuplicateGroups, applied to rooms: true reuses the existing room
            /// for references in the file, false drops the room and every row that refers to it.
            /// </summary>
            public bool MergeDuplicateRooms;
            /// <summary>
            /// Prefix and postfix are wrapped around an imported name that already exists, before
            /// FindNextName makes it unique.
            /// </summary>
            public string DuplicateNamePrefix;
            /// <summary>
            /// Placed after the imported name, so the candidate passed to FindNextName is
            /// DuplicateNamePrefix + name + DuplicateNamePostfix. For example prefix "Copy " and
            /// empty postfix turn "Lamp" into the candidate "Copy Lamp".
            /// </summary>
            public string DuplicateNamePostfix;
        }

        /// <summary>
        /// Import and export progress. Returning false from a call inside the read loops stops
        /// reading the file early.
        /// </summary>
        public delegate bool ProgressHandler (int total,int current, int pct);
        /// <summary>
        /// Message sink for ImportPhase1 and Import. Both call it with a format string and
        /// arguments and without a null check, so callers of those methods must pass a handler.
        /// </summary>
        public delegate void ProgressMessageHandler (string msg,params object[] args);

        /// <summary>
        /// Lookup tables keyed by type code. They start null and nothing in this class assigns
        /// them; GetApplianceType and GetRoomType read them without a null check.
        /// </summary>
        public static Dictionary<string, PWType> ApplianceTypes = null;
        public static Dictionary<string, PWType> RoomTypes = null;
        public static Dictionary<string, PWType> ModuleTypes = null;
        public static Dictionary<string, PWType> GroupTypes = null;
        public static Dictionary<string, PWType> TariffTypes = null;
        public static Dictionary<string, string> ApplianceImageNames = null;

        /// <summary>
        /// Debug trace hook with an empty body. Every version message passed to it during the
        /// upgrade therefore produces no output.
        /// </summary>
        public static void dbgWrite(string message)
        {
        }

        /// <summary>
        /// Formatted overload of the trace hook. The format string and arguments are accepted and
        /// discarded.
        /// </summary>
        public static void dbgWrite(string message, params object[] list)
        {
        }

        /// <summary>
        /// Unknown type codes fall back to "zz_misc". That code must be present in ApplianceTypes,
        /// or this call recurses without end.
        /// </summary>
        public static PWType GetApplianceType(string nm)
        {
            // TryGetValue on a null dictionary throws, so ApplianceTypes must be filled before the
            // first lookup.
            if( ApplianceTypes.TryGetValue(nm,out PWType ty) )
            {
                return ty;
            }
            else
            {
                // One recursive call with the fallback code. For example an unknown code
                // "toaster_xl" returns the "zz_misc" entry; if "zz_misc" is also missing the call
                // never returns.
                return GetApplianceType("zz_misc");
            }
        }

        /// <summary>
        /// Same fallback rule as GetApplianceType. "zz_misc" must exist in RoomTypes.
        /// </summary>
        public static PWType GetRoomType(string nm)
        {
            // Don't do translation. Should be resolved in API
            if (RoomTypes.TryGetValue(nm, out PWType ty))
            {
                // A known code returns its own entry directly, without touching the fallback.
                return ty;
            }
            else
            {
                // Unknown room codes resolve to the "zz_misc" entry through one recursive call,
                // the same way as appliance codes.
                return GetRoomType("zz_misc");
            }
        }

        /// <summary>
        /// Runs before InitClasses. It picks the database driver, applies the earliest Setting
        /// table patches, and returns the stored DatabaseVersion string.
        /// </summary>
        public static string PreinitClasses (string datasource, string language,ITranslate translator)
        {
            // Any data source string containing "microsoft.jet" is treated as Jet. Everything else
            // is opened as SQLite.
            bool sqlClient = datasource.ToLower().Contains("microsoft.jet");
            // The same sqlClient flag chooses the driver here and, further down, whether the
            // Jet-only Setting and ScheduleItem patches run at all.
            if(sqlClient)
            {
                PWDBObject.SetDataSource(datasource);
            }
            else
            {
                PWDBObject.SetSqliteDataSource(datasource);
            }
            // The class layer is initialised with the language and translator after the data
            // source is set and before any class is mapped to a table.
            PWClassObject.Init(language,translator);

            // The patches in this block use Jet syntax such as #date# literals and Text(n). The
            // result of each ALTER ... ADD COLUMN gates its follow-up queries, so a fill runs only
            // on the start where the column is first added.
            if(sqlClient)
            {
                // Check if we need to update database instantly
                if(PWDBObject.ForceQuery("ALTER TABLE [Setting] ADD COLUMN [Name] Text(80)"))
                {
                    // Name is seeded from Description only on the start that created the Name
                    // column; later starts skip both updates.
                    PWDBObject.ForceQuery("UPDATE [Setting] SET [Name]=[Description]");
                    // Language values stored as "nl-NL" are shortened to "nl" in the same one-time
                    // pass.
                    PWDBObject.ForceQuery("UPDATE [Setting] SET [Value]='nl' WHERE [Value] = 'nl-NL'");
                }
                // The DeletedDate and Status columns are added only in the same run that first
                // adds CreatedDate.
                if(PWDBObject.ForceQuery("ALTER TABLE [Setting] ADD COLUMN [CreatedDate] DATE DEFAULT #2007-01-01#"))
                {
                    PWDBObject.ForceQuery("ALTER TABLE [Setting] ADD COLUMN [DeletedDate] DATE DEFAULT #2007-01-01#");
                    // Existing rows get CreatedDate 2007-06-01, which is later than the
                    // DeletedDate default 2007-01-01. Since a row counts as deleted when
                    // DeletedDate is on or after CreatedDate, as Import tests it, these rows stay
                    // live.
                    PWDBObject.ForceQuery("UPDATE [Setting] SET [CreatedDate]=#2007-06-01#");
                    PWDBObject.ForceQuery("ALTER TABLE [Setting] ADD COLUMN [Status] INT DEFAULT 1");
                    // Status 1 is written explicitly for existing rows; rows inserted later take
                    // the column default of 1.
                    PWDBObject.ForceQuery("UPDATE [Setting] SET [Status]=1");
                }
                // This runs every start. Rows with a null DeletedDate get the sentinel default so
                // date comparisons elsewhere never meet null.
                PWDBObject.ForceQuery("UPDATE [Setting] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");

                if( PWDBObject.ForceQuery("ALTER TABLE [Setting] ADD COLUMN [ChangedDate] DATE DEFAULT #2007-06-01#") )
                {
                    // Only the start that adds ChangedDate stamps existing rows, using SQLNow as
                    // the current time; new rows take the 2007-06-01 default.
                    PWDBObject.ForceQuery(string.Format("UPDATE [Setting] SET [ChangedDate]={0} WHERE [ChangedDate] IS NULL",PWDBObject.SQLNow));
                }
                // AddUuidToTable checks _busyCallback for null before reporting, which matters
                // here because PreinitClasses runs before InitClasses sets the callback.
                AddUuidToTable("Setting");
                // ScheduleItem gets ChangedDate here with no follow-up fill; existing rows are
                // left to the column default.
                PWDBObject.ForceQuery("ALTER TABLE [ScheduleItem] ADD COLUMN [ChangedDate] DATE DEFAULT #2007-06-01#");
                AddUuidToTable("ScheduleItem");
            }

            // Setting and TextWord must be mapped before PWSetting.GetByName below can read
            // DatabaseVersion.
            PWClassObject.SetTableName(typeof(PWSetting), "Setting", "setting");
            new PWSetting().Init();
            //
            // Init translation table
            //
            PWClassObject.SetTableName(typeof(PWTranslation), "TextWord", "translation");
            // TextWord is mapped and initialised in the same call as Setting, before the version
            // is read.
            new PWTranslation().Init();

            // Remove dummy empty setting records:
            PWDBObject.ForceQuery("DELETE FROM [Setting] WHERE TRIM([Value])=''");

            // Get the database version
            PWSetting dbversion = PWSetting.GetByName("DatabaseVersion");
            // The version is a "yyyy-MM-dd" string. Callers compare it lexically, which matches
            // date order only in this exact format.
            string dbttimestamp = dbversion.String;

            // The returned string is the stored version before any upgrade; InitClasses reads
            // DatabaseVersion again through UpdateStructure.
            return dbttimestamp;
        }

        /// <summary>
        /// Runs the schema upgrade and then maps every class to its table and relation tables. The
        /// order matters: UpdateStructure must finish before Init reads the tables.
        /// </summary>
        public static string InitClasses (BusyCallBackHandler busyhandler)
        {
            try
            {
                // _step restarts at 0 for each initialisation, so progress numbers count from the
                // start of this call.
                _step = 0;
                // busyhandler must not be null: it is invoked immediately below, and
                // UpdateStructure, CreateRelation, ConvertRelation, CleanupTable and the import
                // methods call it without a check.
                _busyCallback =busyhandler;
                // The first progress report also fixes the callback every later step depends on.
                _busyCallback(_step++,"Init database");

                // Check database structure
                string dbttimestamp = UpdateStructure();
                // A null message reports progress without changing the displayed text.
                _busyCallback(_step++, null);

                // Each entity class is mapped to its table and a short name and then initialised.
                // Every class used by the relation registrations below must be mapped before those
                // calls.
                PWClassObject.SetTableName(typeof(PWGateway),"Gateway","gateway");
                new PWGateway().Init();

                PWClassObject.SetTableName(typeof(PWStretch), "Stretch", "stretch"); 
                new PWStretch().Init();

                PWClassObject.SetTableName(typeof(PWNetwork), "Network", "network");
                new PWNetwork().Init();

                PWClassObject.SetTableName(typeof(PWModule), "Module", "module");
                new PWModule().Init();

                PWClassObject.SetTableName(typeof(PWAppliance), "Appliance", "appliance");
                new PWAppliance().Init();

                PWClassObject.SetTableName(typeof(PWRoom), "Room", "room");
                new PWRoom().Init();

                PWClassObject.SetTableName(typeof(PWGroup), "Group", "group");
                new PWGroup().Init();

                PWClassObject.SetTableName(typeof(PWSchedule), "Schedule", "schedule");
                new PWSchedule().Init();
 
                PWClassObject.SetTableName(typeof(PWTariff), "Tariff", "tariff");
                new PWTariff().Init();

                // Init modules data buffer table
                //
                PWDataObject.SetTableName(typeof(PWPowerModuleLog), "Module_Data_Buffer");
                // Log and buffer classes are mapped through PWDataObject.SetTableName, which takes
                // only a table name, unlike the entity classes above.
                new PWPowerModuleLog().Init();

                // Init sensor data buffer table
                //
                PWDataObject.SetTableName(typeof(PWSensorModuleLog), "Sensor_Data_Buffer");
                new PWSensorModuleLog().Init();

                // Init module scan log
                //
                PWDataObject.SetTableName(typeof(PWScanLog), "Scan_Log");
                new PWScanLog().Init();
                
                // Init sense log
                //
                PWDataObject.SetTableName(typeof(PWSenseLog), "Sense_Log");
                new PWSenseLog().Init();
 
                // Init sensor log
                //
                PWDataObject.SetTableName(typeof(PWSensorLog), "Sensor_Log");
                // PWSensorLog and PWCO2Log share the Sensor_Log table. Only PWCO2Log is
                // initialised here.
                PWDataObject.SetTableName(typeof(PWCO2Log), "Sensor_Log");
                new PWCO2Log().Init();

                // Init pulse log
                //
                PWDataObject.SetTableName(typeof(PWPulseLog), "Pulse_Log");
                new PWPulseLog().Init();
                
                // Init appliance logs
                //
                PWDataObject.SetTableName(typeof(PWApplianceLog), "Appliance_Log");
                new PWApplianceLog().Init();
 
                PWDataObject.SetTableName(typeof(PWMinuteLog), "Minute_Log");
                new PWMinuteLog().Init();
                

                // Init types info buffer
                //
                PWDataObject.SetTableName(typeof(PWType), "Types");
                // PWType is initialised through a static call, not through a new instance as the
                // other classes are.
                PWType.Init();

                // Init Personal Info tabe
                //
                PWClassObject.SetTableName(typeof(PWPersonalInfo), "PersonalInfo", "personalinfo");
                new PWPersonalInfo().Init();

                // Init script tables
                //
                PWClassObject.SetTableName(typeof(PWScheduleItem), "ScheduleItem", "scheduleitem");
                // ScheduleItem and Trigger are mapped after Schedule, Group and Module, the
                // classes that own them in the relations below.
                new PWScheduleItem().Init();
 
                PWClassObject.SetTableName(typeof(PWTrigger), "Trigger", "trigger");
                new PWTrigger().Init();
                
                //
                // Create relations
                //
                PWClassObject.SetParentChildRelation(typeof(PWNetwork),typeof(PWModule),"r_Network_Module");
                PWClassObject.SetParentChildRelation(typeof(PWModule),typeof(PWAppliance),"r_Module_Appliance");
                PWClassObject.SetParentChildRelation(typeof(PWRoom),typeof(PWAppliance),"r_Room_Appliance");

                PWClassObject.SetParentChildRelation(typeof(PWSchedule),typeof(PWScheduleItem),"r_Schedule_ScheduleItem");
                PWClassObject.SetParentChildRelation(typeof(PWAppliance),typeof(PWScheduleItem),"r_Appliance_ScheduleItem");
                PWClassObject.SetParentChildRelation(typeof(PWGroup),typeof(PWScheduleItem),"r_Group_ScheduleItem");
                
                PWClassObject.SetParentChildRelation(typeof(PWGroup),typeof(PWTrigger),"r_Group_Trigger");
                PWClassObject.SetParentChildRelation(typeof(PWRoom),typeof(PWModule),"r_Room_Module");
                PWClassObject.SetParentChildRelation(typeof(PWModule),typeof(PWTrigger),"r_Module_Trigger");
                // Group to Appliance is registered as a plain relation, not a parent-child one.
                PWClassObject.SetRelation(typeof(PWGroup),typeof(PWAppliance),"r_Group_Appliance");

                // r_Gateway_Module is created in the 2012-01-02 step; the other Gateway relation
                // tables are created by CreateRelation near the end of UpdateStructure, which runs
                // earlier in this method.
                PWClassObject.SetParentChildRelation(typeof(PWGateway), typeof(PWModule), "r_Gateway_Module");
                PWClassObject.SetParentChildRelation(typeof(PWGateway), typeof(PWAppliance), "r_Gateway_Appliance");
                PWClassObject.SetParentChildRelation(typeof(PWGateway), typeof(PWGroup), "r_Gateway_Group");
                PWClassObject.SetParentChildRelation(typeof(PWGateway), typeof(PWRoom), "r_Gateway_Room");
                PWClassObject.SetParentChildRelation(typeof(PWGateway), typeof(PWTrigger), "r_Gateway_Trigger");
                PWClassObject.SetParentChildRelation(typeof(PWGateway), typeof(PWNetwork), "r_Gateway_Network");
                PWClassObject.SetParentChildRelation(typeof(PWGateway), typeof(PWSchedule), "r_Gateway_Schedule");

                // Returns the version reached by UpdateStructure, not the one stored at
                // PreinitClasses time.
                return dbttimestamp;
            }
            catch(System.Exception e)
            {
                throw e;
            }
        }
        
        /// <summary>
        /// Each property returns the class's static List property as it stands, with no loading or
        /// filtering here.
        /// </summary>
        public static IList<PWNetwork> Networks { get { return PWNetwork.List; } }
        public static IList<PWModule> Modules { get { return PWModule.List; } }
        public static IList<PWAppliance> Appliances { get { return PWAppliance.List; } }
        public static IList<PWGroup> Groups { get { return PWGroup.List; } }
        public static IList<PWRoom> Rooms { get { return PWRoom.List; } }
        public static IList<PWSchedule> Schedules { get { return PWSchedule.List; } }
        public static IList<PWTariff> Tariffs { get { return PWTariff.List; } }
        public static IList<PWTrigger> Triggers { get { return PWTrigger.List; } }

        /// <summary>
        /// Newest schema version this code understands. FinishUpgrade sets it and refuses databases
        /// that are newer.
        /// </summary>
        public static string LastSupportedDbVersion { get; protected set; }

        /// <summary>
        /// Set by the 2012-06-01 step of FinishUpgrade. It is cleared there once all appliance
        /// totals have been recalculated.
        /// </summary>
        public static bool RecalculateApplianceLogs { get; internal set; }

        /// <summary>
        /// Adapter that turns data layer progress callbacks into _busyCallback ticks. The counts
        /// passed in are ignored.
        /// </summary>
        private static int _progressCallBackHandler(int cnt,int ix)
        {
            // Each data-layer progress call becomes one tick with a null message. The count and
            // index passed in are not used, and 0 is returned every time.
            _busyCallback(_step++,null);
            return 0;
        }

        /// <summary>
        /// Applies every schema step newer than the stored DatabaseVersion, in date order, then
        /// runs checks on every start. Each block tests the original stored version, so a single
        /// start can run many steps.
        /// </summary>
        public static string UpdateStructure()
        {
            // dbversion stays in use until the end of the method, where assigning its String
            // stores the version reached.
            PWSetting dbversion = PWSetting.GetByName("DatabaseVersion");

            string dbttimestamp = dbversion.String;
            // Tracks the newest step applied so far. It is written back as DatabaseVersion only at
            // the end, so a throw part way leaves the old version and the steps run again next
            // start.
            string fnttimestamp = dbttimestamp;
            // Sentinel date used by the normalisation queries further down for dates that are "not
            // set".
            string valnelixEpoch = PWDBObject.ToSQLDate(Constant.VALNELIX_EPOCH);
            
            try
            {
                // From here, progress reports raised inside the data layer become _busyCallback
                // ticks. The handler is removed again near the end of the successful path.
                PWDataObject.SetProgressHandler(new PWDataObject.ProgressCallBackHandler(_progressCallBackHandler));

                dbgWrite("DAL: Current database version:{0}",dbttimestamp);

                // Data adustment
                //
                if(!PWDBObject.IsSql && !PWDBObject.IsSqlite)
                { 
                    // Update database to version "2007-11-01"
                    if(dbttimestamp.CompareTo("2007-11-01")<0)
                    {
                        // Every dated step in this branch runs only for Jet databases. SQL and
                        // SQLite databases skip straight past it, so for them fnttimestamp only
                        // moves through the "2012-02-04" step that follows the branch.
                        _busyCallback(_step++,"Updating database");
                        // fnttimestamp is overwritten by each step that runs, so after the branch
                        // it holds the label of the last step entered.
                        fnttimestamp="2007-11-01";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Title] = 'E-mail' WHERE [Title] = 'Email'");
                        // The Title of the row whose Description is 'sendInfo_info' is replaced by
                        // a fixed consent text.
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Title] = 'Door het aanvinken stemt u in met het gebruik van uw persoonsgegevens voor direct marketingdoeleinden van Valnelix en/of haar business partners.' WHERE [Description] = 'sendInfo_info'");
                        PWDBObject.ForceQuery("UPDATE [Appliance_type] SET [Image]='appliance' WHERE [Code]='zz_misc'");
                        // Deleting before inserting leaves exactly one NewestDownloadedFile row
                        // with an empty value, whatever rows existed before.
                        PWDBObject.ForceQuery("DELETE FROM [Setting] WHERE [Description]='NewestDownloadedFile'");
                        PWDBObject.ForceQuery("INSERT INTO [Setting] ([Description], [Value]) VALUES ('NewestDownloadedFile','')");
                    }
                    // Update database to version "2007-12-06"
                    if(dbttimestamp.CompareTo("2007-12-06")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2007-12-06";
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);

                        // Uses Jet type names long and double. The 2009-01-01 step drops a table
                        // with this name again.
                        PWDBObject.ForceQuery("CREATE TABLE [Module_Log_Buffer] (ModuleID long, LogHour long, LogDate date,LogDayHour long,CorrectedTicks double, CorrectedkWh double)");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [ResetDate] DateTime DEFAULT #2007-01-01#");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [DoNotSwitch] INT DEFAULT 0");
                    }
                    // Update database to version "2007-12-19"
                    if(dbttimestamp.CompareTo("2007-12-19")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2007-12-19";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);

                        // Counter_1 to Counter_24 exist one per hour. This loop only retypes them;
                        // they are renamed later, in the 2009-01-01 step.
                        for (int ix=1;ix<=24;ix++)
                        {
                            string colname="Counter_" + ix.ToString();
                            PWDBObject.ForceQuery("ALTER TABLE [Appliance_log] ALTER COLUMN [" + colname + "] DOUBLE  DEFAULT 0");
                        }
                    }
                    // Update database to version "2007-12-26"
                    if(dbttimestamp.CompareTo("2007-12-26")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2007-12-26";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);

                        // LastReceivedAbsHour replaces the column spelled LastReseivedAbsHour; the
                        // two lines below move the values across.
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [LastReceivedAbsHour] INT DEFAULT 0");
                        // The new column is filled from the old spelling before that column is
                        // dropped. Reversing these lines would lose the values.
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [LastReceivedAbsHour]=[LastReseivedAbsHour]");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] DROP COLUMN [LastReseivedAbsHour]");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [NotInNetwork] INT DEFAULT 0");
                        // Any NotInNetwork value other than 1 becomes 0, so the column ends up
                        // holding 0 or 1 for non-null rows.
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [NotInNetwork]=0 WHERE [NotInNetwork]<>1");
                    }                    
                    // Update database to version "2008-01-24"
                    if(dbttimestamp.CompareTo("2008-01-24")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2008-01-24";
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);

                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Description] = 'Town' WHERE [Description] = 'City'");
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Description] = 'SendInfo' WHERE [Description] = 'sendinfo'");
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Description] = 'SendInfo_text' WHERE [Description] = 'sendinfo_info'");
                        // Title and Index are dropped only after the Description renames above,
                        // which are the values later code matches on.
                        PWDBObject.ForceQuery("ALTER TABLE [PersonalInfo] DROP COLUMN [Title]");
                        PWDBObject.ForceQuery("ALTER TABLE [PersonalInfo] DROP COLUMN [Index]");
                    }
                    // Update database to version "2008-02-14"
                    if(dbttimestamp.CompareTo("2008-02-14")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2008-02-14";
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);

                        PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [LastPing] INT DEFAULT 0");
                        // Existing modules get LastPing 0 explicitly; the 2009-05-03 step drops
                        // this column again.
                        PWDBObject.ForceQuery("UPDATE [Module] SET [LastPing] = 0");
                    }
                    // Update database to version "2008-03-27"
                    if(dbttimestamp.CompareTo("2008-03-27")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2008-03-27";
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);
 
                        // The old buffer and its rows are discarded and the table is recreated
                        // with four AbsHour and UsagekWh slots per row plus a Processed date.
                        PWDBObject.ForceQuery("DROP TABLE [Module_Data_Buffer]");
                        PWDBObject.ForceQuery("CREATE TABLE [Module_Data_Buffer] ([ModuleID] INT DEFAULT 0, [LogAddress] INT DEFAULT 0, [AbsHour0] INT DEFAULT 0, [UsagekWh0] FLOAT DEFAULT 0, [AbsHour1] INT DEFAULT 0, [UsagekWh1] FLOAT DEFAULT 0, [AbsHour2] INT DEFAULT 0, [UsagekWh2] FLOAT DEFAULT 0, [AbsHour3] INT DEFAULT 0, [UsagekWh3] FLOAT DEFAULT 0, [Processed] DATE DEFAULT #2007-01-01# )");
                        PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [LogAddress] INT DEFAULT 0");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [FirstLogAddress] INT DEFAULT 0");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [LastReceivedLogAddress] INT DEFAULT 0");
                        string query="";
                        // Rescales every hourly counter. For example a stored value of
                        // 1688178.66948 becomes 1.0. Values below 0.001 are left as they are.
                        for (int ix=1;ix<=24;ix++)
                        {
                            query=string.Format("UPDATE [Appliance_Log] SET [Counter_{0}]=[Counter_{0}]/1688178.66948 WHERE [Counter_{0}]>={1}",ix.ToString(),"0.001");
                            PWDBObject.ForceQuery(query);
                        }
                        // The peak and offpeak counters get the same divisor and the same 0.001
                        // threshold as the hourly counters, using the column suffix instead of an
                        // hour number.
                        query=string.Format("UPDATE [Appliance_Log] SET [Counter_{0}]=[Counter_{0}]/1688178.66948 WHERE [Counter_{0}]>={1}","peak","0.001");
                        PWDBObject.ForceQuery(query);
                        query=string.Format("UPDATE [Appliance_Log] SET [Counter_{0}]=[Counter_{0}]/1688178.66948 WHERE [Counter_{0}]>={1}","offpeak","0.001");
                        PWDBObject.ForceQuery(query);
                    }
                    // Update database to version "2008-05-25"
                    if(dbttimestamp.CompareTo("2008-05-25")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2008-05-25";
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);

                        // added for driver compatibility with GUI
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [PowerOn] INT");
                        // Existing appliances get PowerOn 0; the 2009-03-03 step drops the column
                        // again.
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [PowerOn]=0");

                        PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [RelayClosed] INT");
                        // RelayClosed starts at 0 for every module and is dropped again in the
                        // 2009-04-02 step.
                        PWDBObject.ForceQuery("UPDATE [Module] SET [RelayClosed]=0");

                        PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [AbsHour] INT");
                        // AbsHour starts at 0 here and is turned into LogDate by the 2009-01-01
                        // step before being dropped.
                        PWDBObject.ForceQuery("UPDATE [Module] SET [AbsHour]=0");

                        // added for improved version / bootload info
                        PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [MACAddress] TEXT(32)");
                        // MACAddress is copied from NetworkAddress before NetworkAddress is
                        // dropped.
                        PWDBObject.ForceQuery("UPDATE [Module] SET [MACAddress]=[NetworkAddress]");
                        PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [NetworkAddress]");
                    }
                    // Update database to version "2008-06-03"
                    if(dbttimestamp.CompareTo("2008-06-03")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2008-06-03";
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);
 
                        // indexes for pbulsing software
                        PWDBObject.ForceQuery("CREATE INDEX LogDate_ix ON [Appliance_Log] ([LogDate])");
                        // These two indexes serve lookups by date and by appliance on the log
                        // table; the third indexes the buffer by module.
                        PWDBObject.ForceQuery("CREATE INDEX ApplianceId_ix ON [Appliance_Log] ([ApplianceID])");
                        PWDBObject.ForceQuery("CREATE INDEX ModuleID_ix ON [Module_Data_Buffer] ([ModuleID])");
                    }
                    // Update database to version "2008-06-21"
                    if(dbttimestamp.CompareTo("2008-06-21")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2008-06-21";
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);
                        
                        // The follow-up UPDATE runs only when the column was actually added on
                        // this start.
                        if(PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [LastCompleteAddress] INT"))
                        {
                            PWDBObject.ForceQuery("UPDATE [Module] SET [LastCompleteAddress]=0");
                        }
                        // CO2 supported
                        PWDBObject.ForceQuery("UPDATE [Setting] SET [Description]='kgCO2PerkWh' WHERE [Description]='CO2multi'");
                        
                        // Band-width, sensormode
                        if(PWDBObject.ForceQuery("ALTER TABLE [Schedule] ADD COLUMN [Disabled] INT"))
                        {
                            PWDBObject.ForceQuery("UPDATE [Schedule] SET [Disabled]=0");
                        }
                        // XmlOrder is only set where it is still 0, so an order chosen earlier is
                        // kept.
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [XmlOrder]=11 WHERE [Description]='SendInfo' AND [XmlOrder]=0");
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [XmlOrder]=10 WHERE [Description]='Country' AND [XmlOrder]=0");
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Type]='T' WHERE [Description]='Number'");
                        // The NumberPostfix row is removed while Number becomes a text field in
                        // the line above.
                        PWDBObject.ForceQuery("DELETE FROM [PersonalInfo] WHERE [Description]='NumberPostfix'");
                    }

                    // Update database to version "2009-01-01"
                    if(dbttimestamp.CompareTo("2009-01-01")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2009-01-01";
                        // This message logs the old version rather than fnttimestamp.
                        dbgWrite("DAL: Updating database to version {0}",dbttimestamp);
                       
                        // Update settings table
                        PWDBObject.ForceQuery("UPDATE [Setting] SET [Name]=[Description]");
                        // Description is dropped only after Name is filled from it. Every table
                        // block below repeats this copy-then-drop order.
                        PWDBObject.ForceQuery("ALTER TABLE [Setting] DROP COLUMN [Description]");

                        // Update module table
                        if(PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [Name] Text(80)"))
                        {
                            // Each table block below reports its own progress tick and runs only
                            // on the start where its Name column is first added, so a repeated
                            // start skips the whole block.
                            _busyCallback(_step++,"Updating database");
                        
                            PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [Description]");
                            // The default module name is the last 6 characters of the MAC. For
                            // example "000D6F0000123ABC" gives "123ABC".
                            PWDBObject.ForceQuery("UPDATE [Module] SET [Name]=RIGHT([MACAddress],6)");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [TotalUsage] FLOAT DEFAULT 0");
                            // Each renamed column is added, filled from the old column and only
                            // then is the old column dropped.
                            PWDBObject.ForceQuery("UPDATE [Module] SET [TotalUsage]=[CounterTotal]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [CounterTotal]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [OffNoise] FLOAT DEFAULT 0");
                            PWDBObject.ForceQuery("UPDATE [Module] SET [OffNoise]=[OffRuis]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [OffRuis]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [OffTotal] FLOAT DEFAULT 0");
                            PWDBObject.ForceQuery("UPDATE [Module] SET [OffTotal]=[OffTot]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [OffTot]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [FirstSeenLogAddress] INT DEFAULT 0");
                            // FirstSeenLogAddress starts at 1 for every existing module.
                            PWDBObject.ForceQuery("UPDATE [Module] SET [FirstSeenLogAddress]=1");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [LastSeenDate] DATE DEFAULT #2000-01-01#");
                            PWDBObject.ForceQuery("UPDATE [Module] SET [LastSeenDate]=[CommunicationDate]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [CommunicationDate]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [LastInfoDate] DATE DEFAULT #2000-01-01#");
                            // LastInfoDate is seeded from FirstSeenDate.
                            PWDBObject.ForceQuery("UPDATE [Module] SET [LastInfoDate]=[FirstSeenDate]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [NetworkID] INT");
                            // NetworkID is set to 0 on every module. In the 2009-05-04 step
                            // ConvertRelation("Network","Module") reads this column into
                            // r_Network_Module and drops it.
                            PWDBObject.ForceQuery("UPDATE [Module] SET [NetworkID]=0");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [LogDate] DATE DEFAULT #2000-01-01#");
                            // Absolute hour counts are turned into dates by adding them as hours
                            // to 2007-06-01. For example 24 gives 2007-06-02 00:00.
                            PWDBObject.ForceQuery("UPDATE [Module] SET [LogDate]=DateAdd('h',[AbsHour],#2007-06-01#)");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [AbsHour]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [FWVersion] DATE DEFAULT #2000-01-01#");
                            // FWVersion takes over the old TimeStamp value, which the
                            // ProtocolVersion split below is based on.
                            PWDBObject.ForceQuery("UPDATE [Module] SET [FWVersion]=[TimeStamp]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [TimeStamp]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [Version]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [ProtocolVersion] TEXT(10) DEFAULT ''");
                            // FWVersion splits the protocol: before 2008-10-01 is "1.0", on or
                            // after is "2.0".
                            PWDBObject.ForceQuery("UPDATE [Module] SET [ProtocolVersion]='1.0' WHERE [FWVersion]<#2008-10-01#");
                            PWDBObject.ForceQuery("UPDATE [Module] SET [ProtocolVersion]='2.0' WHERE [FWVersion]>=#2008-10-01#");
                            // ScheduleID is dropped here; the 2009-05-04 step issues the same drop
                            // again.
                            PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [ScheduleID]");
                        }
                        
                        // Update appliance table
                        if(PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [Name] Text(80)"))
                        {
                            _busyCallback(_step++,"Updating database");

                            PWDBObject.ForceQuery("UPDATE [Appliance] SET [Name]=[Description]");
                            PWDBObject.ForceQuery("ALTER TABLE [Appliance] DROP COLUMN [Description]");
                            PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [FirstSeenDate] DATE DEFAULT #2000-01-01#");
                            // Same hour-offset conversion as for modules: FirstAbsHour 48 becomes
                            // 2007-06-03 00:00.
                            PWDBObject.ForceQuery("UPDATE [Appliance] SET [FirstSeenDate]=DateAdd('h',[FirstAbsHour],#2007-06-01#)");
                            PWDBObject.ForceQuery("ALTER TABLE [Appliance] DROP COLUMN [FirstAbsHour]");
                            PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [LastSeenDate] DATE DEFAULT #2000-01-01#");
                            // LastSeenDate is set to the fixed 2000-01-01 for every appliance
                            // rather than derived from a stored value.
                            PWDBObject.ForceQuery("UPDATE [Appliance] SET [LastSeenDate]=#2000-01-01#");
                            PWDBObject.ForceQuery("ALTER TABLE [Appliance] DROP COLUMN [LastReceivedAbsHour]");
                            PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [TotalUsage] FLOAT DEFAULT 0");
                            PWDBObject.ForceQuery("UPDATE [Appliance] SET [TotalUsage]=[CounterTotal]");
                            PWDBObject.ForceQuery("ALTER TABLE [Appliance] DROP COLUMN [CounterTotal]");
                            PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [Status] INT DEFAULT 0");
                            // Status 1 marks every existing appliance as live; the 2009-05-01 step
                            // treats Status below 0 as deleted.
                            PWDBObject.ForceQuery("UPDATE [Appliance] SET [Status]=1");
                            PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [DST] INT DEFAULT 0");
                            PWDBObject.ForceQuery("UPDATE [Appliance] SET [DST]=0");
                        }
                        
                        // Update Room table
                        if(PWDBObject.ForceQuery("ALTER TABLE [Room] ADD COLUMN [Name] Text(80)"))
                        {
                            _busyCallback(_step++,"Updating database");
                            
                            PWDBObject.ForceQuery("UPDATE [Room] SET [Name]=[Description]");
                            PWDBObject.ForceQuery("ALTER TABLE [Room] DROP COLUMN [Description]");
                            PWDBObject.ForceQuery("ALTER TABLE [Room] ADD COLUMN [Type] Text(50)");
                            // Every existing room gets the fallback type code that GetRoomType
                            // also falls back to.
                            PWDBObject.ForceQuery("UPDATE [Room] SET [Type]='zz_misc'");
                            PWDBObject.ForceQuery("ALTER TABLE [Room] ADD COLUMN [Status] INT DEFAULT 0");
                            PWDBObject.ForceQuery("UPDATE [Room] SET [Status]=1");
                       }
                        
                        // Update Group table
                        if(PWDBObject.ForceQuery("ALTER TABLE [Group] ADD COLUMN [Name] Text(80)"))
                        {
                            _busyCallback(_step++,"Updating database");

                            PWDBObject.ForceQuery("UPDATE [Group] SET [Name]=[Description]");
                            PWDBObject.ForceQuery("ALTER TABLE [Group] DROP COLUMN [Description]");
                            PWDBObject.ForceQuery("ALTER TABLE [Group] ADD COLUMN [Status] INT DEFAULT 0");
                            PWDBObject.ForceQuery("UPDATE [Group] SET [Status]=1");
                        }
                        
                        // Update Schedule table
                        if(PWDBObject.ForceQuery("ALTER TABLE [Schedule] ADD COLUMN [Name] Text(80)"))
                        {
                            _busyCallback(_step++,"Updating database");

                            PWDBObject.ForceQuery("UPDATE [Schedule] SET [Name]=[Description]");
                            PWDBObject.ForceQuery("ALTER TABLE [Schedule] DROP COLUMN [Description]");
                            PWDBObject.ForceQuery("ALTER TABLE [Schedule] ADD COLUMN [Status] INT DEFAULT 0");
                            // The Disabled column added in the 2008-06-21 step is dropped and
                            // every schedule gets Status 1.
                            PWDBObject.ForceQuery("ALTER TABLE [Schedule] DROP COLUMN [Disabled]");
                            PWDBObject.ForceQuery("UPDATE [Schedule] SET [Status]=1");
                        }
                        
                        // Update Module_Data_Buffer table
                        if(PWDBObject.ForceQuery("ALTER TABLE [Module_Data_Buffer] ADD COLUMN [LogDate0] DATE DEFAULT #2007-01-01#"))
                        {
                            _busyCallback(_step++,"Updating database");

                            PWDBObject.ForceQuery("ALTER TABLE [Module_Data_Buffer] ADD COLUMN [LogDate1] DATE DEFAULT #2007-01-01#");
                            PWDBObject.ForceQuery("ALTER TABLE [Module_Data_Buffer] ADD COLUMN [LogDate2] DATE DEFAULT #2007-01-01#");
                            PWDBObject.ForceQuery("ALTER TABLE [Module_Data_Buffer] ADD COLUMN [LogDate3] DATE DEFAULT #2007-01-01#");
                            
                            PWDBObject.ForceQuery("ALTER TABLE [Module_Data_Buffer] DROP COLUMN [Retries]");
                            // Dropping and re-adding Retries resets the counter for every buffered
                            // row; the UPDATE below also writes 0 explicitly.
                            PWDBObject.ForceQuery("ALTER TABLE [Module_Data_Buffer] ADD COLUMN [Retries] INT DEFAULT 0");

                            // Converts all four AbsHour slots to LogDate slots with the same base
                            // date before the AbsHour columns are dropped.
                            PWDBObject.ForceQuery("UPDATE [Module_Data_Buffer] SET [LogDate0]=DateAdd('h',[AbsHour0],#2007-06-01#),[LogDate1]=DateAdd('h',[AbsHour1],#2007-06-01#),[LogDate2]=DateAdd('h',[AbsHour2],#2007-06-01#),[LogDate3]=DateAdd('h',[AbsHour3],#2007-06-01#),[Retries]=0");
                            
                            // Module_data_buffer here names the same table as Module_Data_Buffer
                            // above, since Jet table names are not case sensitive.
                            PWDBObject.ForceQuery("ALTER TABLE [Module_data_buffer] DROP COLUMN [AbsHour0]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module_data_buffer] DROP COLUMN [AbsHour1]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module_data_buffer] DROP COLUMN [AbsHour2]");
                            PWDBObject.ForceQuery("ALTER TABLE [Module_data_buffer] DROP COLUMN [AbsHour3]");
                        }

                        // Create Module_Data_Buffer_Processed
                        PWDBObject.ForceQuery("CREATE TABLE [Module_Data_Buffer_Processed] ([ModuleID] INT DEFAULT 0, [LogAddress] INT DEFAULT 0, [LogDate0] DATE, [UsagekWh0] FLOAT DEFAULT 0, [LogDate1] DATE, [UsagekWh1] FLOAT DEFAULT 0,[LogDate2] DATE, [UsagekWh2] FLOAT DEFAULT 0,[LogDate3] DATE, [UsagekWh3] FLOAT DEFAULT 0, [Processed] DATE DEFAULT #2007-01-01# )");
                        // Create Network table
                        PWDBObject.ForceQuery("DROP TABLE [Network]");
                        // The Network table is dropped and created empty, so any earlier network
                        // rows are not carried over.
                        PWDBObject.ForceQuery("CREATE TABLE [Network] ([ID] COUNTER, [Name] TEXT(50), [MCMACAddress] TEXT(32), [NCMACAddress] TEXT(32),[Status] INT DEFAULT 0)");
                        
                        // Create new Type table
                        PWDBObject.ForceQuery("DROP TABLE [Types]");
                        // The new Types table is built from Appliance_type. Room types and the
                        // fixed module types are added only if that copy succeeds.
                        if(PWDBObject.ForceQuery("SELECT * INTO [Types] FROM [Appliance_type]"))
                        {
                            _busyCallback(_step++,"Updating database");
                            
                            PWDBObject.ForceQuery("ALTER TABLE [Types] ADD COLUMN [Class] TEXT[30]");
                            // Every row copied from Appliance_type is tagged with Class
                            // 'Appliance' before room types are appended.
                            PWDBObject.ForceQuery("UPDATE [Types] SET [Class]='Appliance'");
                            PWDBObject.ForceQuery("INSERT INTO [Types] SELECT * FROM [Room_Type]");
                            // Rows without a Class after the room insert came from Room_Type.
                            PWDBObject.ForceQuery("UPDATE [Types] SET [Class]='Room' WHERE [Class]='' OR [Class] IS NULL");
                            // The four module type codes 0 to 3 are fixed rows with Class 'Module'
                            // and no image.
                            PWDBObject.ForceQuery("INSERT INTO [Types] ([Code],[Image],[en],[nl],[Class]) VALUES ('0','','Stick','Stick','Module')");
                            PWDBObject.ForceQuery("INSERT INTO [Types] ([Code],[Image],[en],[nl],[Class]) VALUES ('1','','Circle+','Circle+','Module')");
                            PWDBObject.ForceQuery("INSERT INTO [Types] ([Code],[Image],[en],[nl],[Class]) VALUES ('2','','Circle','Circle','Module')");
                            PWDBObject.ForceQuery("INSERT INTO [Types] ([Code],[Image],[en],[nl],[Class]) VALUES ('3','','Switch','Switch','Module')");
                        }
                        
                        // Update Appliance_log table
                        for (int ix=1;ix<=24;ix++)
                        {
                            // Counter_n maps to Usage_(n-1): Counter_1 becomes Usage_0 and
                            // Counter_24 becomes Usage_23.
                            string colcounter=string.Format("Counter_{0}",ix);
                            string colusage=string.Format("Usage_{0}",ix-1);
                            // An hour is converted only when its Usage column is newly added, so
                            // hours already converted on an earlier start are left alone.
                            if( PWDBObject.ForceQuery("ALTER TABLE [Appliance_log] ADD COLUMN [" + colusage + "] DOUBLE DEFAULT 0") )
                            {
                                // Values under 0.001 are zeroed before the copy.
                                PWDBObject.ForceQuery("UPDATE [Appliance_log] SET [" + colcounter + "]=0 WHERE [" + colcounter + "]<0.001");
                                PWDBObject.ForceQuery("UPDATE [Appliance_log] SET [" + colusage + "]=[" + colcounter + "]");
                                PWDBObject.ForceQuery("ALTER TABLE [Appliance_log] DROP COLUMN [" + colcounter + "]");
                            }
                        }
                        // The peak and offpeak totals move to Usage_peak and Usage_offpeak the
                        // same way, but without the newly-added check.
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance_log] ADD COLUMN [Usage_peak] DOUBLE DEFAULT 0");
                        PWDBObject.ForceQuery("UPDATE [Appliance_log] SET [Usage_peak]=[Counter_peak]");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance_log] DROP COLUMN [Counter_peak]");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance_log] ADD COLUMN [Usage_offpeak] DOUBLE DEFAULT 0");
                        PWDBObject.ForceQuery("UPDATE [Appliance_log] SET [Usage_offpeak]=[Counter_offpeak]");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance_log] DROP COLUMN [Counter_offpeak]");
                        // The utar columns are added and zeroed here; the 2012-02-02 step drops
                        // them again.
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance_log] ADD COLUMN [utar_offpeak] DOUBLE DEFAULT 0");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance_log] ADD COLUMN [utar_peak] DOUBLE DEFAULT 0");
                        PWDBObject.ForceQuery("UPDATE [Appliance_log] SET [utar_offpeak]=0,[utar_peak]=0");

                        // Update PersonalInfo table
                        if(PWDBObject.ForceQuery("ALTER TABLE [PersonalInfo] ADD COLUMN [Name] Text(80)"))
                        {
                            PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Name]=[Description]");
                            // The PersonalInfo rename runs only when Name is newly added, like the
                            // other tables above.
                            PWDBObject.ForceQuery("ALTER TABLE [PersonalInfo] DROP COLUMN [Description]");
                        }

                        // Update EnergyTariffInfoTable
                        PWDBObject.ForceQuery("CREATE TABLE [EnergyTariff] ([ID] COUNTER, [Name] TEXT(50), [CompanyName] TEXT(50),[ProductName] TEXT(50), [StartDate] DATE,[EndDate] DATE, [FirstPeakHour] INT DEFAULT -1,[LastPeakHour] INT DEFAULT -1, [Tariff] DOUBLE DEFAULT 0, [PeakTariff] DOUBLE DEFAULT 0, [CO2PerkWh] DOUBLE DEFAULT 0, [Status] INT DEFAULT 0)");

                        // Drop unused
                        PWDBObject.ForceQuery("DROP TABLE [Budget]");
                        // The tables dropped from here on are not mapped by InitClasses.
                        PWDBObject.ForceQuery("DROP TABLE [r_SwitchModule_Appliance]");
                        PWDBObject.ForceQuery("DROP TABLE [r_SwitchModule_Group]");
                        PWDBObject.ForceQuery("DROP TABLE [r_SwitchModule_Module]");
                        PWDBObject.ForceQuery("DROP TABLE [r_SwitchModule_Room]");
                        PWDBObject.ForceQuery("DROP TABLE [r_Group_Module]");
                        PWDBObject.ForceQuery("DROP TABLE [module_log_buffer]");
                        PWDBObject.ForceQuery("DROP TABLE [EnergyTariffInfo]");
                        PWDBObject.ForceQuery("DROP TABLE [EnergyTariffInfoLines]");
                        PWDBObject.ForceQuery("DROP TABLE [EnergySupplier]");
                        PWDBObject.ForceQuery("DROP TABLE [Appliance_type]");
                        PWDBObject.ForceQuery("DROP TABLE [Module_Type]");
                        PWDBObject.ForceQuery("DROP TABLE [Room_Type]");
                        PWDBObject.ForceQuery("DROP TABLE [TextWord_org]");
                        PWDBObject.ForceQuery("DROP TABLE [UserModule]");
                    }

                    // Update database to version "2009-03-03"
                    if(dbttimestamp.CompareTo("2009-03-03")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2009-03-03";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);

                        // Rows already in the processed buffer get Retries 10, while rows inserted
                        // later take the default 0.
                        if(PWDBObject.ForceQuery("ALTER TABLE [Module_Data_Buffer_processed] ADD COLUMN [Retries] INT DEFAULT 0"))
                        {
                            PWDBObject.ForceQuery("UPDATE [Module_Data_Buffer_processed] SET [Retries]=10");
                        }
                        // Repeats the ProtocolVersion split of the 2009-01-01 step for Module
                        // tables that did not get the column then, and drops ESWRelease in the
                        // same pass.
                        if(PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [ProtocolVersion] TEXT(10) DEFAULT ''"))
                        {
                            PWDBObject.ForceQuery("UPDATE [Module] SET [ProtocolVersion]='1.0' WHERE [FWVersion]<#2008-10-01#");
                            PWDBObject.ForceQuery("UPDATE [Module] SET [ProtocolVersion]='2.0' WHERE [FWVersion]>=#2008-10-01#");
                            PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [ESWRelease]");
                        }
                        
                        // Every module restarts from log address 1, and every appliance's
                        // ResetDate is set to its FirstSeenDate.
                        PWDBObject.ForceQuery("UPDATE [Module] SET [FirstSeenLogAddress]=1");
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [ResetDate]=[FirstSeenDate]");

                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] DROP COLUMN [Usage]");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] DROP COLUMN [FirstLogAddress]");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] DROP COLUMN [LastReceivedLogAddress]");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] DROP COLUMN [PowerOn]");

                        PWDBObject.ForceQuery("DROP INDEX [BudgetId] ON [Appliance]");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] DROP COLUMN [BudgetID]");
                        PWDBObject.ForceQuery("DROP INDEX [BudgetId] ON [Room]");
                        PWDBObject.ForceQuery("ALTER TABLE [Room] DROP COLUMN [BudgetID]");
                        PWDBObject.ForceQuery("DROP INDEX [BudgetId] ON [Group]");
                        PWDBObject.ForceQuery("ALTER TABLE [Groep] DROP COLUMN [BudgetID]");
                        
                        // Usage columns are 0-based here, unlike the 1-based Counter columns
                        // before.
                        for(int hour=0;hour<24;hour++)
                        {
                            // Get rid of low usage hours
                            PWDBObject.ForceQuery( string.Format("UPDATE [Appliance_log] SET [Usage_{0}]=0 WHERE [Usage_{0}]<{1}",hour,"0.001"));
                        }
                    }

                    // Update database to version "2009-04-02"
                    if(dbttimestamp.CompareTo("2009-04-02")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2009-04-02";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);

                        PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [StatusDate]");
                        PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [RelayClosed]");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] DROP COLUMN [DoNoSwitch]");
                        // The Types table built in the 2009-01-01 step is dropped here together
                        // with the Version table.
                        PWDBObject.ForceQuery("DROP TABLE [Types]");
                        PWDBObject.ForceQuery("DROP TABLE [Version]");
                        // Room type 'other' is renamed to the fallback code 'zz_misc'.
                        PWDBObject.ForceQuery("UPDATE [Room] SET [Type]='zz_misc' WHERE [Type]='other'");
                    }

                    // Update database to version "2009-05-01"
                    if(dbttimestamp.CompareTo("2009-05-01")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2009-05-01";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);

                        // Update relations table
                        //
                        // Update Appliance table
                        //
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [CreatedDate] DATE DEFAULT #2007-06-01#");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [DeletedDate] DATE DEFAULT #2007-01-01#");
                        // Get an idea of start dates
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [CreatedDate]=[FirstSeenDate]");
                        // Appliances with a negative Status are kept and marked deleted at their
                        // LastSeenDate; modules get the same treatment below.
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [DeletedDate]=[LastSeenDate] WHERE [Status]<0");
                        // Deleted tariffs are removed outright here, and groups, networks, rooms
                        // and schedules are handled the same way below, unlike appliances and
                        // modules.
                        PWDBObject.ForceQuery("DELETE FROM [EnergyTariff] WHERE [Status]<0");

                        // Update Energytariff table
                        PWDBObject.ForceQuery("ALTER TABLE [EnergyTariff] ADD COLUMN [CreatedDate] DATE DEFAULT #2007-06-01#");
                        PWDBObject.ForceQuery("ALTER TABLE [EnergyTariff] ADD COLUMN [DeletedDate] DATE DEFAULT #2007-01-01#");
                        // Get an idea of start dates
                        PWDBObject.ForceQuery("UPDATE [EnergyTariff] SET [CreatedDate]=#2007-06-01#, [DeletedDate]=#2007-01-01#");
                        // Not used yet.
                        PWDBObject.ForceQuery("ALTER TABLE [EnergyTariff] ADD COLUMN [Type] Text(50) DEFAULT ''");
                        PWDBObject.ForceQuery("UPDATE [EnergyTariff] SET [Type]=''");

                        // Update Group table
                        //
                        PWDBObject.ForceQuery("DELETE FROM [Group] WHERE [Status]<0");
                        PWDBObject.ForceQuery("ALTER TABLE [Group] ADD COLUMN [CreatedDate] DATE DEFAULT #2007-06-01#");
                        PWDBObject.ForceQuery("ALTER TABLE [Group] ADD COLUMN [DeletedDate] DATE DEFAULT #2007-01-01#");
                        // Get an idea of start dates
                        PWDBObject.ForceQuery("UPDATE [Group] SET [CreatedDate]=#2007-06-01#, [DeletedDate]=#2007-01-01#");
                        // Not used yet.
                        PWDBObject.ForceQuery("ALTER TABLE [Group] ADD COLUMN [Type] Text(50) DEFAULT ''");
                        PWDBObject.ForceQuery("UPDATE [Group] SET [Type]=''");

                        // Update module table
                        //
                        PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [CreatedDate] DATE DEFAULT #2007-06-01#");
                        PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [DeletedDate] DATE DEFAULT #2007-01-01#");
                        // Get an idea of start dates
                        PWDBObject.ForceQuery("UPDATE [Module] SET [CreatedDate]=[FirstSeenDate]");
                        // Modules with a negative Status keep their row and get DeletedDate from
                        // LastSeenDate.
                        PWDBObject.ForceQuery("UPDATE [Module] SET [DeletedDate]=[LastSeenDate] WHERE [Status]<0");

                        // Update Network table
                        //
                        PWDBObject.ForceQuery("DELETE FROM [Network] WHERE [Status]<0");
                        PWDBObject.ForceQuery("ALTER TABLE [Network] ADD COLUMN [CreatedDate] DATE DEFAULT #2007-06-01#");
                        PWDBObject.ForceQuery("ALTER TABLE [Network] ADD COLUMN [DeletedDate] DATE DEFAULT #2007-01-01#");
                        // Get an idea of start dates
                        PWDBObject.ForceQuery("UPDATE [Network] SET [CreatedDate]=#2007-06-01#, [DeletedDate]=#2007-01-01#");
                        // Not used yet.
                        PWDBObject.ForceQuery("ALTER TABLE [Network] ADD COLUMN [Type] Text(50) DEFAULT ''");
                        PWDBObject.ForceQuery("UPDATE [Network] SET [Type]=''");

                        // Update Personalinfo table
                        //
                        PWDBObject.ForceQuery("ALTER TABLE [PersonalInfo] ADD COLUMN [CreatedDate] DATE DEFAULT #2007-06-01#");
                        PWDBObject.ForceQuery("ALTER TABLE [PersonalInfo] ADD COLUMN [DeletedDate] DATE DEFAULT #2007-01-01#");
                        // Get an idea of start dates
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [CreatedDate]=#2007-06-01#, [DeletedDate]=#2007-01-01#");
                        // Not used yet.
                        PWDBObject.ForceQuery("ALTER TABLE [PersonalInfo] ADD COLUMN [Status] INT DEFAULT 1");
                        // PersonalInfo rows all get Status 1 here; the column default is also 1.
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Status]=1");
  
                        // Update room table
                        //
                        PWDBObject.ForceQuery("DELETE FROM [Room] WHERE [Status]<0");
                        PWDBObject.ForceQuery("ALTER TABLE [Room] ADD COLUMN [CreatedDate] DATE DEFAULT #2007-06-01#");
                        PWDBObject.ForceQuery("ALTER TABLE [Room] ADD COLUMN [DeletedDate] DATE DEFAULT #2007-01-01#");
                        // Get an idea of start dates
                        PWDBObject.ForceQuery("UPDATE [Room] SET [CreatedDate]=#2007-06-01#, [CreatedDate]=#2007-01-01#");

                        // Update Schedule table
                        //
                        PWDBObject.ForceQuery("DELETE FROM [Schedule] WHERE [Status]<0");
                        PWDBObject.ForceQuery("ALTER TABLE [Schedule] ADD COLUMN [CreatedDate] DATE DEFAULT #2007-06-01#");
                        PWDBObject.ForceQuery("ALTER TABLE [Schedule] ADD COLUMN [DeletedDate] DATE DEFAULT #2007-01-01#");
                        // Get an idea of start dates
                        PWDBObject.ForceQuery("UPDATE [Schedule] SET [CreatedDate]=#2007-06-01#, [DeletedDate]=#2007-01-01#");
                        // Not used yet.
                        PWDBObject.ForceQuery("ALTER TABLE [Schedule] ADD COLUMN [Type] Text(50) DEFAULT ''");
                        PWDBObject.ForceQuery("UPDATE [Schedule] SET [Type]=''");
                    }

                    // Update database to version "2009-05-03"
                    if(dbttimestamp.CompareTo("2009-05-03")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2009-05-03";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);

                        // Update Module table
                        //
                        // Clean up all unused columns
                        //
                        PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [Usage]");
                        PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [LastPing]");
                        PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [TotalUsage]");

                        // Update Group table
                        //
                        PWDBObject.ForceQuery("ALTER TABLE [Group] DROP COLUMN [BudgetID]");
                    }
                    // Update database to version "2009-05-04"
                   if(dbttimestamp.CompareTo("2009-05-04")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2009-05-04";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);
                        
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [EnergyTariff] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Group] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Module] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Network] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Room] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Schedule] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Setting] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [EnergyTariff] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Group] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Module] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Network] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Room] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Schedule] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Setting] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        
                        // convert relations
                        PWDBObject.ForceQuery("ALTER TABLE [Module] DROP COLUMN [ScheduleId]");
                        // Each call moves a parent id column into r_<Parent>_<Child> with dates
                        // and then drops the id columns. Group to Appliance is converted the same
                        // way here, although InitClasses later registers it as a plain relation.
                        ConvertRelation("Group","Appliance");
                        ConvertRelation("Network","Module");
                        ConvertRelation("Module","Appliance");
                        ConvertRelation("Room","Appliance");

                        // Create ScheduleItem table
                        //
                        PWDBObject.ForceQuery("CREATE TABLE [ScheduleItem] ([ID] COUNTER, [Type] TEXT(50) DEFAULT '', [Name] TEXT(50) DEFAULT '', [Status] INT DEFAULT 0, [CreatedDate] DATE DEFAULT #2007-01-01#, [DeletedDate] DATE DEFAULT #2007-01-01#, [Priority] INT DEFAULT 0)");
                        // PWScheduleItem.Store is used by ConvertScheduleRelations, so the table
                        // mapping is needed now and not only in InitClasses.
                        PWClassObject.SetTableName(typeof(PWScheduleItem), "ScheduleItem", "scheduleitem");
                        new PWScheduleItem().Init();
                        //
                        // Update ScheduleItem table
                        //
                        
                        PWClassObject.SetTableName(typeof(PWSchedule), "Schedule", "schedule");
                        // Schedule, Appliance, Room and Group are mapped so that PWSchedule.Get
                        // and PWClassObject.Get in ConvertScheduleRelations can load them. Their
                        // Init calls are left to InitClasses.
                        PWClassObject.SetTableName(typeof(PWAppliance), "Appliance", "appliance");
                        PWClassObject.SetTableName(typeof(PWRoom), "Room", "room");
                        PWClassObject.SetTableName(typeof(PWGroup), "Group", "group");
                        //
                        // Create relations
                        //
                        PWClassObject.SetParentChildRelation(typeof(PWSchedule),typeof(PWScheduleItem),"r_Schedule_ScheduleItem");
                        PWClassObject.SetParentChildRelation(typeof(PWAppliance),typeof(PWScheduleItem),"r_Appliance_ScheduleItem");
                        PWClassObject.SetParentChildRelation(typeof(PWGroup),typeof(PWScheduleItem),"r_Group_ScheduleItem");
                        
                        // The Schedule to ScheduleItem relation is converted once per call, so it
                        // runs three times here. Only the first pass creates the table.
                        ConvertScheduleRelations("Appliance",typeof(PWAppliance));
                        ConvertScheduleRelations("Room",typeof(PWRoom));
                        ConvertScheduleRelations("Group",typeof(PWGroup));
                    }
                    
                     // Update database to version "2009-05-06"
                    if(dbttimestamp.CompareTo("2009-05-06")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2009-05-06";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);
                        
                        // This repeats the null date fill of 2009-05-04 for rows that were created
                        // between the two steps.
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [EnergyTariff] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Group] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Module] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Network] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Room] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Schedule] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Setting] SET [DeletedDate]=#2007-01-01# WHERE [DeletedDate] IS NULL");
                        
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [EnergyTariff] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Group] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Module] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Network] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Room] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Schedule] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                        PWDBObject.ForceQuery("UPDATE [Setting] SET [CreatedDate]=#2007-06-01# WHERE [CreatedDate] IS NULL");
                    }
                    
                    // Update database to version "2009-06-01"
                    // Delete rows with dates before #2007-01-01#
                    // create indexes
                    //
                    if(dbttimestamp.CompareTo("2009-06-01")<0)
                    {
                        // This step and the next report "Cleaning up database" instead of
                        // "Updating database".
                        _busyCallback(_step++,"Cleaning up database");
                        fnttimestamp="2009-06-01";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);
 
                        // CleanupTable rebuilds each table from only the listed columns, so any
                        // column left off the list is dropped. The last argument lists the indexed
                        // columns.
                        CleanupTable("Appliance","[ID],[Type],[Name],[Status],[CreatedDate],[DeletedDate],[FirstSeenDate],[LastSeenDate],[DoNotSwitch],[NotInNetwork],[ResetDate],[TotalUsage],[DST]",new string[] {"ID","Type","Name","Status"});
                        CleanupTable("EnergyTariff","[ID],[Type],[Name],[Status],[CreatedDate],[DeletedDate],[CompanyName],[ProductName],[StartDate],[EndDate],[FirstPeakHour],[LastPeakHour],[Tariff],[PeakTariff],[CO2PerkWh]",new string[] {"ID","Type","Name","Status","StartDate","EndDate"});
                        CleanupTable("Group","[ID],[Type],[Name],[Status],[CreatedDate],[DeletedDate]",new string[] {"ID","Type","Name","Status"});
                        CleanupTable("Module","[ID],[Type],[Name],[Status],[CreatedDate],[DeletedDate],[MACAddress],[FWVersion],[ProtocolVersion],[HWVersion],[Hz],[OffNoise],[OffTotal],[GainA],[GainB],[FirstSeenDate],[LastSeenDate],[LastInfoDate],[FirstSeenLogAddress],[LogAddress],[LastCompleteAddress],[LogDate]",new string[] {"ID","Type","Name","Status","MACAddress"});
                        CleanupTable("Network","[ID],[Type],[Name],[Status],[CreatedDate],[DeletedDate],[MCMACAddress],[NCMACAddress]",new string[] {"ID","Type","Name","Status"});
                        CleanupTable("Room","[ID],[Type],[Name],[Status],[CreatedDate],[DeletedDate]",new string[] {"ID","Type","Name","Status"});
                        CleanupTable("Schedule","[ID],[Type],[Name],[Status],[CreatedDate],[DeletedDate],[Day_0],[Day_1],[Day_2],[Day_3],[Day_4],[Day_5],[Day_6]",new string[] {"ID","Type","Name","Status"});
                    }
                   // Update database to version "2009-06-02"
                   // Delete rows with dates before #2007-01-01#
                   // create indexes
                   //
                   if(dbttimestamp.CompareTo("2009-06-02")<0)
                    {
                        _busyCallback(_step++,"Cleaning up database");
                        fnttimestamp="2009-06-02";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);

                        // Both buffers are rebuilt from the same column list; only the processed
                        // buffer also gets an index on Processed.
                        CleanupTable("Module_Data_Buffer","[ModuleID],[LogAddress],[Retries],[Processed],[LogDate0],[UsagekWh0],[LogDate1],[UsagekWh1],[LogDate2],[UsagekWh2],[LogDate3],[UsagekWh3]",new string[] {"ModuleID","LogAddress"});
                        CleanupTable("Module_Data_Buffer_Processed","[ModuleID],[LogAddress],[Retries],[Processed],[LogDate0],[UsagekWh0],[LogDate1],[UsagekWh1],[LogDate2],[UsagekWh2],[LogDate3],[UsagekWh3]",new string[] {"ModuleID","LogAddress","Processed"});
                    }
                   // Update database to version "2009-08-01"
                    // Serial number table
                   //
                   if(dbttimestamp.CompareTo("2009-08-01")<0)
                   {
                       _busyCallback(_step++,"Updating database");
                       fnttimestamp="2009-08-01";
                       dbgWrite("DAL: Updating database to version {0}",fnttimestamp);
                       // The new SerialNumber columns and the rebuild run only on the start that
                       // adds CreatedDate; a database without a SerialNumber table skips the block
                       // because the ALTER does not succeed.
                       if(PWDBObject.ForceQuery("ALTER TABLE [SerialNumber] ADD COLUMN [CreatedDate] DATE DEFAULT #2007-06-01#"))
                       {
                            PWDBObject.ForceQuery("ALTER TABLE [SerialNumber] ADD COLUMN [DeletedDate] DATE DEFAULT #2007-01-01#");
                            PWDBObject.ForceQuery("ALTER TABLE [SerialNumber] ADD COLUMN [Status] INT DEFAULT 0");
                            PWDBObject.ForceQuery("UPDATE [SerialNumber] SET [CreatedDate]=#2007-06-01#, [DeletedDate]=#2007-01-01#, [Status]=1");
                            CleanupTable("SerialNumber","[ID],[Type],[Name],[Status],[CreatedDate],[DeletedDate],[PN],[SN],[MACAddress],[ArrivalDate],[ScanDate],[ModuleID],[TestDate]",new string[] {"ID","Type","Name","Status","PN","SN","MACAddress"});
                       }

                        // The ID column of the processed buffer is dropped after the SerialNumber
                        // rebuild.
                        PWDBObject.ForceQuery("ALTER TABLE [Module_Data_Buffer_Processed] drop COLUMN [ID]");
                    }

                    // Update database to version "2009-09-01"
                    //
                    if(dbttimestamp.CompareTo("2009-09-01")<0)
                    {
                        // This step sets its version before reporting progress, the reverse of the
                        // other steps.
                        fnttimestamp="2009-09-01";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);
                      
                        _busyCallback(_step++,"Cleaning up database");
                        // Empties both module buffers before the processed buffer is rebuilt.
                        CleanupModuleLog();
                        CleanupTable("Module_Data_Buffer_Processed","[ModuleID],[LogAddress],[Retries],[Processed],[LogDate0],[UsagekWh0],[LogDate1],[UsagekWh1],[LogDate2],[UsagekWh2],[LogDate3],[UsagekWh3]",new string[] {"ModuleID","LogAddress","Processed"});
                    }
                    // Update database to version "2009-10-01"
                    //
                    if(dbttimestamp.CompareTo("2009-10-01")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2009-10-01";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);

                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] DROP COLUMN [DST]");

                        // Tariff type 1 becomes the default for existing appliances and their
                        // logs.
                        PWDBObject.ForceQuery(string.Format("ALTER TABLE [Appliance] ADD COLUMN [TariffType] INT DEFAULT {0}",1));
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [SkipInTotals] INT DEFAULT 0");
                        PWDBObject.ForceQuery(string.Format("UPDATE [Appliance] SET [TariffType]={0},[SkipInTotals]=0",1));
                        PWDBObject.ForceQuery(string.Format("ALTER TABLE [Appliance_Log] ADD COLUMN [TariffType] INT DEFAULT {0}",1));
                        PWDBObject.ForceQuery(string.Format("UPDATE [Appliance_Log] SET [TariffType]={0}", 1));

                        // Move to new tariff table
                        if(PWDBObject.ForceQuery("SELECT * INTO [Tariff] FROM [EnergyTariff]"))
                        {
                            // EnergyTariff is dropped only when the copy into Tariff succeeded.
                            PWDBObject.ForceQuery("DROP TABLE [EnergyTariff]");
                        }
                        // The text Type column carried over from EnergyTariff is replaced by an
                        // INT column, and every tariff gets type 1.
                        PWDBObject.ForceQuery("ALTER TABLE [Tariff] DROP COLUMN [Type]");
                        PWDBObject.ForceQuery(string.Format("ALTER TABLE [Tariff] ADD COLUMN [Type] INT DEFAULT {0}",1));
                        PWDBObject.ForceQuery(string.Format("UPDATE [Tariff] SET [Type]={0}", 1));

                        // Same column list and index list as the 2009-06-01 EnergyTariff rebuild,
                        // now applied to Tariff.
                        CleanupTable("Tariff","[ID],[Type],[Name],[Status],[CreatedDate],[DeletedDate],[CompanyName],[ProductName],[StartDate],[EndDate],[FirstPeakHour],[LastPeakHour],[Tariff],[PeakTariff],[CO2PerkWh]",new string[] {"ID","Type","Name","Status","StartDate","EndDate"});
                    }
                    // update database to version "2009-10-10"
                    //
                    if(dbttimestamp.CompareTo("2009-10-10")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2009-10-10";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);

                        PWDBObject.ForceQuery("ALTER TABLE [Group] ADD COLUMN [Hidden] INT DEFAULT 0");
                        // Existing groups are set visible; the default for new rows is also 0.
                        PWDBObject.ForceQuery("UPDATE [Group] SET [Hidden]=0");
                    }
                    // update database to version "2009-10-11"
                    //
                    if(dbttimestamp.CompareTo("2009-10-11")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2009-10-11";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);
                        
                        // The relation tables and group broadcast columns are added only when
                        // SwitchItem is newly created.
                        if (PWDBObject.ForceQuery("CREATE TABLE [SwitchItem] ([ID] COUNTER, [Type] INT DEFAULT -1, [Name] TEXT(50) DEFAULT '', [Status] INT DEFAULT 0, [CreatedDate] DATE DEFAULT #2007-01-01#, [DeletedDate] DATE DEFAULT #2007-01-01#, [PortMask] INT DEFAULT -1, [Task] INT DEFAULT -1)"))
                        {

                            PWDBObject.ForceQuery("CREATE TABLE [r_Switch_SwitchItem] ([ModuleID] INT, [SwitchItemID] INT, [CreatedDate] DATE DEFAULT #2007-01-01#, [DeletedDate] DATE DEFAULT #2007-01-01#)");
                            PWDBObject.ForceQuery("CREATE TABLE [r_Group_SwitchItem] ([GroupID] INT, [SwitchItemID] INT, [CreatedDate] DATE DEFAULT #2007-01-01#, [DeletedDate] DATE DEFAULT #2007-01-01#)");
                            // The new SwitchItem table is rebuilt right after it is created, which
                            // gives it the indexes on ID, Type, Name and Status.
                            CleanupTable("SwitchItem","[ID],[Type],[Name],[Status],[CreatedDate],[DeletedDate],[PortMask],[Task]",new string[] {"ID","Type","Name","Status"});

                            PWDBObject.ForceQuery("ALTER TABLE [Group] ADD COLUMN [BroadcastMac] TEXT(32) DEFAULT ''");
                            PWDBObject.ForceQuery("ALTER TABLE [Group] ADD COLUMN [BroadcastPort] INT DEFAULT 0");
                            PWDBObject.ForceQuery("UPDATE [Group] SET [BroadcastMac]='' WHERE [BroadcastMac] IS NULL");
                            // Broadcast columns get '' and 0 where still null, so later reads find
                            // no null values.
                            PWDBObject.ForceQuery("UPDATE [Group] SET [BroadcastPort]=0 WHERE [BroadcastPort] IS NULL");
                        }
                    }
                    // update database to version "2009-10-12"
                    // binary log
                    //
                    if(dbttimestamp.CompareTo("2009-10-12")<0)
                    {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2009-10-12";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);
                        PWDBObject.ForceQuery("ALTER TABLE [SwitchItem] ADD COLUMN [EventCount] INT DEFAULT 0");
                        // EventCount and LastEventDate are zeroed for existing rows; LastEventDate
                        // later orders triggers in the 2011-07-04 cleanup.
                        PWDBObject.ForceQuery("UPDATE [SwitchItem] SET [EventCount]=0");
                        PWDBObject.ForceQuery("ALTER TABLE [SwitchItem] ADD COLUMN [LastEventDate] DATE DEFAULT #2007-01-01#");
                        PWDBObject.ForceQuery("UPDATE [SwitchItem] SET [LastEventDate]=#2007-01-01#");
                    }
                    
                   // update database to version "2009-11-01"
                    // tariff moved
                   //
                   if(dbttimestamp.CompareTo("2009-11-01")<0)
                   {
                       _busyCallback(_step++,"Updating database");
                       fnttimestamp="2009-11-01";
                       dbgWrite("DAL: Updating database to version {0}",fnttimestamp);

                        // TariffID starts at 0 for every log row; the 2012-02-02 step drops it
                        // again.
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance_Log] ADD COLUMN [TariffID] INT DEFAULT 0");
                        PWDBObject.ForceQuery("UPDATE [Appliance_Log] SET [TariffID]=0");
                    }
                   // update database to version "2009-12-01"
                   // logaddress reprocessing
                   //
                   if(dbttimestamp.CompareTo("2009-12-01")<0)
                   {
                       _busyCallback(_step++,"Updating database");
                       fnttimestamp="2009-12-01";
                       dbgWrite("DAL: Updating database to version {0}",fnttimestamp);

                       // Resets log address markers that point past the module's current
                       // LogAddress, so those logs are read again.
                       PWDBObject.ForceQuery("UPDATE [Module] SET [FirstSeenLogAddress]=0,[LastCompleteAddress]=0 WHERE [FirstSeenLogAddress]>[LogAddress] OR [LastCompleteAddress]>[LogAddress]");
                   }
                  // update database to version "2009-12-04"
                   // new logprocessor
                   //
                   if(dbttimestamp.CompareTo("2009-12-04")<0)
                   {
                       _busyCallback(_step++,"Cleaning up database");
                       fnttimestamp="2009-12-04";
                       dbgWrite("DAL: Updating database to version {0}",fnttimestamp);
                       
                       // Reprocess all data
                       PWDBObject.ForceQuery("UPDATE [Module_Data_Buffer_Processed] SET [Retries]=0");
                       // Raw buffer rows are deleted, while processed rows are kept with Retries
                       // reset to 0.
                       PWDBObject.ForceQuery("DELETE FROM [Module_data_buffer]");
                   }
                  // update database to version "2009-12-10"
                    // removed the timestamp scheme for the log
                   if(dbttimestamp.CompareTo("2009-12-10")<0)
                   {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2009-12-10";
                        dbgWrite("DAL: Updating database to version {0}",fnttimestamp);

                        // ChangedDate is stamped 2007-06-01 for existing log rows only when the
                        // column is first added.
                        if( PWDBObject.ForceQuery("ALTER TABLE [Appliance_Log] ADD COLUMN [ChangedDate] DATE DEFAULT #2007-06-01#") )
                        {
                            PWDBObject.ForceQuery("UPDATE [Appliance_Log] SET [ChangedDate]=#2007-06-01#");
                        }
                    }
                   // update database to version "2010-01-03"
                   if(dbttimestamp.CompareTo("2010-01-03")<0)
                   {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2010-01-03";
                        if( PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [ResetLog] INT DEFAULT 0") )
                        {
                            // ResetLog is zeroed only on the start that adds the column.
                            PWDBObject.ForceQuery("UPDATE [Module] SET [ResetLog]=0");
                        }
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);
                   }
                   // update database to version "2010-02-01"
                    // peak days
                   if(dbttimestamp.CompareTo("2010-02-01")<0)
                   {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2010-02-01";
                        // Existing and new tariffs get Monday to Friday as peak days, written as
                        // comma-separated two-letter codes.
                        if( PWDBObject.ForceQuery("ALTER TABLE [Tariff] ADD COLUMN [PeakDaysOfWeek] TEXT(40) DEFAULT 'mo,tu,we,th,fr'") )
                        {
                            PWDBObject.ForceQuery("UPDATE [Tariff] SET [PeakDaysOfWeek]= 'mo,tu,we,th,fr'");
                        }

                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);
                   }

                  // update database to version "2010-05-01"
                   // negative usages clean up
                   if(dbttimestamp.CompareTo("2010-05-01")<0)
                   {
                        _busyCallback(_step++,"Cleaning up database");
                        fnttimestamp="2010-05-01";
                        
                        // Only 'Lighting' is lower-cased here; a general lower-casing of appliance
                        // types runs on every start near the end of this method.
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [Type]='lighting' WHERE [Type] = 'Lighting'");
                        
                        // Negative usages in both buffers are stored as their absolute value.
                        PWDBObject.ForceQuery("UPDATE [Module_Data_Buffer_Processed] SET [UsageKWh0]=ABS([UsageKWh0]) WHERE [UsageKWh0]<0");
                        PWDBObject.ForceQuery("UPDATE [Module_Data_Buffer_Processed] SET [UsageKWh1]=ABS([UsageKWh1]) WHERE [UsageKWh1]<0");
                        PWDBObject.ForceQuery("UPDATE [Module_Data_Buffer_Processed] SET [UsageKWh2]=ABS([UsageKWh2]) WHERE [UsageKWh2]<0");
                        PWDBObject.ForceQuery("UPDATE [Module_Data_Buffer_Processed] SET [UsageKWh3]=ABS([UsageKWh3]) WHERE [UsageKWh3]<0");

                        PWDBObject.ForceQuery("UPDATE [Module_Data_Buffer] SET [UsageKWh0]=ABS([UsageKWh0]) WHERE [UsageKWh0]<0");
                        PWDBObject.ForceQuery("UPDATE [Module_Data_Buffer] SET [UsageKWh1]=ABS([UsageKWh1]) WHERE [UsageKWh1]<0");
                        PWDBObject.ForceQuery("UPDATE [Module_Data_Buffer] SET [UsageKWh2]=ABS([UsageKWh2]) WHERE [UsageKWh2]<0");
                        PWDBObject.ForceQuery("UPDATE [Module_Data_Buffer] SET [UsageKWh3]=ABS([UsageKWh3]) WHERE [UsageKWh3]<0");
                       
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);
                   }
               
                   // update database to version "2010-06-01"
                   if(dbttimestamp.CompareTo("2010-06-01")<0)
                   {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2010-06-01";
                        if( PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [FeatureSet] TEXT(64) DEFAULT ''") )
                        {
                            // FeatureSet is cleared only on the start that adds it.
                            PWDBObject.ForceQuery("UPDATE [Module] SET [FeatureSet]= ''");
                        }
                       
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);
                   }

                   // update database to version "2011-05-15"
                   // presence buffer
                   if(dbttimestamp.CompareTo("2011-05-15")<0)
                   {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2011-05-15";
                        
                        // Sense_Log and r_Room_Module are created only with a new Scan_Log. The
                        // RoomID additions below cover tables that already existed without that
                        // column.
                        if( PWDBObject.ForceQuery("CREATE TABLE [Scan_Log] ([RoomID] INT DEFAULT 0, [ModuleID] INT DEFAULT 0, [SwitchOnDate] DATE DEFAULT #2000-01-01#, [SwitchOffDate] DATE DEFAULT #2000-01-01#, [Minutes] INT DEFAULT 0)") )
                        {
                            PWDBObject.ForceQuery("CREATE TABLE [Sense_Log] ([RoomID] INT DEFAULT 0,[ModuleID] INT DEFAULT 0, [LogDate] DATE DEFAULT #2000-01-01#, [Temperature] DOUBLE DEFAULT 0, [Humidity] DOUBLE DEFAULT 0)");
                            PWDBObject.ForceQuery("CREATE TABLE [r_Room_Module] ([RoomID] INT, [ModuleID] INT, [CreatedDate] DATE DEFAULT #2007-01-01#, [DeletedDate] DATE DEFAULT #2007-01-01#)");
                        }
                        if( PWDBObject.ForceQuery("ALTER TABLE [Sense_Log] ADD COLUMN [RoomID] INT DEFAULT 0") )
                        {
                            PWDBObject.ForceQuery("UPDATE [Sense_Log] SET [RoomID]=0");
                        }
                        if( PWDBObject.ForceQuery("ALTER TABLE [Scan_Log] ADD COLUMN [RoomID] INT DEFAULT 0") )
                        {
                            PWDBObject.ForceQuery("UPDATE [Scan_Log] SET [RoomID]=0");
                        }

                        // The indexes are created after the RoomID columns above have been added,
                        // so the RoomID index can be made on both tables.
                        IndexTable("Scan_Log",new string[] {"RoomID","ModuleID","SwitchOnDate","SwitchOffDate"});
                        IndexTable("Sense_Log",new string[] {"RoomID","ModuleID","LogDate"});

                        // Merge module_data_buffer_processed in buffer.
                        PWModuleLog.MergeTables("module_data_buffer_processed","module_data_buffer");
                        // The processed buffer is dropped after the merge call into
                        // module_data_buffer.
                        PWDBObject.ForceQuery("DROP TABLE [module_data_buffer_processed]");

                        // Merge sensor_data_buffer_processed in buffer.
                        PWModuleLog.MergeTables("sensor_data_buffer_processed","sensor_data_buffer");
                        PWDBObject.ForceQuery("DROP TABLE [sensor_data_buffer_processed]");
                        // Sensor_Data_Buffer is then dropped as well and recreated empty with four
                        // dated slots of two sensor values each.
                        PWDBObject.ForceQuery("DROP TABLE [Sensor_Data_Buffer]");
                       
                        // Create sensor module buffer
                        PWDBObject.ForceQuery("CREATE TABLE [Sensor_Data_Buffer] ([ModuleID] INT DEFAULT 0, [LogAddress] INT DEFAULT 0, [LogDate0] DATE, [Retries] INT DEFAULT 0, [SensorValueA0] DOUBLE DEFAULT 0, [SensorValueB0] DOUBLE DEFAULT 0, [LogDate1] DATE, [SensorValueA1] DOUBLE DEFAULT 0, [SensorValueB1] DOUBLE DEFAULT 0,[LogDate2] DATE, [SensorValueA2] DOUBLE DEFAULT 0, [SensorValueB2] DOUBLE DEFAULT 0,[LogDate3] DATE, [SensorValueA3] DOUBLE DEFAULT 0, [SensorValueB3] DOUBLE DEFAULT 0, [Processed] DATE DEFAULT #2007-01-01# )");
                        IndexTable("Sensor_Data_Buffer",new string[] {"ModuleID","LogAddress","Processed"});
                        
                        // add generic parameters column
                        if( PWDBObject.ForceQuery("ALTER TABLE [Module] ADD COLUMN [Parameters] TEXT(128) DEFAULT ''") )
                        {
                            PWDBObject.ForceQuery("UPDATE [Module] SET [Parameters]=''");
                            // Modules with Type above 3 restart from address 0 when this column is
                            // first added.
                            PWDBObject.ForceQuery("UPDATE [Module] SET [LastCompleteAddress]=0 WHERE [Type]>3");
                        }
                        _busyCallback(_step++,"Updating database");
                        // Both arguments name Appliance_Log, so duplicates are removed within that
                        // one table.
                        PWApplianceLog.CleanupDuplicates("Appliance_Log","Appliance_Log");

                         _busyCallback(_step++,"Updating database");
                        // remove control application
                        if( PWDBObject.ForceQuery("DROP TABLE [ControlApplication]") )
                        {
                            // r_ControlApplication_Group is dropped only when ControlApplication
                            // existed and was dropped.
                            PWDBObject.ForceQuery("DROP TABLE [r_ControlApplication_Group]");
                        }
                       
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);
                   }
                    // update database to version "2011-06-02"
                   // uuids
                   if(dbttimestamp.CompareTo("2011-06-02")<0)
                   {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2011-06-02";

                        // Every table listed here gets a 32-character upper-case hex UUID for each
                        // row that lacks one.
                        string[] tables =
                        {
                            "Appliance",
                            "Group",
                            "Module",
                            "Network",
                            "PersonalInfo",
                            "Room",
                            "Schedule",
                            "ScheduleItem",
                            "Setting",
                            "SwitchItem",
                            "Tariff"
                        };
                        foreach(string tbl in tables)
                        {
                            AddUuidToTable(tbl);
                        }
                        
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);
                   }
                    // update database to version "2011-06-04"
                   // changeddate for senselog 
                   if(dbttimestamp.CompareTo("2011-06-04")<0)
                   {
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2011-06-04";
                        if(PWDBObject.ForceQuery("ALTER TABLE [Sense_Log] ADD COLUMN [ChangedDate] DATE DEFAULT #2007-01-01#"))
                        {
                            PWDBObject.ForceQuery("UPDATE [Sense_Log] SET [ChangedDate]=#2007-01-01#");
                        }
                       if(PWDBObject.ForceQuery("ALTER TABLE [Scan_Log] ADD COLUMN [ChangedDate] DATE DEFAULT #2007-01-01#"))
                        {
                            PWDBObject.ForceQuery("UPDATE [Scan_Log] SET [ChangedDate]=#2007-01-01#");
                        }
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);
                   }

                  // update database to version "2011-06-12"
                   if(dbttimestamp.CompareTo("2011-06-12")<0)
                   {
                        // This step issues the same ChangedDate additions as 2011-06-04; when
                        // those columns already exist the ALTERs do not succeed and the fills are
                        // skipped.
                        _busyCallback(_step++,"Updating database");
                        fnttimestamp="2011-06-12";
                        // changeddate for senselog 
                        if(PWDBObject.ForceQuery("ALTER TABLE [Sense_Log] ADD COLUMN [ChangedDate] DATE DEFAULT #2007-01-01#"))
                        {
                            PWDBObject.ForceQuery("UPDATE [Sense_Log] SET [ChangedDate]=#2007-01-01#");
                        }
                        if(PWDBObject.ForceQuery("ALTER TABLE [Scan_Log] ADD COLUMN [ChangedDate] DATE DEFAULT #2007-01-01#"))
                        {
                            PWDBObject.ForceQuery("UPDATE [Scan_Log] SET [ChangedDate]=#2007-01-01#");
                        }
                        
                        // unused
                        PWDBObject.ForceQuery("DROP TABLE [r_Room_ScheduleItem]");
                        PWDBObject.ForceQuery("DROP TABLE [Room_Log]");
                        PWDBObject.ForceQuery("DROP TABLE [Room_M_Log]");
                        PWDBObject.ForceQuery("DROP TABLE [Stat]");

                        // Rename SwitchItem to Triggers
                        if(PWDBObject.ForceQuery("SELECT * INTO [Trigger] FROM [SwitchItem]"))
                        {
                            // Each rename copies a table with SELECT INTO and drops the source
                            // only when the copy succeeded.
                            PWDBObject.ForceQuery("DROP TABLE [SwitchItem]");
                        }
                        if(PWDBObject.ForceQuery("SELECT * INTO [r_Module_Trigger] FROM [r_Switch_SwitchItem]"))
                        {
                            PWDBObject.ForceQuery("DROP TABLE [r_Switch_SwitchItem]");
                        }
                        // TriggerID is added to the copied relation, filled from SwitchItemID, and
                        // SwitchItemID is then dropped, all only on the start that adds TriggerID.
                        if(PWDBObject.ForceQuery("ALTER TABLE [r_Module_Trigger] ADD COLUMN [TriggerID] INT DEFAULT 0"))
                        {
                            PWDBObject.ForceQuery("UPDATE [r_Module_Trigger] SET [TriggerID]=[SwitchItemID]");
                            PWDBObject.ForceQuery("ALTER TABLE [r_Module_Trigger] DROP COLUMN [SwitchItemID]");
                        }
                        if( PWDBObject.ForceQuery("SELECT * INTO [r_Group_Trigger] FROM [r_Group_SwitchItem]"))
                        {
                            PWDBObject.ForceQuery("DROP TABLE [r_Group_SwitchItem]");
                        }
                        if(PWDBObject.ForceQuery("ALTER TABLE [r_Group_Trigger] ADD COLUMN [TriggerID] INT DEFAULT 0"))
                        {
                            PWDBObject.ForceQuery("UPDATE [r_Group_Trigger] SET [TriggerID]=[SwitchItemID]");
                            PWDBObject.ForceQuery("ALTER TABLE [r_Group_Trigger] DROP COLUMN [SwitchItemID]");
                        }

                        // Add paramater columns
                         if( PWDBObject.ForceQuery("ALTER TABLE [Appliance] ADD COLUMN [Parameters] TEXT(128) DEFAULT ''") )
                        {
                            // Each Parameters column is added empty; the 2011-07-07 step later
                            // changes these columns to MEMO.
                            PWDBObject.ForceQuery("UPDATE [Appliance] SET [Parameters]=''");
                        }
                         if( PWDBObject.ForceQuery("ALTER TABLE [Network] ADD COLUMN [Parameters] TEXT(128) DEFAULT ''") )
                        {
                            PWDBObject.ForceQuery("UPDATE [Network] SET [Parameters]=''");
                        }
                        if( PWDBObject.ForceQuery("ALTER TABLE [Room] ADD COLUMN [Parameters] TEXT(128) DEFAULT ''") )
                        {
                            PWDBObject.ForceQuery("UPDATE [Room] SET [Parameters]=''");
                        }
                         if( PWDBObject.ForceQuery("ALTER TABLE [Group] ADD COLUMN [Parameters] TEXT(128) DEFAULT ''") )
                        {
                            PWDBObject.ForceQuery("UPDATE [Group] SET [Parameters]=''");
                        }
                        if( PWDBObject.ForceQuery("ALTER TABLE [Schedule] ADD COLUMN [Parameters] TEXT(128) DEFAULT ''") )
                        {
                            PWDBObject.ForceQuery("UPDATE [Schedule] SET [Parameters]=''");
                        }
                        if( PWDBObject.ForceQuery("ALTER TABLE [Tariff] ADD COLUMN [Parameters] TEXT(128) DEFAULT ''") )
                        {
                            PWDBObject.ForceQuery("UPDATE [Tariff] SET [Parameters]=''");
                        }
                        if( PWDBObject.ForceQuery("ALTER TABLE [Trigger] ADD COLUMN [Parameters] TEXT(128) DEFAULT ''") )
                        {
                            PWDBObject.ForceQuery("UPDATE [Trigger] SET [Parameters]=''");
                        }
                        
                        // Appliance type 'wireless_ap' is renamed to 'router'.
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [Type]='router' WHERE [Type]='wireless_ap'");
                        // A WHERE clause that matches no rows copies only the structure, giving
                        // empty _tmp tables with the same columns.
                        PWDBObject.ForceQuery("SELECT * INTO [Sense_Log_tmp] FROM [Sense_Log] WHERE [ModuleID]<0");
                        PWDBObject.ForceQuery("SELECT * INTO [Scan_Log_tmp] FROM [Scan_Log] WHERE [ModuleID]<0");
                        
                        // TariffType 0 is moved to 1 on appliances and logs, and tariffs of type 0
                        // are removed.
                        PWDBObject.ForceQuery("UPDATE [Appliance] SET [TariffType]=1 WHERE [TariffType]=0");
                        PWDBObject.ForceQuery("UPDATE [Appliance_Log] SET [TariffType]=1 WHERE [TariffType]=0");
                        PWDBObject.ForceQuery("DELETE FROM [Tariff] WHERE [Type]=0");
                        

                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);
                        dbgWrite("DAL: Updated database to version {0}",fnttimestamp);
                   }

                  // update database to version "2011-06-16"
                   if(dbttimestamp.CompareTo("2011-06-16")<0)
                   {
                        _busyCallback(_step++,"Cleaning up database");
                        fnttimestamp="2011-06-16";

                        // Duplicates are detected when the raw row count since the cut-off date
                        // exceeds the number of distinct (ModuleID, LogDate) pairs.
                        Hashtable firstsensed = PWDBObject.FetchRow("SELECT COUNT(*) AS c FROM [Sense_Log] WHERE [LogDate]>=#2011-08-21#");
                        // The list holds one row per module and LogDate, with averaged temperature
                        // and humidity and the highest RoomID and ChangedDate of that group.
                        var list = PWDBObject.FetchList("SELECT [ModuleId] AS M, [LogDate] AS L, AVG([Temperature]) AS T, AVG([Humidity]) AS H, MAX([RoomID]) AS R, MAX([ChangedDate]) AS C FROM [Sense_Log] WHERE [LogDate]>=#2011-08-21# GROUP BY [ModuleID],[LogDate]");
                        // For example 120 rows since the cut-off that group into 100 pairs mean 20
                        // duplicates, so the rebuild runs; equal counts leave the table alone.
                        if( (int)firstsensed["c"]>list.Count)
                        {
                            // The rows are deleted and then rebuilt from the grouped averages in
                            // list. If an insert throws, only that row is not rebuilt.
                            PWDBObject.ForceQuery("DELETE FROM [Sense_Log] WHERE [LogDate]>=#2011-08-21#");

                            // A query will be too heavy to aggregate. So take the list of values and do it manually.
                            int moduleid = 0;
                            foreach (Hashtable row in list)
                            {
                                try
                                {
                                    // The list is grouped by ModuleID, so a change of id marks the
                                    // next module for progress.
                                    int rowModuleId = (int)row["M"];
                                    if (rowModuleId != moduleid)
                                    {
                                        _busyCallback(_step++, "Cleaning up database");
                                        moduleid = rowModuleId;
                                    }
                                    // The averaged values are formatted through BuildValue and the
                                    // dates through ToSQLDateTime before the row is inserted.
                                    string ins = string.Format("INSERT INTO [Sense_Log] ([ModuleID],[LogDate],[Temperature],[Humidity],[RoomID],[ChangedDate]) VALUES ({0},{1},{2},{3},{4},{5})",
                                        moduleid, PWDBObject.ToSQLDateTime((DateTime)row["L"]),
                                        PWDBObject.BuildValue(row["T"]), PWDBObject.BuildValue(row["H"]), (int)row["R"], PWDBObject.ToSQLDateTime((DateTime)row["C"]));
                                    PWDBObject.ForceQuery(ins);
                                }
                                catch (Exception) { }
                            }
                        }
                    }

                  // update database to version "2011-07-04"
                   if(dbttimestamp.CompareTo("2011-07-04")<0)
                   {
                        _busyCallback(_step++,"Converting  database");
                        fnttimestamp="2011-07-04";

                        // Modules without a MAC are given names from their id, for example ID 42
                        // gives Name '000042' and MACAddress 'FFFFFFFFFF000042'. step counts
                        // triggers for the progress throttle below, separately from the shared
                        // _step.
                        int step = 0;
                        // Check modules without name or address
                        PWDBObject.ForceQuery("UPDATE [Module] SET [Name]=RIGHT('000000' & CSTR([ID]),6), [MACAddress]='FFFFFFFFFF' & RIGHT('000000' & CSTR([ID]),6) WHERE [MACAddress]='' OR [MACAddress] IS NULL");

                        //
                        // Clean up triggers
                        //
                        var triggers = PWDBObject.FetchList("SELECT [Trigger].[ID],(CSTR([Module].[Name]) & '_' & CSTR([Trigger].[PortMask])) AS [nm] " +
                                                            "FROM [Trigger],[r_Module_Trigger],[Module] " +
                                                            "WHERE [r_Module_Trigger].[TriggerID]=[Trigger].[ID] AND [Module].[ID]=[r_Module_Trigger].[ModuleID] ORDER BY (CSTR([Module].[Name]) & '_' & CSTR([Trigger].[PortMask])),[LastEventDate] DESC,[Trigger].[CreatedDate]");

                        // The query orders triggers by the key "module name_port mask", then by
                        // newest LastEventDate and then CreatedDate, so the first row of each key
                        // is the trigger kept. For example two triggers keyed 'ABC123_1' keep the
                        // one with the later LastEventDate.
                        List<int> cleanuptriggers = new List<int>(triggers.Count);
                        // last starts empty, and every key contains '_', so the first row always
                        // differs from it.
                        string last="";
                        StringBuilder sb = new StringBuilder();

                        foreach (Hashtable item in triggers)
                        {
                            // Progress is reported once every 50 triggers.
                            if( (step++ % 50)==0)
                                _busyCallback(_step++, "Cleaning up database");

                            string s = item["nm"].ToString();
                            // Later rows with the same key are duplicates and are not added to the
                            // keep list.
                            if(s == last)
                                continue;
                            last=s;
                            
                            // order the trigger by access date, so the first is the most recently accessed
                            int id = (int)item["ID"];
                            // Contains guards against a trigger listed under more than one key,
                            // which happens when a trigger is linked to several modules in
                            // r_Module_Trigger.
                            if( cleanuptriggers.Contains(id)==false)
                            {
                                cleanuptriggers.Add(id);
                                sb.Append(id).Append(",");
                            }
                        }
                        if(sb.Length>0)
                        {
                            // The trailing "-1" closes the comma list. For example "12,15,"
                            // becomes "NOT IN (12,15,-1)". Every trigger and relation not on the
                            // keep list is deleted.
                            PWDBObject.ForceQuery(String.Format("DELETE FROM [Trigger] WHERE [ID] NOT IN ({0}-1)",sb.ToString()));
                            PWDBObject.ForceQuery(String.Format("DELETE FROM [r_Module_Trigger] WHERE [TriggerID] NOT IN ({0}-1)",sb.ToString()));
                            PWDBObject.ForceQuery(String.Format("DELETE FROM [r_Group_Trigger] WHERE [TriggerID] NOT IN ({0}-1)",sb.ToString()));
                        }
                        
                        // ChangedDate is added to each entity table; AddChangedDateColumn stamps
                        // existing rows with the current time.
                        AddChangedDateColumn("Appliance");
                        AddChangedDateColumn("Group");
                        AddChangedDateColumn("Module");
                        AddChangedDateColumn("Network");
                        AddChangedDateColumn("PersonalInfo");
                        AddChangedDateColumn("Room");
                        AddChangedDateColumn("Schedule");
                        AddChangedDateColumn("ScheduleItem");
                        AddChangedDateColumn("Tariff");
                        AddChangedDateColumn("Trigger");

                        // The relation tables must exist and their target tables must already hold
                        // UUIDs from the 2011-06-02 step, or the helper deletes the relation rows
                        // it cannot fill.
                        AddUuidToRelation("Appliance", "ScheduleItem");
                        AddUuidToRelation("Group", "Appliance");
                        AddUuidToRelation("Group", "ScheduleItem");
                        AddUuidToRelation("Group", "Trigger");
                        AddUuidToRelation("Module", "Appliance");
                        AddUuidToRelation("Module", "Trigger");
                        AddUuidToRelation("Network", "Module");
                        AddUuidToRelation("Room", "Appliance");
                        AddUuidToRelation("Room", "Module");
                        AddUuidToRelation("Schedule", "ScheduleItem");

                        // Each entry is "old=new" and renames an appliance type code.
                        string[] repl = "airco_mobile=airconditioner|tv_lcd=tv|tv_plasma=tv|dvdplayer=disc_player|printer_inkjet=printer|printer_laser=printer|oven_hotair=oven|oven_grill=oven|monitor_crt=monitor|monitor_lcd=monitor|computer=computer_desktop|wireless_app=gateway".Split('|');
                        foreach (string e in repl)
                        {
                            // Each pair is split on '='. For example 'tv_lcd=tv' updates every
                            // appliance of type 'tv_lcd' to 'tv'.
                            string[] xy = e.Split('=');
                            PWDBObject.ForceQuery(String.Format("UPDATE [Appliance] SET [Type]='{1}' WHERE [Type]='{0}'", xy[0], xy[1]));
                        }
                    }
                    //update database to version "2011-07-07"
                    if(dbttimestamp.CompareTo("2011-07-07")<0)
                    {
                        _busyCallback(_step++,"Converting  database");
                        fnttimestamp="2011-07-07";
                           
                        // The Parameters columns become MEMO, so they are no longer limited to the
                        // TEXT(128) size they were added with.
                        PWDBObject.ForceQuery("ALTER TABLE [Module] ALTER COLUMN [Parameters] MEMO");
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance] ALTER COLUMN [Parameters] MEMO");
                        PWDBObject.ForceQuery("ALTER TABLE [Room] ALTER COLUMN [Parameters] MEMO");
                        PWDBObject.ForceQuery("ALTER TABLE [Group] ALTER COLUMN [Parameters] MEMO");
                        PWDBObject.ForceQuery("ALTER TABLE [Network] ALTER COLUMN [Parameters] MEMO");
                        PWDBObject.ForceQuery("ALTER TABLE [Tariff] ALTER COLUMN [Parameters] MEMO");
                        PWDBObject.ForceQuery("ALTER TABLE [Trigger] ALTER COLUMN [Parameters] MEMO");
                        
                   }
                    // update database to version "2012-01-02"
                    if(dbttimestamp.CompareTo("2012-01-02")<0)
                    {
                        _busyCallback(_step++,"Converting  database");
                        fnttimestamp="2012-01-02";
                        // This step and the next two report two ticks each, with different
                        // messages.
                        _busyCallback(_step++,"Updating  database");

                        PWDBObject.ForceQuery("CREATE TABLE [Stretch] ([ID] COUNTER, [Name] TEXT(80), [UUID] CHAR(32) DEFAULT '', [Type] TEXT(40) DEFAULT '', [Model] TEXT(40) DEFAULT '', [MCMACAddress] TEXT(32), [NCMACAddress] TEXT(32),[Status] INT DEFAULT 0,[CreatedDate] DATE DEFAULT #2007-01-01#, [DeletedDate] DATE DEFAULT #2007-01-01#,[ChangedDate] DATE DEFAULT #2007-01-01#,[FirstSeenDate] DATE DEFAULT #2007-01-01#,[LastSeenDate] DATE DEFAULT #2007-01-01#,[HostAddress] TEXT(100) DEFAULT '', [Parameters] MEMO)");
                       
                        // This runs on a table created in the line above, so it normally changes
                        // no rows.
                        PWDBObject.ForceQuery("UPDATE [Stretch] SET [Type]=LCASE([Type])");
                        PWDBObject.ForceQuery("ALTER TABLE [Stretch] ALTER COLUMN [Type] TEXT(40) DEFAULT ''");

                        // Networks without a type get "pwzigbee".
                        PWDBObject.ForceQuery("UPDATE [Network] SET [Type]='pwzigbee' WHERE [Type]='' OR [Type] is NULL");

                        PWDBObject.ForceQuery("ALTER TABLE [Module] ALTER COLUMN [HWVersion] TEXT(40) DEFAULT ''");

                        // Gateway and r_Gateway_Module are created here; the other r_Gateway_
                        // tables come from CreateRelation near the end of this method.
                        PWDBObject.ForceQuery("CREATE TABLE [Gateway] ([ID] COUNTER, [Name] TEXT(80), [UUID] CHAR(32) DEFAULT '', [Type] TEXT(40) DEFAULT '', [Status] INT DEFAULT 0,[CreatedDate] DATE DEFAULT #2007-01-01#, [DeletedDate] DATE DEFAULT #2007-01-01#,[ChangedDate] DATE DEFAULT #2007-01-01#,[FirstSeenDate] DATE DEFAULT #2007-01-01#,[LastSeenDate] DATE DEFAULT #2007-01-01#, [Parameters] MEMO,[Model] TEXT(40) DEFAULT '',[MacAddress] CHAR(32) DEFAULT '', [Host] TEXT(100) DEFAULT '', [Port] INT DEFAULT 0)");
                        PWDBObject.ForceQuery("CREATE TABLE [r_Gateway_Module] ([GatewayID] INT, [ModuleID] INT, [CreatedDate] DATE DEFAULT #2007-01-01#, [DeletedDate] DATE DEFAULT #2007-01-01#, [ChangedDate] DATE DEFAULT #2007-01-01#, [GatewayUUID] CHAR(32) DEFAULT '', [ModuleUUID] CHAR(32) DEFAULT '')");
                    }
                   
                    // update database to version "2012-02-02"
                    if(dbttimestamp.CompareTo("2012-02-02")<0)
                    {
                        _busyCallback(_step++,"Converting database");
                        fnttimestamp="2012-02-02";
                        _busyCallback(_step++,"Updating  database");

                        // kWh index calculation is not correct. Do not store unused columns.
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance_Log] DROP COLUMN [Costs_offpeak],[Costs_peak],[utar_offpeak],[utar_peak],[TariffID]");
                        // TariffIndex takes the place of the dropped TariffID column, with default
                        // 1.
                        PWDBObject.ForceQuery("ALTER TABLE [Appliance_Log] ADD COLUMN [TariffIndex] INT DEFAULT 1");
                        
                        // store usages as production (usage is reversed)
                        StringBuilder columns = new StringBuilder(24);
                        // columns collects one negation per hour, ",[Usage_0]=-[Usage_0]" to
                        // ",[Usage_23]=-[Usage_23]"; 24 is only its starting capacity.
                        for (int h = 0; h < 24; h++)
                        {
                            columns.AppendFormat(",[Usage_{0}]=-[Usage_{0}]", h);
                        }
                        // Substring(1) drops the leading comma, giving "[Usage_0]=-[Usage_0],...".
                        // Only logs with TariffType above 255 have their sign flipped.
                        PWDBObject.ForceQuery(String.Format("UPDATE [Appliance_Log] SET {0}, [Usage_peak]=-[Usage_peak],[Usage_offpeak]=-[Usage_offpeak] WHERE [TariffType]>{1}", columns.ToString().Substring(1),255));
                        // After the sign flip, hourly values below 1e-7 in magnitude get ABS
                        // applied, which turns a negative zero into 0 and leaves other tiny values
                        // positive.
                        for(int h=0;h<24;h++)
                        {
                            _busyCallback(_step++,"Updating  database");
                            // Convert +/-0 to 0
                            PWDBObject.ForceQuery(String.Format("UPDATE [Appliance_Log] SET [Usage_{0}]=ABS([Usage_{0}]) WHERE ABS([Usage_{0}])<0.0000001 AND [TariffType]>{1}",h,255));
                        }
                        PWDBObject.ForceQuery(String.Format("UPDATE [Appliance_Log] SET [Usage_peak]=ABS([Usage_peak]) WHERE ABS([Usage_peak])<0.0000001 AND [TariffType]>{0}",255));
                        PWDBObject.ForceQuery(String.Format("UPDATE [Appliance_Log] SET [Usage_offpeak]=ABS([Usage_offpeak]) WHERE ABS([Usage_offpeak])<0.0000001 AND [TariffType]>{0}",255));
                        // Set tariff index to tariff type
                        PWDBObject.ForceQuery(String.Format("UPDATE [Appliance_Log] SET [TariffIndex]=[TariffType] WHERE [TariffType]<{0}",256));
                         // Set tariff type to primary type 
                       PWDBObject.ForceQuery(String.Format("UPDATE [Appliance_Log] SET [TariffIndex]=[TariffType], [TariffType]=[TariffType] MOD {0} WHERE [TariffType]>={0}",256));
  
                        // strat ispd
                        PWDBObject.ForceQuery(String.Format("UPDATE [Appliance] SET [Parameters]='ispd=1|' & [Parameters], [TariffType]=1 WHERE [TariffType]={0}",(256+1)));
                    }
                    // update database to version "2012-02-03"
                    if(dbttimestamp.CompareTo("2012-02-03")<0)
                    {
                        _busyCallback(_step++,"Converting database");
                        fnttimestamp="2012-02-03";
                        _busyCallback(_step++,"Updating  database");

                        // Same index and type split as Appliance_Log, done only the first time
                        // TariffIndex is added to each minute log.
                        if (PWDBObject.ForceQuery("ALTER TABLE [Minute_Log_5] ADD COLUMN [TariffIndex] INT DEFAULT 1") )
                        {
                            // For example TariffType 258 gives TariffIndex 258 and TariffType 258
                            // MOD 256 = 2, while type 3 keeps index 3 and type 3.
                            PWDBObject.ForceQuery(String.Format("UPDATE [Minute_Log_5] SET [TariffIndex]=[TariffType] WHERE [TariffType]<{0}",256));
                            PWDBObject.ForceQuery(String.Format("UPDATE [Minute_Log_5] SET [TariffIndex]=[TariffType], [TariffType]=[TariffType] MOD {0} WHERE [TariffType]>={0}",256));
                        }

                        if (PWDBObject.ForceQuery("ALTER TABLE [Minute_Log_15] ADD COLUMN [TariffIndex] INT DEFAULT 1") )
                        {
                            PWDBObject.ForceQuery(String.Format("UPDATE [Minute_Log_15] SET [TariffIndex]=[TariffType] WHERE [TariffType]<{0}",256));
                            PWDBObject.ForceQuery(String.Format("UPDATE [Minute_Log_15] SET [TariffIndex]=[TariffType], [TariffType]=[TariffType] MOD {0} WHERE [TariffType]>={0}",256));
                        }
                    }
                        
                    if(dbttimestamp.CompareTo("2012-03-01")<0)
                    {
                        // Pulse_Log is created with 2000-01-01 default dates. This step reports no
                        // progress tick.
                        PWDBObject.ForceQuery("CREATE TABLE [Pulse_Log] ([ModuleID] INT DEFAULT 0, [LogDate] DATE DEFAULT #2000-01-01#, [PulseCount] DOUBLE DEFAULT 0, [ChangedDate] DATE DEFAULT #2000-01-01#)");
                        fnttimestamp = "2012-03-01";
                    }

                }

                // update database to version "2012-02-04"
                if(dbttimestamp.CompareTo("2012-02-04")<0)
                {
                    // This step sits outside the Jet branch and runs no queries; for SQL and
                    // SQLite databases it is the step that moves the stored version forward.
                    _busyCallback(_step++,"Converting database");
                    fnttimestamp="2012-02-04"; 
                    _busyCallback(_step++,"Updating  database");
                }

                // add tables in any case
                if(PWDBObject.ForceQuery(string.Format("CREATE TABLE [Sensor_Log] ([RoomID] INT DEFAULT 0,[ModuleID] INT DEFAULT 0, [LogDate] DATE DEFAULT {0}, [Value1] DOUBLE DEFAULT 0, [Value2] DOUBLE DEFAULT 0, [ChangedDate] DATE DEFAULT {0})", PWDBObject.ToSQLDate(Constant.NULLDATE))))
                {
                    // Indexes and the empty Sensor_Log_tmp copy are made only when Sensor_Log is
                    // newly created.
                    IndexTable("Sensor_Log",new string[] {"RoomID","ModuleID","LogDate"});
                    PWDBObject.ForceQuery("SELECT * INTO [Sensor_Log_tmp] FROM [Sensor_Log] WHERE [ModuleID]<0");
                }
                
                // Everything from here runs on each start for every database type, regardless of
                // the stored version.
                _busyCallback(_step++,"Checking database");

                // Check for missing parameter
                if (PWDBObject.FetchRow("SELECT * FROM [PersonalInfo] WHERE [Name]='SendData'") != null)
                {
                    // An existing SendData row gets order 20 and is marked required; a missing one
                    // is inserted with Required 0 and value 'True'.
                    PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [XmlOrder]=20, [Required]=TRUE WHERE [Name]='SendData'");
                }
                else
                {
                    PWDBObject.ForceQuery("INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('SendData','B',0,'True',20)");
                }
                // SendData2 is only inserted when missing and is never updated afterwards.
                if(PWDBObject.FetchRow("SELECT * FROM [PersonalInfo] WHERE [Name]='SendData2'")==null)
                {
                    PWDBObject.ForceQuery("INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('SendData2','B',0,'True',20)");
                }
                if(PWDBObject.FetchRow("SELECT * FROM [PersonalInfo] WHERE [Name]='SendData_text'")==null)
                {
                    // The _text rows use Type 'I' and order 0 and are only inserted when missing.
                    PWDBObject.ForceQuery("INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('SendData_text','I',0,'',0)");
                }
                if (PWDBObject.FetchRow("SELECT * FROM [PersonalInfo] WHERE [Name]='SendInfo'") != null)
                {
                    // SendInfo follows the same update-or-insert pattern as SendData, with order
                    // 13.
                    PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [XmlOrder]=13, [Required]=TRUE WHERE [Name]='SendInfo'");
                }
                else
                {
                    PWDBObject.ForceQuery("INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('SendInfo','B',0,'True',13)");
                }
                if (PWDBObject.FetchRow("SELECT * FROM [PersonalInfo] WHERE [Name]='DataPostalCode'") != null)
                {
                    // An existing DataPostalCode row is retyped to text and marked required with
                    // order 21.
                    PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Type]='T',[Required]=1,[XmlOrder]=21 WHERE [Name]='DataPostalCode'");
                }
                else
                {
                    PWDBObject.ForceQuery("INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('DataPostalCode','T',1,'',21)");
                }
                if (PWDBObject.FetchRow("SELECT * FROM [PersonalInfo] WHERE [Name]='ReceiveUpdate'") != null)
                {
                    // ReceiveUpdate is forced to a boolean field with order 31 when present, or
                    // inserted with value 'True'.
                    PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Type]='B',[XmlOrder]=31, [Required]=TRUE WHERE [Name]='ReceiveUpdate'");
                }
                else
                {
                    PWDBObject.ForceQuery("INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('ReceiveUpdate','B',0,'True',31)");
                }
                if (PWDBObject.FetchRow("SELECT * FROM [PersonalInfo] WHERE [Name]='EmailAddress'") != null)
                {
                    // An existing EmailAddress row keeps its value and only gets Required and
                    // order 30.
                    PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Required]=1,[XmlOrder]=30 WHERE [Name]='EmailAddress'");
                }
                else
                {
                    PWDBObject.ForceQuery("INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('EmailAddress','T',1,'',30)");
                }
                if (PWDBObject.FetchRow("SELECT * FROM [PersonalInfo] WHERE [Name]='EmailAddress_text'") == null)
                {
                    PWDBObject.ForceQuery("INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('EmailAddress_text','I',0,'',0)");
                }
                if (PWDBObject.FetchRow("SELECT * FROM [PersonalInfo] WHERE [Name]='Activate_text'") == null)
                {
                    PWDBObject.ForceQuery("INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('Activate_text','I',0,'',0)");
                }

                // A legacy Country row replaces any DataCountry row and passes its value on.
                var countryRow = PWDBObject.FetchRow("SELECT * FROM [PersonalInfo] WHERE [Name]='Country'");
                if (countryRow != null)
                {
                    PWDBObject.ForceQuery("DELETE FROM [PersonalInfo] WHERE [Name]='Country'");
                    PWDBObject.ForceQuery("DELETE FROM [PersonalInfo] WHERE [Name]='DataCountry'");
                    // The old Country value is escaped before it is placed in the SQL literal of
                    // the new DataCountry row.
                    PWDBObject.ForceQuery(string.Format("INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('DataCountry','S',TRUE,'{0}',22)",PWDBObject.Escape(countryRow["Value"].ToString())));
                }
                else if (PWDBObject.FetchRow("SELECT * FROM [PersonalInfo] WHERE [Name]='DataCountry'") != null)
                {
                    // An existing DataCountry row is retyped to 'S', marked required and given
                    // order 22.
                    PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Type]='S',[Required]=1,[XmlOrder]=22 WHERE [Name]='DataCountry'");
                }
                else
                {
                    PWDBObject.ForceQuery("INSERT INTO [PersonalInfo] ([Name],[Type],[Required],[Value],[XmlOrder]) VALUES ('DataCountry','S',1,'',22)");
                }
                
                // A Number row wins. Otherwise HouseNumber is renamed to Number.
                if (PWDBObject.FetchRow("SELECT * FROM [PersonalInfo] WHERE [Name]='Number'") != null)
                {
                    PWDBObject.ForceQuery("DELETE FROM [PersonalInfo] WHERE [Name]='HouseNumber'");
                }
                else
                {
                    // HouseNumber rows are renamed only when no Number row exists, so at most one
                    // of the two names remains.
                    PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Name]='Number' WHERE [Name]='HouseNumber'");
                }

                PWDBObject.ForceQuery("DELETE FROM [PersonalInfo] WHERE [Name]=' (mandatory)'");
                // LastNamePrefix rows are removed on every start.
                PWDBObject.ForceQuery("DELETE FROM [PersonalInfo] WHERE [Name]='LastNamePrefix'");
                // Required=-1 matches Jet's value for TRUE.
                PWDBObject.ForceQuery("UPDATE [PersonalInfo] SET [Required]=-1 WHERE [Name] IN ('LastName','Street','Number','PostalCode','Town','EmailAddress','DataPostalCode','DataCountry')");
                
                // Normalize sentinners
                PWDBObject.ForceQuery(string.Format("UPDATE [PersonalInfo] SET [DeletedDate]={0} WHERE [DeletedDate] IS NULL", valnelixEpoch));
                // CreatedDate is raised to the epoch when it is null or earlier than it, while
                // DeletedDate only has its nulls filled.
                PWDBObject.ForceQuery(string.Format("UPDATE [PersonalInfo] SET [CreatedDate]={0} WHERE [CreatedDate] IS NULL OR [CreatedDate]<{0}", valnelixEpoch));

                // Normalize type
                PWDBObject.ForceQuery("DELETE FROM [Module] WHERE [Type]<-1");
                // Modules with Type below -1 are deleted. Unknown modules, and Type 0 with an
                // unset firmware date, become -1.
                PWDBObject.ForceQuery(string.Format("UPDATE [Module] SET [Type]=-1 WHERE [Type] IS NULL OR ([Type]=0 AND [FWVersion]<={0})",valnelixEpoch));
                // FirstSeenDate is never left earlier than CreatedDate, for modules here and for
                // appliances below.
                PWDBObject.ForceQuery("UPDATE [Module] SET [FirstSeendate]=[CreatedDate] WHERE [FirstSeendate]<[CreatedDate]");
                // Update appliances with '' or null type
                PWDBObject.ForceQuery(string.Format("UPDATE [Appliance] SET [Type]='zz_misc' WHERE [Type] IS NULL OR TRIM([Type])=''"));
                PWDBObject.ForceQuery(string.Format("UPDATE [Appliance] SET [TariffType]=257 WHERE [TariffType]=256")); // logger node to sampling usage
                // Lower-casing uses lower() on SQLite and LCASE otherwise; it is the only dialect
                // switch in these per-start checks.
                PWDBObject.ForceQuery(PWDBObject.IsSqlite ? "UPDATE [Appliance] SET [Type]=lower([Type])" : "UPDATE [Appliance] SET [Type]=LCASE([Type])");
                // Appliance FirstSeenDate is raised to CreatedDate where it was earlier.
                PWDBObject.ForceQuery("UPDATE [Appliance] SET [FirstSeenDate]=[CreatedDate] WHERE [FirstSeenDate]<[CreatedDate]");
                // Log rows dated before the epoch, or with no date, are dropped from every usage
                // log.
                foreach(string tbl in new string[]{"Appliance_Log","Minute_log_15","Minute_log_5","Pulse_Log"})
                {
                    // For example a row dated before the epoch, or with no LogDate, is removed
                    // from each of the four tables.
                    PWDBObject.ForceQuery(string.Format("DELETE FROM [{0}] WHERE [LogDate]<{1} OR [LogDate] IS NULL",tbl,valnelixEpoch));
                }

                // Gateway table changes
                PWDBObject.ForceQuery("ALTER TABLE [Gateway] ADD COLUMN [FirmwareVersion] TEXT(50) DEFAULT ''");
                
                // Sensor changes
                PWDBObject.ForceQuery("ALTER TABLE [Sensor_Log] ADD COLUMN [Value3] DOUBLE DEFAULT 0,COLUMN [Value4] DOUBLE DEFAULT 0");

                // Relations don't work yet without this tables. add relations that are created by a older version than 1.5
                if(CreateRelation("Gateway","Appliance"))
                {
                    CreateRelation("Gateway","Group");
                    CreateRelation("Gateway","Room");
                    CreateRelation("Gateway","Trigger");
                }
                // The later ChangedDate additions hang on the first one succeeding, so they run
                // once.
                if( AddChangedDateColumn ("r_Gateway_Group"))
                {
                    // These two ChangedDate additions run only in the same call that first added
                    // ChangedDate to r_Gateway_Group.
                    AddChangedDateColumn ("r_Gateway_Room");
                    AddChangedDateColumn ("r_Gateway_Trigger");
                }

                // These two relations are tried on every start; CreateRelation returns false once
                // the table exists.
                CreateRelation("Gateway","Network");
                CreateRelation("Gateway","Schedule");

                var datakey = PWSetting.GetByName("Hash");
                // An existing value is never overwritten. The setting is only written when it is
                // missing or empty.
                if (datakey.Id == 0 || datakey.String.Length == 0)
                {
                    datakey.String = "";
                }
                
                var currenysetting = PWSetting.GetByName("Currency");
                // The currency defaults to "€" only when it is unset.
                if (currenysetting.Id == 0 || currenysetting.String.Length == 0)
                {
                    currenysetting.String = "€";
                }
 
                //
                // Remove data checker
                //
                PWDataObject.SetProgressHandler(null);
                
                var uuidsetting = PWSetting.GetByName("LicenseUUid");
                // A license UUID of any length other than 32 is replaced with a fresh upper-case
                // hex GUID.
                if (uuidsetting.String.Length != 32)
                {
                    uuidsetting.String = Guid.NewGuid().ToString().Replace("-","").ToUpper();
                }

                // Save current database structure version
                dbversion.String=fnttimestamp;
                // The version written to DatabaseVersion is also what the method returns, and
                // InitClasses passes it to its caller.
                dbttimestamp=fnttimestamp;

                return dbttimestamp;
            }
            catch(System.Exception e)
            {
                throw e;
            } 
        }

        /// <summary>
        /// Returns false when the column already exists. Existing rows then get the current time as
        /// ChangedDate, while new rows default to 2007-06-01.
        /// </summary>
        public static bool AddChangedDateColumn(string table)
        {
            // The ALTER doubles as an existence test: if the column cannot be added, false is
            // returned before any row is touched.
            if (!PWDBObject.ForceQuery(string.Format("ALTER TABLE [{0}] ADD COLUMN [ChangedDate] DATE DEFAULT {1}", table, PWDBObject.ToSQLDate(Constant.VALNELIX_EPOCH))))
                return false;

            // Existing rows, whose ChangedDate is still null, get SQLNow.
            PWDBObject.ForceQuery(string.Format("UPDATE [{0}] SET [ChangedDate]={1} WHERE [ChangedDate] IS NULL", table, PWDBObject.SQLNow));
            return true;
        }

        /// <summary>
        /// Returns true only when the table is newly created.
        /// </summary>
        public static bool CreateModuleFailureTable()
        {
            // The table holds a MAC address, a log date defaulting to 2007-01-01, a short type
            // code and a MEMO info field.
            if (PWDBObject.ForceQuery(string.Format("CREATE TABLE [Module_Failure_Log] ([MacAddress] CHAR(32) DEFAULT '', [LogDate] DATE DEFAULT {0}, [Type] CHAR[20] DEFAULT '', [Info] MEMO )", PWDBObject.ToSQLDate(new DateTime(2007, 1, 1)))))
                return true;
            return false;
        }
        /// <summary>
        /// Adds a UUID column if missing and gives every row without one a new 32-character
        /// upper-case hex value. Progress is reported every 10 rows while a callback is set.
        /// </summary>
        public static void AddUuidToTable (string tbl)
        {
            int step = 0;
            // The ALTER is issued on every call; when the column already exists it does not
            // succeed and the fill below still runs.
            PWDBObject.ForceQuery(string.Format("ALTER TABLE [{0}] ADD COLUMN [UUID] CHAR(32) DEFAULT ''",tbl));
            // Only rows with a null or empty UUID are selected, so a second call on the same table
            // assigns nothing new.
            List<int> ids = PWDBObject.FetchIntList(string.Format("SELECT [Id] FROM [{0}] WHERE [UUID] is NULL OR [UUID]=''", tbl));
            foreach (int id in ids)
            {
                if (_busyCallback != null)
                {
                    // With step starting at 0, ticks go out on the 1st, 11th, 21st row and so on.
                    if ((step++ % 10) == 0)
                        _busyCallback(_step++, null);
                }
                // A GUID without dashes in upper case is 32 hex characters, which matches the
                // CHAR(32) column.
                string uuid = Guid.NewGuid().ToString().Replace("-", "").ToUpper();
                PWDBObject.ForceQuery(string.Format("UPDATE [{0}] SET [UUID]='{1}' WHERE [Id]={2}", tbl, uuid, id));
            }
        }

        /// <summary>
        /// Adds a &lt;reltbl&gt;UUID column to a relation table and fills it from reltbl's UUID by
        /// ID. Relation rows whose target has no UUID are deleted. Any error stops the method
        /// silently.
        /// </summary>
        public static void AddRelatedUuidToTable(string tbl, string reltbl)
        {
            try
            {
                // The column is named after the related table, for example tbl r_Room_Appliance
                // with reltbl Room gets RoomUUID and is matched on RoomID.
                PWDBObject.ForceQuery(string.Format("ALTER TABLE [{0}] ADD COLUMN [{1}UUID] CHAR(32) DEFAULT ''", tbl, reltbl));
                // Nulls become '' so the ='' tests below catch every row not yet filled.
                PWDBObject.ForceQuery(string.Format("UPDATE [{0}] SET [{1}UUID]='' WHERE [{1}UUID] IS NULL", tbl, reltbl));

                // Get all uuids
                var uuids = PWDBObject.FetchIndexedStrings(string.Format("SELECT [ID],[UUID] FROM [{1}]", tbl, reltbl),"ID","UUID");
                int step = 0;
                // One UPDATE per distinct related id sets every relation row for that id at once.
                List<int> ids = PWDBObject.FetchIntList(string.Format("SELECT DISTINCT [{1}ID] FROM [{0}] GROUP BY [{1}ID]", tbl, reltbl));
                foreach (int id in ids)
                {
                    string uuid;
                    // Ids missing from the related table keep '' and are removed by the DELETE
                    // below.
                    if(uuids.TryGetValue(id,out uuid))
                    {
                        // The [..UUID]='' condition keeps UUIDs that were already filled from
                        // being overwritten.
                        string query = string.Format("UPDATE [{0}] SET [{1}UUID]='{2}' WHERE [{1}ID]={3} AND [{1}UUID]=''",tbl,reltbl,uuid,id);
                        PWDBObject.ForceQuery(query);
                    }
                    // Progress is reported once every 10 related ids. This call has no null check.
                    if ((step++ % 10) == 0)
                        _busyCallback(_step++, null);
                }

                // Clean up
                PWDBObject.ForceQuery(string.Format("DELETE FROM [{0}] WHERE [{1}UUID]=''", tbl, reltbl));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For r_&lt;tbl1&gt;_&lt;tbl2&gt;: adds ChangedDate once, then fills the UUID columns for
        /// both sides.
        /// </summary>
        public static void AddUuidToRelation(string tbl1, string tbl2)
        {
            // For example ("Room","Module") works on r_Room_Module and adds RoomUUID and
            // ModuleUUID.
            string tbl = string.Format("r_{0}_{1}",tbl1,tbl2);
            // ChangedDate is stamped with the current time only on the call that adds the column;
            // rows inserted later default to 2007-06-01.
            if(PWDBObject.ForceQuery(string.Format("ALTER TABLE [{0}] ADD COLUMN [ChangedDate] DATE DEFAULT #2007-06-01#", tbl)))
                PWDBObject.ForceQuery(string.Format("UPDATE [{0}] SET [ChangedDate]={1} WHERE [ChangedDate] IS NULL", tbl, PWDBObject.SQLNow));

            AddRelatedUuidToTable(tbl, tbl1);
            AddRelatedUuidToTable(tbl, tbl2);
        }
        /// <summary>
        /// Per-row filter that drops consecutive duplicates with the same (ModuleID, LogAddress),
        /// counting them in _rphDupCount. Rows must arrive sorted by module and address for this to
        /// catch all duplicates.
        /// </summary>
        public static bool RowProcessingHandler(int index, int cnt, Hashtable row)
        {
            try
            {
                // A missing key yields null and the unboxing cast throws, which sends the row to
                // the catch below.
                int modid=(int)row["ModuleID"];
                int addr=(int)row["LogAddress"];

                // For example rows (5,10), (5,10), (5,11) accept the first, reject the second and
                // accept the third.
                if(modid==_rphPrevModId && addr==_rphPrevLogAddress)
                {
                    _rphDupCount++;
                    return false;
                }
                // Another module or skipped log address
                if(_rphPrevModId!=modid)
                {
                    // A progress tick is sent once per new module.
                    _busyCallback(cnt,null);
                }
               
                // The last accepted row becomes the reference for the next call.
                _rphPrevModId=modid;
                _rphPrevLogAddress=addr;

                return true;
            }
            catch(Exception)
            {
            }
            // Reached only after an exception, for example a missing or non-int column. That row
            // is rejected.
            return false;
        }

        /// <summary>
        /// Empties the processed buffer and then the raw module buffer. Any exception is swallowed,
        /// so a failure on the first delete also skips the second.
        /// </summary>
        internal static void CleanupModuleLog()
        {
            try
            {
                PWDBObject.ForceQuery("DELETE FROM [Module_data_buffer_processed]");
                PWDBObject.ForceQuery("DELETE FROM [Module_data_buffer]");
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Reprocesses the module of every appliance from fromdate. The first exception ends the
        /// whole loop.
        /// </summary>
        internal static void ReprocessModuleLog(DateTime fromdate)
        {
            try
            {
                foreach(PWAppliance appliance in PWAppliance.List)
                {
                    if( appliance.Module!=null)
                    {
                        // A module linked to several appliances is reprocessed once for each of
                        // them.
                        PWPowerModuleLog.ReprocessModule(appliance.Module,fromdate);
                    }
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Creates r_&lt;parent&gt;_&lt;child&gt; with ids, UUIDs and the three dates defaulting to
        /// the epoch. Returns false when the table already exists.
        /// </summary>
        internal static bool CreateRelation(string parent,string child)
        {
            // Reports a tick with count 0 rather than advancing _step; _busyCallback must be set.
            _busyCallback(0,null);
            // For example ("Gateway","Room") creates r_Gateway_Room with GatewayID, RoomID,
            // GatewayUUID and RoomUUID.
            return PWDBObject.ForceQuery(String.Format("CREATE TABLE [r_{0}_{1}] ([{0}ID] INT DEFAULT 0,[{1}ID] INT DEFAULT 0,[{0}UUID] CHAR(32) DEFAULT '',[{1}UUID] CHAR(32) DEFAULT '',[CreatedDate] DATE DEFAULT {2},[DeletedDate] DATE DEFAULT {2},[ChangedDate] DATE DEFAULT {2})",parent,child,PWDBObject.ToSQLDate(Constant.VALNELIX_EPOCH)));
        }

        /// <summary>
        /// Moves a parent-child link into r_&lt;Parent&gt;_&lt;Child&gt;. An existing table gets
        /// date columns filled from both records. A new table is filled from the child's
        /// &lt;Parent&gt;ID column, and the old id columns are dropped afterwards.
        /// </summary>
        internal static bool ConvertRelation(string parent, string child)
        {
            // Same count-0 tick as CreateRelation; _busyCallback must be set.
            _busyCallback(0,null);
            
            // 2009-05-04: relations are from the first record in the table that the value has been assigned,
            // or if no relation otherwise cleared with 0.
            //

            string reltable = string.Format("r_{0}_{1}",parent,child);
            // prntref and childref are the id column names, for example Network and Module give
            // NetworkID and ModuleID in r_Network_Module.
            string prntref = string.Format("{0}ID",parent);
            string childref = string.Format("{0}ID",child);

            // create new relations table
            if(!PWDBObject.ForceQuery( string.Format("CREATE TABLE [{0}] ([{1}] INT, [{2}] INT)",reltable,prntref,childref)))
            {
                // relations table already exists: add the dates to the existing relations
                if(!PWDBObject.ForceQuery(string.Format("ALTER TABLE [{0}] ADD COLUMN [CreatedDate] DATE DEFAULT {1}",reltable,PWDBObject.ToSQLDate(Constant.VALNELIX_EPOCH))))
                    return false;
                // Reaching this line means CreatedDate was just added, so existing-table
                // conversion happens once; a later call returns false at the check above.
                PWDBObject.ForceQuery(string.Format("ALTER TABLE [{0}] ADD COLUMN [DeletedDate] DATE DEFAULT {1}",reltable,PWDBObject.ToSQLDate(Constant.VALNELIX_EPOCH)));
                PWDBObject.ForceQuery(string.Format("ALTER TABLE [{0}] ADD COLUMN [ChangedDate] DATE DEFAULT {1}",reltable,PWDBObject.ToSQLDate(Constant.VALNELIX_EPOCH)));
                
                // convert existing relations
                List<Hashtable> rows;
                try
                {
                    // A failing select leaves an empty list, so the loop below does nothing.
                    rows = PWDBObject.FetchList(String.Format("SELECT [{0}],[{1}] FROM [{2}]",prntref,childref,reltable));
                }
                catch
                {
                    rows = new List<Hashtable>(0);
                }
                foreach(Hashtable row in rows)
                {
                    int prntid=(int)row[prntref];
                    int childid=(int)row[childref];
                    // Each relation row costs two lookups. The dates are unboxed as DateTime, so a
                    // null date in either record throws out of this method.
                    Hashtable prntregister = PWDBObject.FetchRow(String.Format("SELECT [ID],[CreatedDate],[DeletedDate] FROM [{0}] WHERE [ID]={1}",parent,prntid));
                    Hashtable childregister = PWDBObject.FetchRow(String.Format("SELECT [ID],[CreatedDate],[DeletedDate] FROM [{0}] WHERE [ID]={1}",child,childid));
                    // Relations pointing at a missing parent or child are deleted.
                    if(prntregister==null || childregister==null)
                    {
                        // No register. Discard relation completely
                        PWDBObject.ForceQuery(String.Format("DELETE FROM [{0}] WHERE [{1}]={2} AND [{3}]={4}",reltable,prntref,prntid,childref,childid));
                    }
                    else
                    {
                        // Set relation create and delete dates to the latest of parent and child dates.
                        DateTime dtc = (DateTime)prntregister["CreatedDate"]>(DateTime)childregister["CreatedDate"]? (DateTime)prntregister["CreatedDate"]: (DateTime)childregister["CreatedDate"];
                        // For example a parent created 2008-01-01 and a child created 2008-03-01
                        // give the relation CreatedDate 2008-03-01; DeletedDate is picked the same
                        // way.
                        DateTime dtd = (DateTime)prntregister["DeletedDate"]>(DateTime)childregister["DeletedDate"]? (DateTime)prntregister["DeletedDate"]: (DateTime)childregister["DeletedDate"];

                        // The UPDATE matches on both ids, so duplicate relation rows all receive
                        // the same dates.
                        PWDBObject.ForceQuery(String.Format("UPDATE [{0}] SET [CreatedDate]={1}, [DeletedDate]={2} WHERE [{3}]={4} AND [{5}]={6}",reltable,PWDBObject.ToSQLDateTime(dtc),PWDBObject.ToSQLDateTime(dtd),prntref,prntid,childref,childid));
                    }
                }
            }
            else
            {
                // directly add relations to the relation table as parent id field
                PWDBObject.ForceQuery(string.Format("ALTER TABLE [{0}] ADD COLUMN [CreatedDate] DATE DEFAULT {1}",reltable,PWDBObject.ToSQLDate(Constant.VALNELIX_EPOCH)));
                PWDBObject.ForceQuery(string.Format("ALTER TABLE [{0}] ADD COLUMN [DeletedDate] DATE DEFAULT {1}",reltable,PWDBObject.ToSQLDate(Constant.VALNELIX_EPOCH)));
                PWDBObject.ForceQuery(string.Format("ALTER TABLE [{0}] ADD COLUMN [ChangedDate] DATE DEFAULT {1}",reltable,PWDBObject.ToSQLDate(Constant.VALNELIX_EPOCH)));
                
                // convert existing relations
                List<Hashtable> rows;
                try
                {
                    // Only children with a positive parent id become relation rows.
                    rows = PWDBObject.FetchList(String.Format("SELECT [ID],[{0}],[CreatedDate],[DeletedDate] FROM [{1}] WHERE [{0}]>0",prntref,child));
                }
                catch
                {
                    rows = new List<Hashtable>(0);
                }
                foreach(Hashtable row in rows)
                {
                    // Add relation. Create and delete are set by the child data.
                    PWDBObject.ForceQuery(String.Format("INSERT INTO [{0}] ([{1}],[{2}],[CreatedDate],[DeletedDate]) VALUES ({3},{4},{5},{6})",reltable,prntref,childref,(int)row[prntref],(int)row["ID"],PWDBObject.ToSQLDateTime((DateTime)row["CreatedDate"]),PWDBObject.ToSQLDateTime((DateTime)row["DeletedDate"])));
                }

                // Both id columns are dropped even when a table holds no such column. The failure
                // is ignored.
                PWDBObject.ForceQuery(String.Format("ALTER TABLE [{0}] DROP COLUMN [{1}]",parent,childref));
                PWDBObject.ForceQuery(String.Format("ALTER TABLE [{0}] DROP COLUMN [{1}]",child,prntref));
            }
            // Both a fresh table and a completed date conversion return true.
            return true;
        }

        /// <summary>
        /// Replaces the ScheduleID and SchedulePriority columns of tbl with a ScheduleItem linked
        /// to the record and, if set, to the schedule.
        /// </summary>
        internal static void ConvertScheduleRelations(string tbl,Type prnt)
        {
            _busyCallback(0,null);
            // Both relation tables are set up before any schedule item is linked below.
            ConvertRelation("Schedule","ScheduleItem");
            ConvertRelation(tbl,"ScheduleItem");
            
            string idfld=string.Format("{0}ID",tbl);
            List<Hashtable> rows;
            try
            {
                // The rows still carry ScheduleID and SchedulePriority, which are dropped only
                // after every item has been made.
                rows = PWDBObject.FetchList(String.Format("SELECT [ID],[ScheduleID],[SchedulePriority],[CreatedDate],[DeletedDate] FROM [{0}]",tbl));
            }
            catch
            {
                rows = new List<Hashtable>(0);
            }
            foreach(Hashtable row in rows)
            {
                int prntid=(int)row["ID"];
                int schedid=(int)row["ScheduleID"];
                // ScheduleID below 0 gives priority 0, 0 gives 99, and any other value keeps
                // SchedulePriority.
                int prio = schedid<0?0: schedid==0? 99: (int)row["SchedulePriority"];

                // For example ScheduleID -1 gives priority 0 and an item with no schedule link,
                // and ScheduleID 7 with priority 3 gives an item of priority 3 linked to schedule
                // 7.
                if(schedid<0)
                    schedid=0;
                // An item is made when a schedule is set or the priority is 0 or lower. A record
                // with ScheduleID 0 (priority 99) gets none.
                if(schedid!=0 || prio<=0)
                {
                    // The item is stored before AddToParent so it already has its new id when the
                    // links are made.
                    PWScheduleItem item = new PWScheduleItem(0);
                    item.Priority=prio;
                    item.Store();
                    if(schedid>0)
                    {
                        item.AddToParent(PWSchedule.Get(schedid));
                    }
                    // prnt and prntid together load the owning record through PWClassObject.Get.
                    item.AddToParent(PWClassObject.Get(prnt,prntid));
                }
            }

            PWDBObject.ForceQuery(String.Format("ALTER TABLE [{0}] DROP COLUMN [ScheduleID]",tbl));
            PWDBObject.ForceQuery(String.Format("ALTER TABLE [{0}] DROP COLUMN [SchedulePriority]",tbl));
        }

        /// <summary>
        /// One single-column index per name, with the index named after its column. Failures, such
        /// as an index that already exists, are ignored.
        /// </summary>
        public static void IndexTable(string tbl,string[] index)
        {
            // For example IndexTable("Scan_Log", {"RoomID"}) runs CREATE INDEX [RoomID] ON
            // [Scan_Log] ([RoomID]).
            foreach( string s in index)
                PWDBObject.ForceQuery(string.Format("CREATE INDEX [{0}] ON [{1}] ([{0}])",s,tbl));
        }

        /// <summary>
        /// Rebuilds tbl with only the listed columns by copying to tbl_tmp, dropping tbl and
        /// copying back. tbl_tmp is dropped on any exit, including the false returns.
        /// </summary>
        public static bool CleanupTable(string tbl,string columns,string[] index)
        {
            // Reports a count-0 tick; _busyCallback must be set.
            _busyCallback(0, null);
            
            // Clears a leftover tmp table from an earlier run so SELECT INTO does not fail.
            PWDBObject.ForceQuery(string.Format("DROP TABLE [{0}_tmp]",tbl));
            try
            {
                // columns is inserted into the SQL as given, for example "[ID],[Name]". If any
                // listed column is missing from tbl the SELECT does not succeed and false is
                // returned with tbl untouched.
                if(!PWDBObject.ForceQuery(string.Format("SELECT {0} INTO [{1}_tmp] FROM [{1}]",columns,tbl)))
                    return false;
                // The indexes are created on the original table before it is dropped.
                IndexTable(tbl,index);
                // The copy back uses SELECT *, so the rebuilt table has exactly the columns kept
                // in tbl_tmp.
                PWDBObject.ForceQuery(string.Format("DROP TABLE [{0}]",tbl));
                if(!PWDBObject.ForceQuery(string.Format("SELECT * INTO [{1}] FROM [{1}_tmp]",columns,tbl)))
                    return false;
            }
            finally
            {
                PWDBObject.ForceQuery(string.Format("DROP TABLE [{0}_tmp]",tbl));
            }

            return true;
        }
 
        /// <summary>
        /// Second upgrade pass, run through the loaded classes rather than plain SQL. It returns
        /// the later of the reached version and updatedversion, and stores that as DatabaseVersion.
        /// </summary>
        public static string FinishUpgrade(string dbversion,string updatedversion, bool nocleanup)
        {
            // Data-layer progress again becomes _busyCallback ticks until SetProgressHandler(null)
            // further down.
            PWDataObject.SetProgressHandler(new PWDataObject.ProgressCallBackHandler(_progressCallBackHandler));

            // dbttimestamp starts at the version passed in and each step sets it to its own label.
            // dbversion itself never changes, so every step is chosen against the version read
            // before the upgrade.
            string dbttimestamp = dbversion;
     
             // Action done once when appropriate
            PWMinuteLog.AlterTable(1);
            PWMinuteLog.AlterTable(2);
            PWMinuteLog.AlterTable(3);
            PWMinuteLog.AlterTable(5);
            PWMinuteLog.AlterTable(15);

            // Circle profit fix
            if(!PWDBObject.IsSql && !PWDBObject.IsSqlite)
            {
                // As in UpdateStructure, the first group of steps only runs for Jet databases.
                if(dbversion.CompareTo("2009-10-01")<0)
                {
                    dbttimestamp="2009-10-01";
                    foreach(PWAppliance appliance in PWAppliance.List)
                    {
                        // Every appliance's total is recalculated through PWApplianceLog.
                        PWApplianceLog.CalcApplianceTotal(appliance);
                    }
                }

                // LogAddress reprocessing
                if (dbversion.CompareTo("2010-06-01")<0)
                {
                    // This step leaves dbttimestamp unchanged. For example FirstSeenLogAddress 120
                    // with LogAddress 100 becomes 0, and a LastCompleteAddress of 110 then falls
                    // back to that 0.
                    foreach (PWModule module in Modules)
                    {
                        // A FirstSeenLogAddress past the module's LogAddress is reset to 0. A
                        // LastCompleteAddress past it falls back to FirstSeenLogAddress.
                        if( module.FirstSeenLogAddress > module.LogAddress)
                        {
                            module.FirstSeenLogAddress = 0;
                        }
                        if(module.LastCompleteAddress > module.LogAddress)
                        {
                            module.LastCompleteAddress = module.FirstSeenLogAddress;
                        }
                        // Every module is stored, whether or not either address changed.
                        module.Store();
                    }
                }

                if(dbversion.CompareTo("2009-12-15")<0)
                {
                    dbttimestamp="2009-12-15";
                    dbgWrite("DAL: Updating database to version {0}",dbttimestamp);

                    _busyCallback(_step++,"Checking history");

                    // Reprocessing starts at 2007-06-01, the base date the older hour offsets were
                    // counted from.
                    ReprocessModuleLog(new DateTime(2007,6,1));
                }

                // Only versions from 2010-01-01 up to, but not including, 2010-02-02 are
                // reprocessed from 2010-02-01.
                if(dbversion.CompareTo("2010-01-01")>=0 && dbversion.CompareTo("2010-02-02")<0)
                {
                    dbttimestamp="2010-02-02";
                    dbgWrite("DAL: Updating database to version {0}",dbttimestamp);

                    _busyCallback(_step++,"Checking history");

                    ReprocessModuleLog(new DateTime(2010,2,1));
                }

                if(dbversion.CompareTo("2010-03-04")<0)
                {
                    dbttimestamp="2010-03-04";
                    dbgWrite("DAL: Updating database to version {0}",dbttimestamp);

                    _busyCallback(_step++,"Cleaning up database");
                    // Raw buffer rows processed on or before 2007-06-01 are removed before the
                    // schedules are rewritten.
                    PWDBObject.ForceQuery("DELETE FROM [Module_Data_Buffer] WHERE [Processed]<=#2007-06-01#");
    
                    foreach(PWSchedule schedule in PWSchedule.List)
                    {
                        // Assigning the value to itself and storing it rewrites each schedule in
                        // the current format.
                        schedule.ScheduleValues=schedule.ScheduleValues;
                        schedule.Store();
                    }
                }
                
                if(dbversion.CompareTo("2010-04-02")<0)
                {
                    dbttimestamp="2010-04-02";
                    dbgWrite("DAL: Updating database to version {0}",dbttimestamp);

                    _busyCallback(_step++,"Cleaning up database");

                    // Buffer rows with any slot not on a whole hour are deleted.
                    PWDBObject.ForceQuery("DELETE from [Module_Data_buffer] WHERE MINUTE([LogDate0])<>0 OR MINUTE([LogDate1])<>0 OR MINUTE([LogDate2])<>0 OR MINUTE([LogDate3])<>0");
                    // The module repair below runs only when the delete from the processed buffer
                    // succeeded.
                    if(PWDBObject.ForceQuery("DELETE from [Module_Data_buffer_processed] WHERE MINUTE([LogDate0])<>0 OR MINUTE([LogDate1])<>0 OR MINUTE([LogDate2])<>0 OR MINUTE([LogDate3])<>0"))
                    {
                        // Get modules who are affected by the deleted processed records.
                        var fixups = PWDBObject.FetchList("SELECT [ModuleID], Max([LogAddress]) AS MaxLogAddress FROM Module_Data_buffer_processed WHERE [LogDate0]<#2010-04-15# GROUP BY [ModuleID]");
                        List<PWModule> reprocess = new List<PWModule>();
                        foreach(var row in fixups)
                        {
                            int modid=(int)row["ModuleID"];
                            int maxlogaddress=(int)row["MaxLogAddress"];
                            // Modules that cannot be found have Id 0 and are skipped by the test
                            // below.
                            PWModule module = PWModule.Get(modid);
                            // Modules whose processed data was cut have LastCompleteAddress wound
                            // back to the highest address still stored, so they are processed
                            // again from there.
                            if(module.Id>0 && maxlogaddress<module.LastCompleteAddress)
                            {
                                module.LastCompleteAddress = maxlogaddress;
                                module.MissingLogAddresses = null;
                                module.Store();
                                reprocess.Add(module);
                            }
                        }
                        // Make sure no exessive usages are stored anymore.
                        PWModuleLog.ShrinkProcessed();
                        
                        // Regenerate historic data
                        foreach(PWModule module in reprocess)
                        {
                            // Each rewound module is reprocessed from the date part of its
                            // FirstSeenDate.
                            PWPowerModuleLog.ReprocessModule(module,module.FirstSeenDate.Date);
                        }
                    }
                }
            }

            // 2011-05-05 - Cleaning names and macaddresses
            if (dbversion.CompareTo("2011-05-05") < 0)
            {
                dbttimestamp = "2011-05-05";
                dbgWrite("DAL: Updating database to version {0}", dbttimestamp);

                _busyCallback(_step++, "Cleaning up database");
                foreach (int moduleid in PWModule.ListAllIds)
                {
                    // The module history from DateTime.MinValue is used here, so deleted modules
                    // are cleaned too.
                    PWModule module = PWModule.GetFromHistory(moduleid, DateTime.MinValue);
                    // Ids with no record in the history come back with Id 0 and are skipped.
                    if (module.Id > 0)
                    {
                        if ((_step++ % 10) == 0)
                            _busyCallback(_step, "Cleaning up database");
                        // Modules lose every control character and space in their names and MACs.
                        // Appliance names below keep spaces, since only \0 to \x1F is removed
                        // there.
                        module.Name = Regex.Replace(module.Name, "[\0- ]", "").Trim();
                        // For example a MAC stored as "000D 6F00\t12" becomes "000D6F0012", since
                        // the range \0 to space also covers tabs.
                        module.MACAddress = Regex.Replace(module.MACAddress, "[\0- ]", "").Trim();
                        module.Store();
                    }
                }
                foreach (int applianceid in PWAppliance.ListAllIds)
                {
                    PWAppliance appliance = PWAppliance.GetFromHistory(applianceid, DateTime.MinValue);
                    if (appliance.Id > 0)
                    {
                        if ((_step++ % 10) == 0)
                            _busyCallback(_step, "Cleaning up database");
                        // For example the name "Lamp\t " becomes "Lamp": the tab is removed and
                        // Trim drops the trailing space.
                        appliance.Name = Regex.Replace(appliance.Name, "[\0-\x1F]", "").Trim();
                        if (appliance.FirstSeenDate < appliance.CreatedDate)
                        {
                            appliance.FirstSeenDate = appliance.CreatedDate;
                        }
                        appliance.Store();
                    }
                }
            }

            // 2011-06-03 - reprocess buffered data and classify groups
            if (!nocleanup && dbversion.CompareTo("2011-06-03") < 0)
            {
                dbttimestamp = "2011-06-03";
                // With nocleanup set this step is skipped and dbttimestamp is not moved to
                // 2011-06-03 by it.
                List<int> moduleids = PWDBObject.FetchIntList("SELECT DISTINCT [ModuleID] FROM [Module_Data_buffer]");
                foreach (int moduleid in moduleids)
                {
                    PWModule module = PWModule.Get(moduleid);
                    if (module.Id > 0)
                    {
                        PWPowerModuleLog.ReprocessModule(module, module.FirstSeenDate.Date);
                    }
                }
                foreach (PWGroup group in PWGroup.List)
                {
                    // Group type is decided in a fixed order: any trigger makes it 'switching',
                    // otherwise hidden or broadcast makes it 'application', otherwise it becomes
                    // 'report' with its broadcast MAC cleared.
                    if (group.Triggers.Count > 0)
                    {
                        group.Type = "switching";
                    }
                    else if (group.IsHidden || group.UseBroadcast)
                    {
                        group.Type = "application";
                    }
                    else
                    {
                        group.Type = "report";
                        group.BroadcastMac = "";
                    }
                    group.Store();
                }
            }

             // 2011-06-10 - some module corrections
            if (dbversion.CompareTo("2011-06-10") < 0)
            {
                dbttimestamp = "2011-06-10";
                dbgWrite("DAL: Updating database to version {0}", dbttimestamp);
                
                // Some error corrections
                foreach(var module in PWModule.List)
                {
                    switch (module.Type)
                    {
                        // circle needs to be corrected for switching plugs
                        case 1:
                        case 2:
                        {
                            // IsProducer is copied from the linked appliance only where the two
                            // differ, and the module is stored only then.
                            if(module.Appliance!=null && module.IsProducer!=module.Appliance.IsProducer)
                            {
                                module.IsProducer=module.Appliance.IsProducer;
                                module.Store();
                            }
                        }
                        break;
                        case 5:
                        case 6:
                        {
                            // Types 5 and 6 without a room get the "firo" parameter.
                            if(module.RoomId==0)
                            {
                                // No Store call follows in this block.
                                module.SetParameter("firo",true);
                            }
                        }
                        break;
                    }
                }
                // Update appliance total counter
                foreach(var app in PWAppliance.List)
                {
                    // Only producer appliances have their totals recalculated here.
                    if (app.IsProducer)
                    {
                        PWApplianceLog.CalcApplianceTotal(app);
                    }
                }
            }

            // 2011-06-30 - preinstalled groups somehow not maintained
            if (dbversion.CompareTo("2011-06-30") < 0)
            {
                dbttimestamp = "2011-06-30";
                dbgWrite("DAL: Updating database to version {0}", dbttimestamp);

                foreach (var grp in PWGroup.List)
                {
                    // Any group with a non-empty BroadcastMac is marked UseBroadcast and stored.
                    if (grp.BroadcastMac.Length > 0)
                    {
                        grp.UseBroadcast = true;
                        grp.Store();
                    }
                }

                // Both flat-tree display settings are switched on by assigning Bool.
                PWSetting.GetByName("GraphsShowFlatTree").Bool = true;
                PWSetting.GetByName("GroupsShowFlatTree").Bool = true;
            }
        
            // 2011-07-03 - Update groups for 0.9.0
            if (dbversion.CompareTo("2011-07-03") < 0)
            {
                dbttimestamp = "2011-07-03";
                dbgWrite("DAL: Updating database to version {0}", dbttimestamp);

                foreach (var grp in PWGroup.List)
                {
                    if( grp.UseBroadcast)
                    {
                        // SetSendGroup runs for every group with UseBroadcast, including groups
                        // switched on by the 2011-06-30 step in this same call.
                        grp.SetSendGroup();
                    }
                }
            }

            if(dbversion.CompareTo("2011-07-05") < 0)
            {
                dbttimestamp="2011-07-05";
                dbgWrite("DAL: Updating database to version {0}",dbttimestamp);

                // Circle data can be corrupted by a bug in the ip data exchange. Force reprocessing of all small logs.
                DateTime fromdate = new DateTime(2011, 09, 18);
                foreach(PWModule module in PWModule.List)
                {
                    // Only producer modules last seen on or after fromdate are rewound.
                    if(module.IsProducer && module.LastSeenDate>=fromdate)
                    {
                        // The last 60 log addresses are marked incomplete so they are read again.
                        // For example LogAddress 100 gives 40, and 50 gives 0.
                        if (module.LogAddress>60)
                        {
                            module.LastCompleteAddress = module.LogAddress - 60;
                        }
                        else
                        {
                            module.LastCompleteAddress = 0;
                        }
                        // Flush is used here where the other steps call Store.
                        module.Flush();
                    }
                }
            }

            if(dbversion.CompareTo("2011-07-06")<0)
            {
                dbttimestamp="2011-07-06";
                dbgWrite("DAL: Updating database to version {0}",dbttimestamp);

                DateTime fromdate = new DateTime(2011,09,18);
                foreach(PWModule module in PWModule.List)
                {
                    // Only spaces are removed here; other whitespace in the MAC is left in place.
                    module.MACAddress = module.MACAddress.Replace(" ","");
                    module.Store();
                }
            }

            if(dbversion.CompareTo("2011-12-01")<0)
            {
                dbttimestamp="2011-12-01";
                dbgWrite("DAL: Updating database to version {0}",dbttimestamp);

                // Correct triggers. Due to an error triggers have been stored to the daily log.
                foreach(PWModule module in PWModule.ListByType(PWModule.TYPE_SENSE))
                {
                    PWTrigger.CorrectTrigger(module);
                }
            }

            if(dbversion.CompareTo("2012-01-03")<0)
            {
                dbttimestamp="2012-01-03";
                dbgWrite("DAL: Updating database to version {0}",dbttimestamp);

                foreach(PWModule module in PWModule.ListByType(PWModule.TYPE_MODBUSMETER))
                {
                    // Vendor names in HardwareVersion are shortened: "legrand" to "lgr", "janitza"
                    // to "jnz", "valnelix" to "plu". The result is lower case.
                    module.HardwareVersion=module.HardwareVersion.ToLower().Replace("legrand","lgr").Replace("janitza","jnz").Replace("valnelix","plu");
                    module.Store();
                }
            }

            if(dbversion.CompareTo("2012-06-01")<0)
            {
                dbttimestamp="2012-06-01";
                dbgWrite("DAL: Updating database to version {0}",dbttimestamp);

                // Recalculate from beginning per appliance since some kind of tariff endtime information is missing.
                PWApplianceLog.ResetAllTariffs();
                // The flag makes the recalculation block further down run in this same call.
                RecalculateApplianceLogs=true;
            }


            // A blank maintenance interval means none of these defaults exist, so all of them are
            // written.
            if(PWSetting.GetByName("SedDefaultMaintenanceInterval").String=="")
            {
                // Add default settings for SED's if none are found
                PWSetting.GetByName("SedDefaultMaintenanceInterval").String="1440";
                // Interval 1440 and duration 10 are also written again by the 2014-07-01 step
                // below.
                PWSetting.GetByName("SedDefaultMaintenanceDuration").String="10";
                PWSetting.GetByName("SenseDefaultMeasuringInterval").String="15";
                PWSetting.GetByName("ScanDefaultSwitchOffDelay").String="15";
                PWSetting.GetByName("ScanDefaultSensitivity").String="medium";
                PWSetting.GetByName("ScanDefaultDaylightOverride").Bool=false;
            }

            // Checked separately, so a database that already had the maintenance defaults still
            // gets the boundary defaults once.
            if(PWSetting.GetByName("SenseDefaultBoundaryAction").String=="")
            {
                PWSetting.GetByName("SenseDefaultBoundaryAction").String="none";
                PWSetting.GetByName("SenseDefaultBoundaryType").String="none";
                PWSetting.GetByName("SenseDefaultTemperatureBoundaryMax").Int=0;
                PWSetting.GetByName("SenseDefaultTemperatureBoundaryMin").Int=0;
                PWSetting.GetByName("SenseDefaultHumidityBoundaryMax").Int=0;
                PWSetting.GetByName("SenseDefaultHumidityBoundaryMin").Int=0;
            }

            if(dbversion.CompareTo("2014-07-01")<0)
            {
                dbttimestamp="2014-07-01";
                dbgWrite("DAL: Updating database to version {0}",dbttimestamp);

                // Add default settings for SED's
                PWSetting.GetByName("SedDefaultMaintenanceInterval").String="1440";
                PWSetting.GetByName("SedDefaultMaintenanceDuration").String="10";
            }

            // Must match the newest dbversion.CompareTo step above. The check below throws for any
            // database stored with a later version.
            LastSupportedDbVersion="2014-07-01";
  
            // Check applianvce history values
            if (RecalculateApplianceLogs)
            {
                // Tariffs are reset again before the per-appliance totals are recalculated.
                PWApplianceLog.ResetAllTariffs();
                foreach(PWAppliance appliance in PWAppliance.List)
                {
                    PWApplianceLog.CalcApplianceTotal(appliance);
                }
                // Clearing the flag stops the recalculation from repeating on the next call unless
                // a step sets it again.
                RecalculateApplianceLogs=false;
            }

            //
            // Cleanup unnecessary data
            //
            if (!nocleanup)
            {
                // Raw buffer rows processed before today are removed unless nocleanup is set.
                PWDBObject.ForceQuery(String.Format("DELETE from [Module_Data_buffer] WHERE [Processed]<{0}",PWDBObject.ToSQLDate(DateTime.Now.Date)));
            }

            // Lexical compare again: a stored "2015-01-01" is greater than "2014-07-01" and
            // throws, after the steps and cleanups above have already run.
            if (dbversion.CompareTo(LastSupportedDbVersion) > 0)
            {
                throw new PWException("The database is not compatible with this version of Source.");
            }
            
            // Log rows dated a year or more in the future are deleted.
            PWDBObject.ForceQuery(string.Format("DELETE FROM [{0}] WHERE [LogDate]>={1}", PWApplianceLog.GetTableName(false), PWDBObject.ToSQLDate(DateTime.Now.AddYears(1))));

            //
            // Remove data checker
            //
            PWDataObject.SetProgressHandler(null);

            // Auto-fix control types
            foreach (PWAppliance app in PWAppliance.List)
            {
                try
                {
                    // Errors are ignored per appliance so one bad record does not stop the rest.
                    PWCustomMeter.CheckFixedApplianceTypes(app.Module, app);
                }
                catch
                {
                }
            }
            
            //
            // Remove data checker
            //
            PWDataObject.SetProgressHandler(null);

            // Whichever version string is later wins. For example "2014-07-01" against
            // "2012-06-01" keeps "2014-07-01".
            dbttimestamp = dbttimestamp.CompareTo(updatedversion) > 0 ? dbttimestamp : updatedversion;
            // The stored version is the later of the two, so an older updatedversion from the
            // caller cannot move it back.
            PWSetting.GetByName("DatabaseVersion").String = dbttimestamp;

            // License issues
            {
                // An empty or missing LicenseFeatureNames setting is filled with the constant at
                // the top of the class.
                string licensestring = PWSetting.GetByName("LicenseFeatureNames").String;
                if (string.IsNullOrEmpty(licensestring))
                    PWSetting.GetByName("LicenseFeatureNames").String =  _licenseFeatureNames;
                // CheckForHoles runs once per database. The flag stops it running again.
                if (!PWSetting.GetByName("CheckedForHoles").Bool)
                {
                    // Check for holes
                    PWMinuteLog.CheckForHoles();
                    PWSetting.GetByName("CheckedForHoles").Bool = true;
                }
                return dbttimestamp;
            }
        }

        /// <summary>
        /// Writes one table in export format. Before the first row it writes "==!Table!==" and the
        /// column names separated by '\b'. Progress is reported every 500 rows.
        /// </summary>
        internal static bool FetchedRowHandler(object obj,string table,Hashtable row,int cnt)
        {
            // obj is the StreamWriter that Export passes through ProcessList as its context
            // object.
            StreamWriter fl = (StreamWriter)obj;

            // cnt 0 marks the first row, so a table that yields no rows gets no section in the
            // file.
            if(cnt==0)
            {
                fl.WriteLine(string.Format("==!{0}!==",table));
                StringBuilder sb = new StringBuilder(row.Count);
                foreach(DictionaryEntry e in row)
                {
                    // For example keys ID and Name give "\bID\bName", which becomes "ID\bName"
                    // after the cut below.
                    sb.AppendFormat("{0}{1}","\b",e.Key.ToString());
                }
                // Substring(1) drops the leading '\b'.
                fl.WriteLine(sb.ToString().Substring(1));
            }
            // cnt is a copy, so this increment does not carry to the next call.
            if(cnt++%500==0)
            {
                // Fires on rows 0, 500, 1000 and so on.
                _busyCallback(_step++,"Converting database (phase 1): " + table);
            }
            // ExportRow formats the data line that MakeRow parses again in the import methods.
            fl.WriteLine(PWDBObject.ExportRow(row));

            return true;
        }

        /// <summary>
        /// Streams one table into fl through the row handler. whr is an optional WHERE clause, and
        /// null exports every row.
        /// </summary>
        internal static bool Export(StreamWriter fl,string table, string whr)
        {
            // ProcessList receives the table, the where clause, this row handler and the writer as
            // context; the other null arguments are passed as given.
            PWDBObject.ProcessList(table,null,whr,null,null,new PWDBObject.FetchedRowHandler(FetchedRowHandler),fl);
            return true;
        }

        /// <summary>
        /// Export for Import: entity tables first, then relations, then logs. Any exception gives
        /// false. The file is always closed.
        /// </summary>
        public static bool Export(string csvfile, ProgressHandler handler)
        {
            StreamWriter fl = null;
            const int items=20;
            int item=0;
            
            try
            {
                // Percent is item divided by items, rounded. For example item 1 of 20 gives 5, and
                // item 10 gives 50.
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
            
                // CreateText creates the file or overwrites one already at that path.
                fl = System.IO.File.CreateText(csvfile);

                // Entity tables come first, so Import has created the parents and filled its id
                // map before the relation and log tables that refer to them.
                Export(fl,"Network",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Module",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Appliance",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Room",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Group",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Schedule",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"ScheduleItem",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Trigger",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Tariff",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Stretch",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Gateway",(string)null); 
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));

                // Relation tables follow; Import inserts them as plain rows after renumbering
                // their id columns.
                Export(fl,"r_Appliance_ScheduleItem",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"r_Group_Appliance",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"r_Group_ScheduleItem",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"r_Group_Trigger",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"r_Module_Appliance",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"r_Module_Trigger",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"r_Network_Module",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"r_Gateway_Module",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"r_Room_Appliance",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"r_Room_Module",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"r_Schedule_ScheduleItem",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));

                // Log and buffer tables come last and are renumbered on import through columns
                // such as ModuleID and ApplianceID.
                Export(fl,"Appliance_Log",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Module_Data_Buffer",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Sensor_Data_Buffer",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Sense_Log",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Scan_Log",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Minute_Log_1",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Minute_Log_2",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Minute_Log_3",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Minute_Log_5",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));
                Export(fl,"Minute_Log_15",(string)null);
                if(handler!=null) handler(items,++item,(int)Math.Round(((double)item)/((double)items)*100));

                // A final report passes current equal to items and a percentage of 100.
                if(handler!=null) handler(items,items,(int)Math.Round(100.0));
                
                return true;
            }
            catch(Exception)
            {
                // Any exception, including a failure to create the file, returns false; the
                // finally block closes whatever was written.
                return false;
            }
            finally
            {
                if(fl!=null)
                    fl.Close();
            }
        }

        // Backup
        public static bool FullExport(string csvfile,ProgressHandler handler)
        {
            StreamWriter fl = null;
            
            try
            {
                fl = System.IO.File.CreateText(csvfile);

                // Setting and PersonalInfo are written here, which Export leaves out.
                Export(fl,"Setting",(string)null);
                Export(fl,"PersonalInfo",(string)null);
                Export(fl,"Appliance",(string)null);
                Export(fl,"Appliance_Log",(string)null);
                Export(fl,"Group",(string)null);
                Export(fl,"Module",(string)null);
                Export(fl,"Module_Data_Buffer",(string)null);
                Export(fl,"Minute_Log_1",(string)null);
                Export(fl,"Minute_Log_3",(string)null);
                Export(fl,"Minute_Log_5",(string)null);
                Export(fl,"Minute_Log_15",(string)null);
                Export(fl,"Module",(string)null);
                Export(fl,"Network",(string)null);
                Export(fl,"Room",(string)null);
                Export(fl,"Scan_Log",(string)null);
                Export(fl,"Schedule",(string)null);
                Export(fl,"ScheduleItem",(string)null);
                Export(fl,"Sense_Log",(string)null);
                Export(fl,"Sensor_Data_Buffer",(string)null);
                Export(fl,"Trigger",(string)null);
                Export(fl,"Tariff",(string)null);
                Export(fl,"Stretch",(string)null);
                Export(fl,"Gateway",(string)null); 
                Export(fl,"r_Appliance_ScheduleItem",(string)null);
                // The r_Gateway_ relation tables are included here but not in Export.
                Export(fl,"r_Gateway_Appliance",(string)null);
                Export(fl,"r_Gateway_Group",(string)null);
                Export(fl,"r_Gateway_Module",(string)null);
                Export(fl,"r_Gateway_Network",(string)null);
                Export(fl,"r_Gateway_Trigger",(string)null);
                Export(fl,"r_Group_Appliance",(string)null);
                Export(fl,"r_Group_ScheduleItem",(string)null);
                Export(fl,"r_Group_Trigger",(string)null);
                Export(fl,"r_Module_Appliance",(string)null);
                Export(fl,"r_Module_Trigger",(string)null);
                Export(fl,"r_Network_Module",(string)null);
                Export(fl,"r_Room_Appliance",(string)null);
                Export(fl,"r_Room_Module",(string)null);
                Export(fl,"r_Schedule_ScheduleItem",(string)null);
                return true;
            }
            catch(Exception)
            {
                return false;
            }
            finally
            {
                if(fl!=null)
                    fl.Close();
            }
        }

        /// <summary>
        /// Restores a FullExport file. Each table in the file is emptied first, then refilled.
        /// Returns the number of lines that could not be parsed.
        /// </summary>
        public static int FullImport(string csvfile, ProgressHandler handler)
        {
            StreamReader fl = null;
            int exitcnt=0;
            bool intransaction=false;

            try
            {
                Hashtable row = null;
                
                fl = System.IO.File.OpenText(csvfile);
                string tablename=null;
                string[] columns=null;
                int cnt = 0;
                int length=(int)fl.BaseStream.Length;
                string line;

                // The handler gets the file length, the stream position and a rounded percentage,
                // for example 250000 of 1000000 bytes gives 25.
                if(handler!=null) handler(length,(int)fl.BaseStream.Position,(int)Math.Round(((double)fl.BaseStream.Position)/((double)length)*100));
                // _busyCallback is called without a check, so FullImport needs InitClasses to have
                // run first.
                _busyCallback(_step++,"Converting database (phase 2)");
                // Each table's inserts run in one transaction. The transaction is closed when the
                // next table header is read and at the end.
                PWDBObject.ExecuteQuery("BEGIN TRANSACTION");
                intransaction=true;

                while(fl.EndOfStream==false)
                {
                    // cnt advances on every loop pass and restarts at each table header, so the
                    // handler fires on every 500th line of a table.
                    if(handler!=null && (cnt++%500)==0)
                    {
                        // Returning false from handler stops the read. The open transaction is
                        // still ended below.
                        if(!handler(length,(int)fl.BaseStream.Position,(int)Math.Round(((double)fl.BaseStream.Position)/((double)length)*100)))
                            break;
                        _busyCallback(_step++,null);
                    }
                    
                    line=fl.ReadLine();

                    // For "==!Setting!==", Substring(3) gives "Setting!==", which splits into
                    // ["Setting",""] (length 2). Data lines split into a single part.
                    string[] tables = line.Substring(3).Split(new string[] {"==!","!=="},StringSplitOptions.None);
                    if(tables.Length==2)
                    {
                        // table start
                        PWDBObject.ExecuteQuery("END TRANSACTION");
                        intransaction=false;
                        // The name is put straight into SQL, so only letters, digits and
                        // underscore are accepted.
                        if(!IsValidTableName(tables[0]))
                            throw new PWException("Invalid table name in import file.");
                        tablename=tables[0];
                        _busyCallback(_step++,"Converting database (phase 2): " + tablename);

                        // The line after a header holds the '\b'-separated column names written by
                        // FetchedRowHandler.
                        line=fl.ReadLine();
                        columns = line.Split('\b');
                        cnt = 0;

                        // delete
                        PWDBObject.ExecuteQuery(String.Format("DELETE FROM [{0}]",tablename));

                        // The DELETE runs between transactions, and the new transaction is opened
                        // after it.
                        PWDBObject.ExecuteQuery("BEGIN TRANSACTION");
                        intransaction=true;
                    }
                    else
                    {
                        // data
                        row = PWDBObject.MakeRow(columns,line);
                            
                        // A null row from MakeRow is counted in the returned total and skipped.
                        if(row==null)
                        {
                            exitcnt++;
                            continue;
                        }
                           
                        // Each row is inserted into the table named by the latest header, inside
                        // that table's open transaction.
                        PWDBObject.ExecuteQuery(PWDBObject.BuildInsert(tablename,row,(string)null));
                    }
                }
                PWDBObject.ExecuteQuery("END TRANSACTION");
                intransaction=false;
                
                if(handler!=null) handler(0,(int)fl.BaseStream.Position,100);
                
                _busyCallback(_step++,"Finished converting database (phase 2)");

                return exitcnt;
            }
            catch
            {
                // An open transaction is ended before the exception is rethrown.
                if(intransaction)
                    PWDBObject.ExecuteQuery("END TRANSACTION");
                throw;
            }
            finally
            {
                if(fl!=null)
                    fl.Close();
            }
        }

        /// <summary>
        /// First pass over an Import file. It only reads live relation rows to fill the network,
        /// module and appliance maps that the second pass needs.
        /// </summary>
        public static int ImportPhase1(string csvfile,ProgressHandler handler,ProgressMessageHandler msghandler)
        {
            StreamReader fl = null;
            Hashtable row;
            int exitcnt=0;
            int length=0;
            string tablename=null;
            string[] columns=null;
            int cnt = 0;
            string line;

            try
            {
                // Create per-import dictionaries.
                _importnetworkmodulerelation = new Dictionary<int,List<int>>();
                _importmodulenetworkrelation = new Dictionary<int,int>();
                _importmoduleappliancerelation = new Dictionary<int,int>();

                fl = System.IO.File.OpenText(csvfile);
                // The length feeds the percentage reports to handler.
                length=(int)fl.BaseStream.Length;

                tablename=null;
                columns=null;
                cnt = 0;
                
                // msghandler is called without a null check, so callers must supply one.
                msghandler("Import phase 1: \n");
                if(handler!=null) handler(length,(int)fl.BaseStream.Position,(int)Math.Round(((double)fl.BaseStream.Position)/((double)length)*100));
                
                while(fl.EndOfStream==false)
                {
                    // Progress fires every 10 lines per table, more often than FullImport's 500.
                    if(handler!=null && (cnt++%10)==0)
                    {
                        if(!handler(length,(int)fl.BaseStream.Position,(int)Math.Round(((double)fl.BaseStream.Position)/((double)length)*100)))
                            break;
                    }
                    
                    line=fl.ReadLine();

                    // Same header test as FullImport, but the name is not validated here because
                    // it is only compared and never put into SQL.
                    string[] tables = line.Substring(3).Split(new string[] {"==!","!=="},StringSplitOptions.None);
                    if(tables.Length==2)
                    {
                        // table start
                        tablename=tables[0];

                        line=fl.ReadLine();
                        columns = line.Split('\b');
                        cnt = 0;
                    }
                    else if(tablename.StartsWith("r_"))
                    {
                        // Only r_ tables are parsed; lines of other tables are read past without
                        // parsing.
                        row = PWDBObject.MakeRow(columns,line);
                            
                        if(row==null)
                        {
                            exitcnt++;
                            continue;
                        }
                        
                        // Skip deleted relations
                        if( row.ContainsKey("CreatedDate") && row.ContainsKey("DeletedDate") && ((DateTime)row["DeletedDate"])>=((DateTime)row["CreatedDate"]))
                        {
                            continue;
                        }
                        
                        if(tablename=="r_Network_Module")
                        {
                            // These are the file's ids; Import later maps them to ids in the
                            // target database.
                            int nw = (int)row["NetworkID"];
                            int md = (int)row["ModuleID"];
                            
                            if(!_importnetworkmodulerelation.ContainsKey(nw))
                            {
                                _importnetworkmodulerelation.Add(nw,new List<int>());
                            }
                            // A module listed twice under one network is kept once; a module under
                            // two networks ends up mapped to the later one in the reverse map.
                            if(!_importnetworkmodulerelation[nw].Contains(md))
                            {
                                _importnetworkmodulerelation[nw].Add(md);
                            }
                            _importmodulenetworkrelation[md] = nw;
                        }
                        else if(tablename=="r_Module_Appliance")
                        {
                            int md = (int)row["ModuleID"];
                            int ap = (int)row["ApplianceID"];

                            _importmoduleappliancerelation[md] = ap;
                        }
                    }
                }

                if(handler!=null) handler(0,(int)fl.BaseStream.Position,100);
                msghandler("finished.\r\n");
                return exitcnt;
            }
            catch(Exception e)
            {
                // The error is reported through msghandler and rethrown, leaving the partly filled
                // maps in place.
                msghandler("error: {0}\r\n",e.Message);
                throw e;
            }
            finally
            {
                if(fl!=null)
                    fl.Close();
            }
        }

        /// <summary>
        /// Only letters, digits and underscore are allowed. The empty string is rejected.
        /// </summary>
        private static bool IsValidTableName(string name)
        {
            // For example "Appliance_Log" passes, while "r_Room Module" fails because of the
            // space.
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, "^[A-Za-z0-9_]+$");
        }

        /// <summary>
        /// Maps the id in colname to the id assigned in the target database. Ids of 0 or below pass
        /// through unchanged. Returns false when a positive id has no mapping, and the caller then
        /// skips the row.
        /// </summary>
        private static bool RenumberColumn(string colname,Type tp, Hashtable row,Dictionary<Type,Dictionary<int,int>> transtbl)
        {
            // For example ModuleID 7 with transtbl mapping 7 to 42 becomes 42, while ModuleID 7
            // with no entry returns false.
            if(row.ContainsKey(colname) && ((int)row[colname])>0)
            {
                // transtbl must hold a dictionary for every type passed in, or the indexer throws;
                // Import creates one for each type it renumbers.
                if(!transtbl[tp].ContainsKey((int)row[colname]))
                        return false;
                row[colname] = transtbl[tp][(int)row[colname]];
            }
            return true;
        }

        /// <summary>
        /// Imports an Export file into the current database, giving all records new ids. Ids in the
        /// file are mapped through transtbl, so parents must come before children in the file, as
        /// Export writes them.
        /// </summary>
        public static int Import(string csvfile, ImportSettings settings,ProgressHandler handler,ProgressMessageHandler msghandler)
        {
            bool oldDisableLazyWrite = PWClassObject.DisableLazyWrite;
            // Lazy writes are off during the import so that Store assigns ids at once. The old
            // setting is restored in finally.
            PWClassObject.DisableLazyWrite=true;

            // Collect the relations first.
            ImportPhase1(csvfile,handler,msghandler);

            // ImportPhase1 has filled the three relation maps by now, and the file is opened again
            // for this second pass.
            StreamReader fl = null;
            // transtbl maps each class to file id and new id; each entity case below writes an
            // entry, and RenumberColumn reads them for later rows.
            Dictionary<Type,Dictionary<int,int>> transtbl = new Dictionary<Type,Dictionary<int,int>>(7);
            transtbl.Add(typeof(PWStretch),new Dictionary<int,int>(65));
            transtbl.Add(typeof(PWGateway), new Dictionary<int, int>(65));
            transtbl.Add(typeof(PWNetwork),new Dictionary<int,int>(65));
            transtbl.Add(typeof(PWModule),new Dictionary<int,int>(65));
            transtbl.Add(typeof(PWAppliance),new Dictionary<int,int>(65));
            transtbl.Add(typeof(PWGroup),new Dictionary<int,int>(65));
            transtbl.Add(typeof(PWRoom),new Dictionary<int,int>(65));
            transtbl.Add(typeof(PWSchedule),new Dictionary<int,int>(65));
            transtbl.Add(typeof(PWScheduleItem),new Dictionary<int,int>(65));
            transtbl.Add(typeof(PWTrigger),new Dictionary<int,int>(65));
            transtbl.Add(typeof(PWTariff),new Dictionary<int,int>(65));

            Dictionary<Type,Dictionary<int,int>> netrefer = new Dictionary<Type,Dictionary<int,int>>(7);
            netrefer.Add(typeof(PWNetwork),new Dictionary<int,int>(65));
            netrefer.Add(typeof(PWGroup),new Dictionary<int,int>(65));
            netrefer.Add(typeof(PWRoom),new Dictionary<int,int>(65));
            // modulelist collects the modules created in this run so combined-module lists can be
            // remapped after all modules exist.
            List<PWModule> modulelist = new List<PWModule>();

            int exitcnt=0;
            int length=0;
            // skippednetworks holds file network ids that were not imported; modules of types
            // below 1000 in those networks are skipped.
            List<int> skippednetworks = new List<int>();
            // allappliancelessmodules holds file ids of skipped modules, and appliancelessmodules
            // holds the file appliance ids of those modules so the Appliance case skips them too.
            List<int> allappliancelessmodules = new List<int>();
            List<int> appliancelessmodules = new List<int>();

            //
            // run import
            //
            Hashtable row = null;
            
            string tablename=null;
            string[] columns=null;
            int cnt = 0;
            string line;

            try
            {
                fl = System.IO.File.OpenText(csvfile);
                length=(int)fl.BaseStream.Length;

                tablename=null;
                columns=null;
                cnt = 0;
                
                msghandler("Import phase 2: \n");
                if(handler!=null) handler(length,(int)fl.BaseStream.Position,(int)Math.Round(((double)fl.BaseStream.Position)/((double)length)*100));
                
                while(fl.EndOfStream==false)
                {
                    // Unlike the other loops, cnt advances only for rows that are kept. The
                    // handler is called again whenever the count is a multiple of 10.
                    if(handler!=null && (cnt%10)==0)
                    {
                        if(!handler(length,(int)fl.BaseStream.Position,(int)Math.Round(((double)fl.BaseStream.Position)/((double)length)*100)))
                            break;
                    }
                    
                    line=fl.ReadLine();

                    string[] tables = line.Substring(3).Split(new string[] {"==!","!=="},StringSplitOptions.None);
                    if(tables.Length==2)
                    {
                        // table start
                        if(!IsValidTableName(tables[0]))
                            throw new PWException("Invalid table name in import file.");
                        tablename=tables[0];

                        line=fl.ReadLine();
                        columns = line.Split('\b');
                        cnt = 0;
                    }
                    else
                    {
                        // data
                        row = PWDBObject.MakeRow(columns,line);
                            
                        if(row==null)
                        {
                            exitcnt++;
                            continue;
                        }

                        var defrow = (Hashtable)row.Clone();

                        // correct id if id was included
                        int id=-1;
                        // Rows without an ID column keep id at -1.
                        if(row.ContainsKey("ID"))
                        {
                            id = (int)row["ID"];
                            // A record with ID 0 cannot be mapped and is counted as a failure.
                            if(id == 0)
                            {
                                exitcnt++;
                                continue;
                            }
                            // ID is removed so the stored or inserted row receives a new id from
                            // the target database.
                            row.Remove("ID");
                        }

                        // The register is deleted if the deleted date exists and is not earlier than the created date.
                        if( row.ContainsKey("CreatedDate") && row.ContainsKey("DeletedDate") && ((DateTime)row["DeletedDate"])>=((DateTime)row["CreatedDate"]))
                        {
                            continue;
                        }
                        else
                        {
                            // cnt counts kept rows for progress. The renumber chain below stops at
                            // the first column whose positive id has no mapping, and the row is
                            // then dropped without being counted in exitcnt.
                            cnt++;
                            
                            //
                            // Renumber refs
                            //
                            if(RenumberColumn("NetworkID",typeof(PWNetwork),row,transtbl) && RenumberColumn("ModuleID",typeof(PWModule),row,transtbl) && RenumberColumn("ApplianceID",typeof(PWAppliance),row,transtbl) && RenumberColumn("GroupID",typeof(PWGroup),row,transtbl) && RenumberColumn("RoomID",typeof(PWRoom),row,transtbl) && RenumberColumn("ScheduleID",typeof(PWSchedule),row,transtbl) && RenumberColumn("ScheduleItemID",typeof(PWScheduleItem),row,transtbl)  && RenumberColumn("TriggerID",typeof(PWTrigger),row,transtbl) && RenumberColumn("TariffID",typeof(PWTariff),row,transtbl))
                            {
                                //
                                // Check names and uuids for doubles
                                //
                                string name = row.ContainsKey("Name")? row["Name"].ToString(): null;
                                // Name and UUID are taken out of row so the Store(row) calls below
                                // do not overwrite the de-duplicated name or the chosen UUID.
                                row.Remove("Name");

                                // Rows without a UUID get a fresh one, so they never match an
                                // existing record by UUID.
                                string uuid = row.ContainsKey("UUID")? row["UUID"].ToString(): Guid.NewGuid().ToString().Replace("-","").ToUpper();
                                row.Remove("UUID");

                                // newid receives the id assigned by the first Store. match is
                                // never set to true, so the branches that test it always take the
                                // address or UUID lookup.
                                int newid=0;
                                bool match=false;

                                //
                                // Check various table conditions
                                //
                                switch(tablename)
                                {
                                    case "Stretch":
                                    {
                                        // p is found by UUID or, with IgnoreUuid, by name. A miss
                                        // gives an object with Id 0, which is then filled and
                                        // stored as the new record.
                                        PWClassObject p;
                                        if(!settings.IgnoreUuid)
                                            p = PWClassObject.GetByUuid(typeof(PWStretch),uuid);
                                        else
                                            p = PWStretch.GetByName(name);
                                        // An existing match is reused: its id is mapped and
                                        // nothing is written.
                                        if(p.Id > 0)
                                        {
                                            transtbl[typeof(PWStretch)][id] = p.Id;
                                            continue;
                                        }

                                        // Store is called first to get the new id. Then the
                                        // remaining columns are written and the object is
                                        // reloaded. A clashing name gets the prefix and postfix
                                        // plus FindNextName.
                                        p.Name = p.NameExists(name)? p.FindNextName(settings.DuplicateNamePrefix + name + settings.DuplicateNamePostfix): name;
                                        p.UUId=uuid;
                                        p.Store();
                                        newid = p.Id;
                                        p.Store(row);
                                        p.Load(newid);
                                        transtbl[typeof(PWStretch)][id] = newid;
                                    }
                                    break;

                                    case "Gateway":
                                    {
                                        // Same lookup, reuse and create pattern as Stretch.
                                        PWClassObject q;
                                        if (!settings.IgnoreUuid)
                                            q = PWClassObject.GetByUuid(typeof(PWGateway), uuid);
                                        else
                                            q = PWGateway.GetByName(name);
                                        if (q.Id > 0)
                                        {
                                            transtbl[typeof(PWGateway)][id] = q.Id;
                                            continue;
                                        }

                                        q.Name = q.NameExists(name) ? q.FindNextName(settings.DuplicateNamePrefix + name + settings.DuplicateNamePostfix) : name;
                                        q.UUId = uuid;
                                        q.Store();
                                        newid = q.Id;
                                        q.Store(row);
                                        q.Load(newid);
                                        transtbl[typeof(PWGateway)][id] = newid;
                                    }
                                    break;
                                    
                                    case "Network":
                                    {
                                        // A network without modules is not imported.
                                        if (!_importnetworkmodulerelation.ContainsKey(id))
                                        {
                                            // Modules of this network are skipped later because
                                            // their network id is in skippednetworks.
                                            skippednetworks.Add(id);
                                            continue;
                                        }

                                        List<PWModule> mergemodules = null;
                                        // Networks are matched by MCMACAddress, not by UUID.
                                        PWClassObject p = match? (PWClassObject)(new PWNetwork(0)): PWNetwork.GetByAddress(row["MCMACAddress"].ToString());
                                        // An existing network with the same MCMACAddress is
                                        // handled by the settings; without one, p has Id 0 and
                                        // becomes the new record.
                                        if(p.Id>0)
                                        {
                                            var pnet = (object)p as PWNetwork;

                                            if(settings.NetworksIgnoreDuplicates)
                                            {
                                                msghandler("\r\nSkipping duplicate network {0}\r\n",pnet.Name);
                                                // Update transtbl
                                                if(settings.NetworksMergeModules)
                                                {
                                                    // Merging maps the file id to the existing network
                                                    // so its modules are imported into it; without
                                                    // merging the id is recorded as skipped.
                                                    transtbl[typeof(PWNetwork)][id] = pnet.Id;
                                                    continue;
                                                }
                                                skippednetworks.Add(id);
                                                continue;
                                            }
                                            else
                                            {
                                                msghandler("\r\nReplacing existing network {0}\r\n",pnet.Name);
                                                
                                                // remove network
                                                var pm = new List<PWModule>(pnet.Modules);
                                                pnet.HardDelete(false);
                                                // A fresh object with Id 0 replaces p, so the
                                                // imported network is stored as a new record.
                                                p = PWNetwork.Get(0);
                                                
                                                if(settings.NetworksMergeModules)
                                                {
                                                    // With merging, the old network's modules are moved
                                                    // onto the new network once it has been stored.
                                                    mergemodules = pm;
                                                }
                                                else
                                                {
                                                    foreach(var pdm in pm)
                                                    {
                                                        // Without merging, each module of the replaced
                                                        // network is hard-deleted together with its
                                                        // appliance.
                                                        if(pdm.Appliance!=null)
                                                            pdm.Appliance.HardDelete(false);
                                                        pdm.HardDelete(false);
                                                    }
                                                }
                                            }
                                        }

                                        p.Name=p.NameExists(name)? p.FindNextName(settings.DuplicateNamePrefix + name + settings.DuplicateNamePostfix): name;
                                        p.UUId=uuid;
                                        p.Store();
                                        newid = p.Id;

                                        p.Store(row);
                                        p.Load(newid);
                                        if(mergemodules!=null)
                                        {
                                            var pnew = (object)p as PWNetwork;
                                            // AddModule runs after Store and Load, when the new
                                            // network already has its id.
                                            foreach(var pdm in mergemodules)
                                                pnew.AddModule(pdm);
                                        }
                                        // Each network id in the file may be mapped only once.
                                        if(transtbl[typeof(PWNetwork)].ContainsKey(id))
                                            throw new PWException("duplicated import network id.");
                                       
                                        transtbl[typeof(PWNetwork)][id] = newid;
                                    }
                                    break;

                                    case "Module":
                                    {
                                        if(!_importmoduleappliancerelation.TryGetValue(id,out var appliance))
                                        {
                                            // module is logger without appliance
                                            appliance=0;
                                        }

                                        // Figure out type
                                        var nodetype = (int)(double)row["Type"];
                                        int networkid;

                                        // Type arrives as a double in the parsed row and is
                                        // truncated, for example 2.0 gives 2. A negative type
                                        // skips the module and marks its appliance to be skipped.
                                        if(nodetype < 0)
                                        {
                                            allappliancelessmodules.Add(id);
                                            if(appliance>0)
                                                appliancelessmodules.Add(appliance);
                                            continue;
                                        }
                                        
                                        // Figure out if matching network has been removed with duplicate network
                                        if(nodetype < 1000)
                                        {
                                            // Types from 1000 up skip the network check. For
                                            // example type 2 whose file network 3 is in
                                            // skippednetworks is skipped, while type 1009 is kept.
                                            if (!_importmodulenetworkrelation.TryGetValue(id, out networkid) || skippednetworks.Contains(networkid))
                                            {
                                                allappliancelessmodules.Add(id);
                                                if(appliance>0)
                                                    appliancelessmodules.Add(appliance);
                                                continue;
                                            }
                                        }
                                        PWClassObject module;
                                        if (!match)
                                        {
                                            // Can only use name/mac match if matched
                                            module = nodetype < 1000 ?(PWClassObject) PWModule.GetByAddress(row["MACAddress"].ToString())
                                                : (PWClassObject)PWClassObject.GetByUuid(typeof(PWModule), uuid);
                                        }
                                        else
                                        {
                                            module = PWModule.Get(0);
                                        }

                                        // A matched module is either skipped or replaced, never
                                        // reused, unlike the other entity types below.
                                        if(module.Id>0)
                                        {
                                            // loggers do not have unique macaddresses
                                            if(settings.ModulesIgnoreDuplicates)
                                            {
                                                allappliancelessmodules.Add(id);
                                                if(appliance>0)
                                                    appliancelessmodules.Add(appliance);
                                                continue;
                                            }
                                            // remove module anyway
                                            module.HardDelete(false);
                                            module = PWModule.Get(0);
                                        }

                                        // Log name such as "2009/Q2" should always be unique by nature.
                                        module.Name= nodetype < 1000? name: (module.NameExists(name)? module.FindNextName(settings.DuplicateNamePrefix + name + settings.DuplicateNamePostfix): name);
                                        module.UUId=uuid;
                                        // New module does not have default node type set. Reset it.
                                        ((PWModule)(object)module).Type = nodetype;
                                        module.Store();

                                        newid = module.Id;
                                        module.Store(row);
                                        module.Load(newid);

                                        // Each module id in the file may be mapped only once, the
                                        // same rule as for networks.
                                        if(transtbl[typeof(PWModule)].ContainsKey(id))
                                            throw new PWException("duplicated import module id.");
                                       
                                        transtbl[typeof(PWModule)][id] = newid;

                                        // Combined modules
                                        modulelist.Add((PWModule)(object)module);
                                    }
                                    break;

                                    case "Room":
                                    {
                                        PWClassObject existingRoom;
                                        if (!settings.IgnoreUuid)
                                            existingRoom = PWClassObject.GetByUuid(typeof(PWRoom), uuid);
                                        else
                                            existingRoom = PWClassObject.GetByName(typeof(PWRoom), name);
                                        if(existingRoom.Id>0)
                                        {
                                            // With merging off, a duplicate room is neither
                                            // created nor mapped, so rows that refer to it are
                                            // dropped by RenumberColumn.
                                            if(settings.MergeDuplicateRooms)
                                            {
                                                transtbl[typeof(PWRoom)][id] = existingRoom.Id;
                                            }
                                            continue;
                                        }
                                       
                                        // Create new
                                        var room = PWRoom.Get(0);
                                        // A new room gets the imported name, or the prefixed name
                                        // passed through FindNextName when that name is taken.
                                        room.Name = room.NameExists(name)? room.FindNextName(settings.DuplicateNamePrefix + name + settings.DuplicateNamePostfix): name;
                                        room.UUId=uuid;
                                        room.Store();
                                        
                                        newid = room.Id;
                                        room.Store(row);
                                        room.Load(newid);

                                        transtbl[typeof(PWRoom)][id] = newid;
                                    }
                                    break;

                                    case "Group":
                                    {
                                        PWClassObject existingGroup;
                                        if (!settings.IgnoreUuid)
                                            existingGroup = PWClassObject.GetByUuid(typeof(PWGroup), uuid);
                                        else
                                            existingGroup = PWClassObject.GetByName(typeof(PWGroup), name);
                                        if(existingGroup.Id>0)
                                        {
                                            // Same rule as rooms: without MergeDuplicateGroups the
                                            // duplicate is dropped, and rows referring to it fail
                                            // to renumber.
                                            if(settings.MergeDuplicateGroups)
                                            {
                                                transtbl[typeof(PWGroup)][id]=existingGroup.Id;
                                            }
                                            continue;
                                        }

                                        // Create new
                                        var group = PWGroup.Get(0);
                                        group.Name = group.NameExists(name)? group.FindNextName(settings.DuplicateNamePrefix + name + settings.DuplicateNamePostfix): name;
                                        group.UUId=uuid;
                                        group.Store();
                                        
                                        newid = group.Id;
                                        group.Store(row);
                                        group.Load(newid);

                                        transtbl[typeof(PWGroup)][id] = newid;
                                    }
                                    break;

                                    case "Appliance":
                                    {
                                        // appliancelessmodules holds appliance ids in the file
                                        // whose module was skipped. Those appliances are not
                                        // imported.
                                        if( appliancelessmodules.Contains(id))
                                        {
                                            // Orphan of appliance removal
                                            continue;
                                        }

                                        PWClassObject appliance;
                                        if (!settings.IgnoreUuid)
                                            appliance = PWClassObject.GetByUuid(typeof(PWAppliance), uuid);
                                        else
                                            appliance = PWAppliance.Get(0);
                                        if (appliance.Id > 0)
                                        {
                                            // An appliance found by UUID is reused and nothing is
                                            // written to it.
                                            transtbl[typeof(PWAppliance)][id] = appliance.Id;
                                            continue;
                                        }

                                        appliance.Name = appliance.NameExists(name)? appliance.FindNextName(settings.DuplicateNamePrefix + name + settings.DuplicateNamePostfix): name;
                                        appliance.UUId=uuid;
                                        appliance.Store();

                                        newid = appliance.Id;
                                        appliance.Store(row);
                                        appliance.Load(newid);

                                        transtbl[typeof(PWAppliance)][id] = newid;
                                    }
                                    break;

                                    case "Schedule":
                                    {
                                        PWClassObject schedule;
                                        if (!settings.IgnoreUuid)
                                            schedule = PWClassObject.GetByUuid(typeof(PWSchedule), uuid);
                                        else
                                            schedule = PWSchedule.GetByName(name);
                                        if(schedule.Id>0)
                                        {
                                            // A matching schedule is reused; its existing name is
                                            // kept.
                                            transtbl[typeof(PWSchedule)][id]=schedule.Id;
                                            continue;
                                        }

                                        schedule.Name=schedule.NameExists(name)? schedule.FindNextName(settings.DuplicateNamePrefix + name + settings.DuplicateNamePostfix): name;
                                        schedule.UUId=uuid;
                                        schedule.Store();
                                        
                                        newid = schedule.Id;
                                        schedule.Store(row);
                                        schedule.Load(newid);

                                        transtbl[typeof(PWSchedule)][id] = newid;
                                    }
                                    break;

                                    case "ScheduleItem":
                                    {
                                        PWClassObject scheduleItem;
                                        if (!settings.IgnoreUuid)
                                            scheduleItem = PWClassObject.GetByUuid(typeof(PWScheduleItem), uuid);
                                        else
                                            scheduleItem = PWClassObject.GetByName(typeof(PWScheduleItem),name);
                                        if(scheduleItem.Id>0)
                                        {
                                            // A matching schedule item is reused by id; none of
                                            // the file's columns are written to it.
                                            transtbl[typeof(PWScheduleItem)][id]=scheduleItem.Id;
                                            continue;
                                        }

                                        scheduleItem.Name=scheduleItem.NameExists(name)? scheduleItem.FindNextName(settings.DuplicateNamePrefix + name + settings.DuplicateNamePostfix): name;
                                        scheduleItem.UUId=uuid;
                                        scheduleItem.Store();
                                        
                                        newid = scheduleItem.Id;
                                        scheduleItem.Store(row);
                                        scheduleItem.Load(newid);

                                        transtbl[typeof(PWScheduleItem)][id] = newid;
                                    }
                                    break;

                                    case "Trigger":
                                    {
                                        PWClassObject trigger;
                                        if (!settings.IgnoreUuid)
                                            trigger = PWClassObject.GetByUuid(typeof(PWTrigger), uuid);
                                        else
                                            trigger = PWTrigger.GetByName(name);
                                        if(trigger.Id>0)
                                        {
                                            // A matching trigger is reused, so later relation rows
                                            // point at it through transtbl.
                                            transtbl[typeof(PWTrigger)][id]=trigger.Id;
                                            continue;
                                        }

                                        trigger.Name=trigger.NameExists(name)? trigger.FindNextName(settings.DuplicateNamePrefix + name + settings.DuplicateNamePostfix): name;
                                        trigger.UUId=uuid;
                                        trigger.Store();
                                        
                                        newid = trigger.Id;
                                        trigger.Store(row);
                                        trigger.Load(newid);

                                        transtbl[typeof(PWTrigger)][id] = newid;
                                    }
                                    break;

                                    case "Tariff":
                                    {
                                        // A tariff matches an existing one by start date, end date
                                        // and type. The first match is reused without renaming.
                                        var type = row["Type"].GetType();
                                        var existingTariffs = PWTariff.GetByPeriod((DateTime)row["StartDate"],(DateTime)row["EndDate"],(Valnelix.Util.PWEnum.LogDataType)(int)(double)row["Type"]);
                                        // Type is read as a double and cast to LogDataType, and
                                        // StartDate and EndDate must be present as dates, or the
                                        // casts throw.
                                        if(existingTariffs.Count>0)
                                        {
                                            // does not need to be renamed
                                            transtbl[typeof(PWTariff)][id] = existingTariffs[0].Id;
                                            continue;
                                        }
                                        var tariff = PWTariff.Get(0);
                                        tariff.Name=tariff.NameExists(name)? tariff.FindNextName(settings.DuplicateNamePrefix + name + settings.DuplicateNamePostfix): name;
                                        tariff.UUId=uuid;
                                        tariff.Store();
                                        
                                        newid = tariff.Id;
                                        tariff.Store(row);
                                        tariff.Load(newid);

                                        transtbl[typeof(PWTariff)][id] = newid;
                                    }
                                    break;

                                    default:
                                    {
                                        // Any other table, such as relation or log tables, is
                                        // inserted as-is after renumbering. Insert errors are
                                        // ignored, so rows that fail are lost without being
                                        // counted.
                                        string qx = PWDBObject.BuildInsert(tablename,row,(string)null);
                                        try
                                        {
                                            PWDBObject.ExecuteQuery(qx);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }

                // The final report passes total 0, the stream position and a percentage of 100.
                if(handler!=null) handler(0,(int)fl.BaseStream.Position,100);
                   
                //
                // Correct combined modules
                //
                foreach(PWModule module in modulelist)
                {
                    // Type 1009 modules hold lists of other module ids. Ids not imported in this
                    // run are left out of the rebuilt list.
                    if(module.Type==PWModule.TYPE_COMBIMETER)
                    {
                        // The old list holds the file's module ids and is read before the list is
                        // cleared.
                        IList<int> moduleids = module.CombinedModuleIds;
                        module.ClearCombinedModuleList();

                        foreach(int combid in moduleids)
                        {
                            int newid;
                            // For example a list {10, 11} where only 10 was imported, as 55,
                            // becomes {55}.
                            if(transtbl[typeof(PWModule)].TryGetValue(combid,out newid))
                            {
                                // Combined modules CAN ONLY exist together with the combined module.
                                module.AddCombinedModule(PWModule.Get(newid));
                            }
                        }
                    }
                }

                msghandler("finished.\r\n");
                return exitcnt;
            }
            catch(Exception e)
            {
                msghandler("error: {0}\r\n",e.Message);
                throw e;
            }
            finally
            {
                if(fl!=null)
                    fl.Close();
                // The saved lazy-write setting is put back whether the second pass finished or
                // threw.
                PWClassObject.DisableLazyWrite=oldDisableLazyWrite;
            }
        }
    }
}
