/*
 * Holds the program's fixed names, file names and path templates as static fields that other code
 * reads. Path fields are fragments, either appended to a folder or filled in by string.Format.
 * None is readonly, so a runtime assignment changes the value for every later reader.
 */
namespace Valnelix.Settings
{
    using System;
    using System.Windows.Forms;

    public static class Constants
    {
        public static string PRODUCTNAME = "Source2";
        public static string BRANDNAME = "";
        public static string NODATAEMAIL = "nodata@vendor.example";
        public static string COPYRIGHTLINK = "http://www.vendor.example/";

        internal static bool LIMITEDTRIAL = false;

        internal static string PRODUCTVERSION = "2.40";
        /// <summary>
        /// Comparison ignores Kind, so comparing this with a local DateTime compares raw ticks
        /// unless that value is converted to UTC first.
        /// </summary>
        internal static DateTime PRODUCTBUILDVERSION = new DateTime(2018, 4, 4, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Nothing separates {0} from "Manual", so it needs its own trailing backslash: "C:\App\"
        /// and "en.pdf" give "C:\App\Manual\en.pdf".
        /// </summary>
        internal static string MANUALPATH = "{0}Manual\\{1}";
        internal static string UPDATEMANUALPATH = "{0}Manual\\Firmware_update_{1}.pdf";
        /// <summary>
        /// The leading backslash means the base folder must not end with one. For example,
        /// "C:\Data" gives "C:\Data\Valnelix\Source".
        /// </summary>
        internal static string DATASUBFOLDER = "\\Valnelix\\Source";
        /// <summary>
        /// These also start with a backslash, so the folder they extend must not end with one.
        /// </summary>
        internal static string DATABASESUBPATH = "\\DB\\ValnelixData.mdb";
        internal static string SQLITEDATABASESUBPATH = "\\DB\\ValnelixData.db3";
        internal static string EMPTYDATABASESUBPATH = "\\DB\\empty.mdb";
        internal static string EMPTYSQLITEDATABASESUBPATH = "\\DB\\empty.db3";
        /// <summary>
        /// Same text as EMPTYSQLITEDATABASESUBPATH, but a separate field, so reassigning one leaves
        /// the other unchanged.
        /// </summary>
        internal static string EMPTYSUBPATH = "\\DB\\empty.db3";
        /// <summary>
        /// These hold bare file names with no folder, so the caller supplies the location.
        /// </summary>
        internal static string CONFIGEXE = "ValdeTor.exe";
        internal static string UPDATEEXE = "ObteRen.exe";
        internal static string BACKUPEXE = "SyteRio.exe";
        internal static string METERWIZARDEXE = "LanmeNex.exe";
        internal static string UTILEXE = "PWUtil.exe";
        internal static string SERVEREXE = "ZaldaTra.exe";
        internal static string MAINEXE = "ZenmeVio.exe";
        internal static string WATCHDOGEXE = "ZenriLia.exe";
        internal static string REGSUBPATH = "Valnelix Source";
        public static string FEATURESXML = "LicenseFeatures.xml";
        public static string CONNECTIONTESTXML = "ConnectionTest.xml";
        public static string SLPMODELNAME = "slp";
        public static string SLPUSERNAME = "stretch";

    }
}
