/*
 * Drives a one-button wizard that prepares a product database on a SQL Server instance. On load it
 * picks the product's script lists and version, narrows the candidate administrator passwords to
 * one that logs in, and checks sysadmin rights. Pressing Next runs ProcessDatabaseToDate, which
 * chooses install, upgrade, migration from another instance, or nothing. Nearly every server
 * action follows one pattern: write a small .wql file (connection, output log, then a script or a
 * file list) into the current directory, run the helper on it with ExecuteFile, and scan the log
 * it writes with FindInFile. The two PelmeviaDBInfo objects carry credentials and file paths
 * between steps, and m_lstErrors collects every failure for DisplayFinalScreen; the Tools menu
 * instead exports the same scripts, renamed in run order, to a chosen folder.
 */
using Pelmevia.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Pelmevia.DBConnection;
using Pelmevia.Utility;
using System.Text;
using System.Collections;
using Microsoft.Win32;
using System.Linq;

namespace Pelmevia.DBInstaller
{
    /// <summary>
    /// All wizard state lives in instance fields, so the methods depend on their call order.
    /// MainForm_Load must run first, because it sets the script lists, application id, account
    /// names and the working target password that every later step reads. Most helpers also change
    /// the PelmeviaDBInfo objects passed to them, above all their password lists.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Step counter values. SetupScreen acts only on INITIAL_STEP + 1 and on FINAL_STEP.
        /// MainForm_FormClosing maps INITIAL_STEP to exit code 2, FINAL_STEP to 0 and any other
        /// value to 1.
        /// </summary>
        private const int INITIAL_STEP = 0;
        private const int FINAL_STEP = 10;
        /// <summary>
        /// Modes for RunDatabaseScripts. Install-new has its own branch. Upgrade and both migrate
        /// modes share the upgrade-script pass, and the migrate modes first copy and attach data
        /// files. Any other value, such as DB_ACTION_DO_NOTHING, reaches the final return false
        /// without doing anything.
        /// </summary>
        private const int DB_ACTION_INSTALL_NEW = 0;
        private const int DB_ACTION_UPGRADE = 1;
        private const int DB_ACTION_MIGRATE_AND_DETACH = 2;
        private const int DB_ACTION_MIGRATE_NO_DETACH = 3;
        private const int DB_ACTION_DO_NOTHING = -1;
         
        /// <summary>
        /// Edition values passed to the constructor. PRO and ENT set m_sAppType and turn on the
        /// access-code check in ProcessDatabaseToDate. ENT alone lets MainForm_Load ask for
        /// credentials when no candidate password works.
        /// </summary>
        public const int EDITION_STD = 0;
        public const int EDITION_PRO = 1;
        public const int EDITION_ENT = 2;

        /// <summary>
        /// Current wizard step. btnNext_Click moves it forward, and every path that ends the run,
        /// failures included, sets it to FINAL_STEP.
        /// </summary>
        private int m_nCurrentStep;
        /// <summary>
        /// Messages from every step and from every caught exception. Any entry makes
        /// DisplayFinalScreen show the error panel and write ERROR to the result file.
        /// </summary>
        private ArrayList m_lstErrors = new ArrayList();

        #region Database Script Files

        /// <summary>
        /// Helper program that runs each generated .wql file. It is started by file name only, and
        /// every .wql and log path passed to it or read after it is relative to the current
        /// directory, which is why that directory must not change during a run.
        /// </summary>
        private const string WT_SQL_TOOLS_EXE = "WtSqlTool.exe";

        /// <summary>
        /// Result file rewritten at the end of a run. It holds a single OK or ERROR line, depending
        /// on whether m_lstErrors is empty at that moment.
        /// </summary>
        private const string DB_SCRIPT_TXT_RUN_RESULT = "ResultsForInstaller.log";

        private const string DB_SCRIPT_WQL_TEST_CONNECTION = "TestDBConnection.wql";
        private const string DB_SCRIPT_LOG_TEST_CONNECTION = "TestDBConnection.log";

        private const string DB_SCRIPT_WQL_GETNAME = "GetDBName.wql";
        private const string DB_SCRIPT_LOG_GETNAME = "GetDBName.log";

        private const string DB_SCRIPT_WQL_GETDBVERSION = "GetDBVersion.wql";
        private const string DB_SCRIPT_LOG_GETDBVERSION = "GetDBVersion.log";

        private const string DB_SCRIPT_WQL_UPGRADE = "UpgradeDB.wql";
        private const string DB_SCRIPT_LOG_FILE = "DatabaseScripts.log";

        private const string DB_SCRIPT_WQL_INSTALL = "InstallDB.wql";

        private const string DB_SCRIPT_WQL_DB_BACKUP = "BackupDB.wql";
        private const string DB_SCRIPT_LOG_DB_BACKUP = "BackupDB.log";

        private const string DB_SCRIPT_WQL_DB_DETACH = "DetachDB.wql";
        private const string DB_SCRIPT_LOG_DB_DETACH = "DetachDB.log";

        private const string DB_SCRIPT_WQL_DB_ATTACH = "AttachDB.wql";
        private const string DB_SCRIPT_LOG_DB_ATTACH = "AttachDB.log";

        private const string DB_SCRIPT_WQL_SP_HELP = "SpHelpDB.wql";
        private const string DB_SCRIPT_LOG_SP_HELP = "SpHelpDB.log";

        private const string FILE_EXECUTE_WQL = "CreateNewDB.wql";

        private const string DB_SCRIPT_WQL_DB_POLL_BACKUP_DIR = "GetBKPath.wql";
        private const string DB_SCRIPT_LOG_DB_POLL_BACKUP_DIR = "GetBKPath.log";

        private const string DB_SCRIPT_WQL_GET_MDFLDF = "GetMdfLdfFile.wql";
        private const string DB_SCRIPT_LOG_GET_MDFLDF = "GetMdfLDf.log";

        private const string DB_SCRIPT_WQL_DB_POLL_DATA_DIR = "GetSqlDataPath.wql";
        private const string DB_SCRIPT_LOG_DB_POLL_DATA_DIR = "GetSqlDataPath.log";

        private const string DB_SCRIPT_WQL_CHECKCODE = "CheckCode.wql";
        private const string DB_SCRIPT_LOG_CHECKCODE = "CheckCode.log";

        /// <summary>
        /// Connection and file details for one database. m_DB_To describes the target and m_DB_From
        /// the source of a migration. Methods read and change these fields in place, especially
        /// saPassword, so a helper called on one step affects all later steps.
        /// </summary>
        private class PelmeviaDBInfo
        {
            /// <summary>
            /// Must be true before either TestServerLogin overload tries any password.
            /// MainForm_Load sets it for a moment to test the target, and the managed upgrade path
            /// sets it from FindDB.
            /// </summary>
            public bool bFound = false;
            public string DatabaseName = null;
            /// <summary>
            /// Used only when the instance name is '(local)': 8 writes 'server=(local)' into the
            /// .wql, and other values write the machine name. GetDBVersionOnPelmeviaDBExpress,
            /// IsAccessCodeSet and GetMdfLdfFile also treat 10 like 8.
            /// </summary>
            public int nVersion = 8;
            public string InstanceName = "";
            /// <summary>
            /// Folder for the target's data files, kept with a trailing backslash so that a file
            /// name can be appended directly. RunDatabaseScripts fills it from the polled data
            /// root.
            /// </summary>
            public string MdfPath = "";
            /// <summary>
            /// Full paths of the primary data file and the log file. On the source they come from
            /// GetMdfLdfFile. On the target they are built from MdfPath plus the source file names,
            /// and AttachDatabase then uses them.
            /// </summary>
            public string MdfFile = "";
            public string LdfFile = "";

            public string saLogin = "sa";
            /// <summary>
            /// Candidate passwords for saLogin. Helpers walk this list and remove entries whose log
            /// shows a login failure, so after a successful test it usually holds one working
            /// password. A count of zero means no known password works, which MainForm_Load treats
            /// as fatal.
            /// </summary>
            public ArrayList saPassword = new ArrayList() ;
            /// <summary>
            /// Written as the helper's 'integrated=' value exactly as stored, and compared
            /// case-insensitively with 'YES' wherever a bool is needed, such as for the login
            /// dialog or a SqlClient connection.
            /// </summary>
            public string saIntegratedSecurity = "NO";
        }

        #endregion

        #region Database Constants

        /// <summary>
        /// Instance name that triggers the special server-line choice in every .wql writer, based
        /// on nVersion.
        /// </summary>
        private const string DB_LOCAL = "(local)";

        /// <summary>
        /// Shared configuration database. CreateOrUpdatePelmeviaConfig writes its applications and
        /// application_databases tables, and IsAccessCodeSet reads applications.
        /// </summary>
        private const string DB_NAME_CONFIG = "PelmeviaConfig";
        /// <summary>
        /// Base name of the configuration script written by GenerateScripts. It is saved as the run
        /// position plus '_New_' or '_Upgrade_' followed by this name.
        /// </summary>
        private const string DB_SCRIPT_SQL_WASPCONFIG_UPDATE = "SetDefaultDatabase.sql";

        /// <summary>
        /// Returned by GetDatabaseNameWithVersionForProduct when the product has no case of its own
        /// and no name was given.
        /// </summary>
        private const string DB_NAME_UNKNOWN = "UnknownDatabase";

        /// <summary>
        /// Product names handed to AskForPasswordDialog. The inventory name is used for every
        /// inventory and inventory web product, and the asset name for all others.
        /// </summary>
        private const string PRODUCT_NAME_ASSET = "MobileAsset";
        private const string PRODUCT_NAME_INVENOTRY = "InventoryControl";

        /// <summary>
        /// Default inventory database name. It is also the text that FileSearchAndReplace replaces
        /// with the target name when scripts are staged or exported, so scripts are written against
        /// this name.
        /// </summary>
        private const string DB_NAME_INVENTORY = "PelmeviaTrackInventory";
        /// <summary>
        /// Version strings compared, as strings, with the option_value read by
        /// GetDBVersionOnPelmeviaDBExpress. With the dots removed they also form the suffix of
        /// backup names, for example '_635' or '_73'.
        /// </summary>
        private const string DB_LATEST_VERSION_INVENTORY = "6.3.5";
        private const string DB_LATEST_VERSION_INVENTORY_7 = "7.3";
        /// <summary>
        /// Classic inventory upgrade scripts, run as File1 to File10 in this order. Constraints are
        /// dropped before the table upgrade and created again after it, and views, procedures and
        /// triggers follow the tables they depend on.
        /// </summary>
        private string[] DB_ACTION_UPGRADE_SCRIPTS_INVENTORY = new string[]
            {
                "Upgrade34to37.sql",
                "SetDbOptions.sql",
                "DropTableConstraints.sql",
                "UpgradeInventoryTables.sql",
                "CreateTableConstraints.sql",
                "CreateInventoryViews.sql",
                "CreateInventoryStoreProc.sql",
                "CreateInventoryTriggers.sql",
                "Install_ENGLISH_Inserts.sql",
                "CreatePelmeviaAccounts.sql"};

        /// <summary>
        /// Classic inventory install scripts in run order. Database creation and options come
        /// before data types, tables, constraints and the objects built on them.
        /// </summary>
        private string[] DB_INSTALL_SCRIPTS_INVENTORY = new string[]
            {
                "CreateDatabase.sql",
                "SetDbOptions.sql",
                "CreateInventoryDataTypes.sql",
                "UpgradeInventoryTables.sql",
                "CreateTableConstraints.sql",
                "CreateInventoryViews.sql",
                "CreateInventoryStoreProc.sql",
                "CreateInventoryTriggers.sql",
                "Install_ENGLISH_Inserts.sql",
                "CreatePelmeviaAccounts.sql"};

        /// <summary>
        /// Same as the classic upgrade list, but with CreateInventoryStoreProc_v7.sql run right
        /// after the base procedures. It is chosen for the inventory 7 products.
        /// </summary>
        private string[] DB_ACTION_UPGRADE_SCRIPTS_INVENTORY_7 = new string[]
            {
                "Upgrade34to37.sql",
                "SetDbOptions.sql",
                "DropTableConstraints.sql",
                "UpgradeInventoryTables.sql",
                "CreateTableConstraints.sql",
                "CreateInventoryViews.sql",
                "CreateInventoryStoreProc.sql",
                "CreateInventoryStoreProc_v7.sql",
                "CreateInventoryTriggers.sql",
                "Install_ENGLISH_Inserts.sql",
                "CreatePelmeviaAccounts.sql"};

        /// <summary>
        /// Inventory 7 install list. As in its upgrade list, the v7 procedures follow the base
        /// procedures.
        /// </summary>
        private string[] DB_INSTALL_SCRIPTS_INVENTORY_7 = new string[]
            {
                "CreateDatabase.sql",
                "SetDbOptions.sql",
                "CreateInventoryDataTypes.sql",
                "UpgradeInventoryTables.sql",
                "CreateTableConstraints.sql",
                "CreateInventoryViews.sql",
                "CreateInventoryStoreProc.sql",
                "CreateInventoryStoreProc_v7.sql",
                "CreateInventoryTriggers.sql",
                "Install_ENGLISH_Inserts.sql",
                "CreatePelmeviaAccounts.sql"};

        /// <summary>
        /// Web module lists. Install and upgrade run the same four scripts, and only ICWEB selects
        /// them.
        /// </summary>
        private string[] DB_ACTION_UPGRADE_SCRIPTS_INVENTORY_WEB = new string[]
            {
                "WebTables.sql",
                "WebTriggers.sql",
                "WebInserts.sql",
                "WebStoredProc.sql"};

        private string[] DB_INSTALL_SCRIPTS_INVENTORY_WEB = new string[]
            {
                "WebTables.sql",
                "WebTriggers.sql",
                "WebInserts.sql",
                "WebStoredProc.sql"};

        /// <summary>
        /// Default asset database name. For asset products it is the text replaced by the target
        /// name in staged and exported scripts.
        /// </summary>
        private const string DB_NAME_ASSET = "PelmeviaTrackAsset";
        private const string DB_LATEST_VERSION_ASSET = "6.3.1";
        private const string DB_LATEST_VERSION_ASSET7 = "7.1";
        /// <summary>
        /// Classic asset upgrade: one table script per area, then new tables, views, procedures,
        /// triggers, configuration and accounts, with the English inserts last.
        /// </summary>
        private string[] DB_ACTION_UPGRADE_SCRIPTS_ASSET = new string[]  
            {"UPG_Data_types.sql",
            "UPG_Tables_address.sql",
            "UPG_Tables_customer.sql",
            "UPG_Tables_manufacturer.sql",
            "UPG_Tables_phone.sql",
            "UPG_Tables_site.sql",
            "UPG_Tables_supplier.sql",
            "UPG_Tables_employee.sql",
            "UPG_Tables_location.sql",
            "UPG_Tables_item.sql",
            "UPG_Tables_asset.sql",
            "UPG_Tables_asset_class.sql",
            "UPG_Tables_label_name.sql",
            "UPG_Tables_findmeta.sql",
            "UPG_Tables_report_name.sql",
            "UPG_Tables_report_labels.sql",
            "UPG_Tables_form_field_meta.sql",
            "UPG_Tables_department.sql",
            "UPG_Tables_no_changes.sql",
            "UPG_New_Tables.sql",
            "UPG_Tables_contracts.sql",
            "UPG_Tables_users.sql",
            "UPG_Tables_Schedule.sql",
            "CreateAssetViews.sql",
            "CreateAssetStoredProc.sql",
            "CreateTriggers.sql",
            "CreatePelmeviaConfig.sql",
            "CreatePelmeviaAccounts.sql",
            "Install_ENGLISH_Inserts.sql"
            };

        /// <summary>
        /// Classic asset install. The configuration database script runs first, ahead of the
        /// product's data types and tables.
        /// </summary>
        private string[] DB_INSTALL_SCRIPTS_ASSET = new string[]
            {
            "CreatePelmeviaConfig.sql",
            "CreateAssetDataTypes.sql",
            "CreateAssetTables.sql",
            "CreateAssetViews.sql",
            "CreateAssetStoredProc.sql",
            "CreateTriggers.sql",
            "CreatePelmeviaAccounts.sql",
            "Install_ENGLISH_Inserts.sql"
            };

        /// <summary>
        /// Asset 7 upgrade. Compared with the install list, it upgrades tables in place with
        /// UPG_Data_types.sql and UpgradeAssetTables.sql instead of creating them, and the language
        /// and general insert scripts follow as in the install list.
        /// </summary>
        private string[] DB_ACTION_UPGRADE_SCRIPTS_ASSET7 = new string[]  
            {
            "CreatePelmeviaConfig.sql",
            "UPG_Data_types.sql",
            "UpgradeAssetTables.sql",
            "CreateAssetViews.sql",
            "CreateAssetFunctions.sql",
            "CreateAssetStoredProc.sql",
            "CreateTriggers.sql",
            "CreatePelmeviaAccounts.sql",
            "InsertLanguageStrings.sql",
            "InsertMobileLanguageStrings.sql",
            "Install_ENGLISH_Inserts.sql",
            "Modify_Inserts_General.sql",
            };

        /// <summary>
        /// Asset 7 install list. MainForm_Load builds copies of this list and the asset 7 upgrade
        /// list with Modify_Inserts_EDU.sql appended for the education product.
        /// </summary>
        private string[] DB_INSTALL_SCRIPTS_ASSET7 = new string[]
            {
            "CreatePelmeviaConfig.sql",
            "CreateAssetDataTypes.sql",
            "CreateAssetTables.sql",
            "CreateAssetViews.sql",
            "CreateAssetFunctions.sql",
            "CreateAssetStoredProc.sql",
            "CreateTriggers.sql",
            "CreatePelmeviaAccounts.sql",
            "InsertLanguageStrings.sql",
            "InsertMobileLanguageStrings.sql",
            "Install_ENGLISH_Inserts.sql",
            "Modify_Inserts_General.sql",
            };

        /// <summary>
        /// Script lists in use, picked in MainForm_Load. RunDatabaseScripts writes them into the
        /// [Files] section in array order, and GenerateScripts numbers the exported copies by
        /// position. Both stay null until MainForm_Load has run.
        /// </summary>
        private string[] m_sDB_ACTION_UPGRADE_SCRIPTS;
        private string[] m_sDB_INSTALL_SCRIPTS;

        /// <summary>
        /// Newest schema version for the chosen product, set in MainForm_Load and compared with the
        /// version stored in an existing target.
        /// </summary>
        private string m_sDB_VERSION_LATEST = DB_LATEST_VERSION_INVENTORY;
    
        /// <summary>
        /// Application type written to the configuration database: 'STD' by default, and set by the
        /// constructor to 'ENT', 'PRO' or 'NEST'. CreateOrUpdatePelmeviaConfig stores 'NEST' as
        /// 'NST'.
        /// </summary>
        private string m_sAppType = "STD";
        /// <summary>
        /// Row id in the configuration database's applications table: 1 for asset products and 2
        /// for inventory ones. Only id 1 adds the configuration block during install and triggers
        /// the access-code check.
        /// </summary>
        private int m_nAppId = 1;

        /// <summary>
        /// Account names inserted into application_databases when the target is first registered.
        /// </summary>
        private string m_sUpdateUser = "AssetUser";
        private string m_sReadUser = "AssetReader";

        /// <summary>
        /// Access code entered in AskForPasswordDialog. When it is not empty it is written to
        /// applications.access_code, but only where that column is still empty.
        /// </summary>
        private string m_sDatabaseManagerPassword = "";

        /// <summary>The products the installer supports.</summary>
        public enum Products
        {
            /// <summary>Inventory Control</summary>
            INVENTORYCONTROL = 0,
            /// <summary>Mobile Asset</summary>
            MOBILEASSET = 1,
            /// <summary>Nest Asset</summary>
            NESTASSET = 2,
            /// <summary>Nest Inventory</summary>
            NESTINVENTORY = 3,
            /// <summary>Web Inventory</summary>
            ICWEB = 4,
            /// <summary>Web Asset</summary>
            ASSETWEB = 5,
            /// <summary>Inventory Control 7</summary>
            INVENTORYCONTROL7 = 6,
            /// <summary>Nest Inventory 7</summary>
            NESTINVENTORY7 = 7,
            /// <summary>Mobile Asset 7</summary>
            MOBILEASSET7 = 8,
            /// <summary>Mobile Asset Education 7</summary>
            MOBILEASSET7EDU = 9,
        }

        #endregion

        /// <summary>
        /// Source and target descriptions, filled in by MainForm_Load, the login dialogs and the
        /// lookup helpers, and read by every script writer.
        /// </summary>
        private PelmeviaDBInfo m_DB_From = new PelmeviaDBInfo();
        private PelmeviaDBInfo m_DB_To = new PelmeviaDBInfo();

        /// <summary>
        /// Product and edition from the constructor. They drive the script lists, the database
        /// names, the application type and which dialogs appear.
        /// </summary>
        private Products m_Product;
        private int m_Edition;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelErrors;
        private System.Windows.Forms.GroupBox WtSeparator;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.RichTextBox rtbErrors;
        private System.Windows.Forms.Label lblInstruction;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.MenuStrip menuStripMain;
        private System.Windows.Forms.ToolStripMenuItem tsmiTools;
        private System.Windows.Forms.ToolStripMenuItem tsmiGenerateNewScripts;
        private System.Windows.Forms.ToolStripMenuItem tsmiGenerateUpgradeScripts;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The button and menu texts set here are replaced by LoadImagesStrings
        /// during load, and DisplayFinalScreen moves and resizes the error panel at the end of a
        /// run.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.panelErrors = new System.Windows.Forms.Panel();
            this.rtbErrors = new System.Windows.Forms.RichTextBox();
            this.WtSeparator = new System.Windows.Forms.GroupBox();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblInstruction = new System.Windows.Forms.Label();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.menuStripMain = new System.Windows.Forms.MenuStrip();
            this.tsmiTools = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiGenerateNewScripts = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiGenerateUpgradeScripts = new System.Windows.Forms.ToolStripMenuItem();
            this.panelErrors.SuspendLayout();
            this.menuStripMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelErrors
            // 
            this.panelErrors.BackColor = System.Drawing.Color.Transparent;
            this.panelErrors.Controls.Add(this.rtbErrors);
            this.panelErrors.Location = new System.Drawing.Point(265, 30);
            this.panelErrors.Name = "panelErrors";
            this.panelErrors.Size = new System.Drawing.Size(262, 188);
            this.panelErrors.TabIndex = 0;
            // 
            // rtbErrors
            // 
            this.rtbErrors.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbErrors.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtbErrors.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtbErrors.Location = new System.Drawing.Point(3, 3);
            this.rtbErrors.Name = "rtbErrors";
            this.rtbErrors.ReadOnly = true;
            this.rtbErrors.Size = new System.Drawing.Size(368, 324);
            this.rtbErrors.TabIndex = 0;
            this.rtbErrors.TabStop = false;
            this.rtbErrors.Text = "";
            // 
            // WtSeparator
            // 
            this.WtSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.WtSeparator.Location = new System.Drawing.Point(3, 477);
            this.WtSeparator.Name = "WtSeparator";
            this.WtSeparator.Size = new System.Drawing.Size(474, 3);
            this.WtSeparator.TabIndex = 15;
            this.WtSeparator.TabStop = false;
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.Location = new System.Drawing.Point(296, 486);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 14;
            this.btnNext.Text = "** Next";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(393, 486);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 16;
            this.btnCancel.Text = "** &Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblInstruction
            // 
            this.lblInstruction.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblInstruction.BackColor = System.Drawing.Color.Transparent;
            this.lblInstruction.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInstruction.Location = new System.Drawing.Point(94, 85);
            this.lblInstruction.Name = "lblInstruction";
            this.lblInstruction.Size = new System.Drawing.Size(365, 389);
            this.lblInstruction.TabIndex = 0;
            this.lblInstruction.Text = "label1";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // menuStripMain
            // 
            this.menuStripMain.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiTools});
            this.menuStripMain.Location = new System.Drawing.Point(0, 517);
            this.menuStripMain.Name = "menuStripMain";
            this.menuStripMain.Size = new System.Drawing.Size(480, 24);
            this.menuStripMain.TabIndex = 17;
            this.menuStripMain.Text = "menuStrip1";
            // 
            // tsmiTools
            // 
            this.tsmiTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiGenerateNewScripts,
            this.tsmiGenerateUpgradeScripts});
            this.tsmiTools.Name = "tsmiTools";
            this.tsmiTools.Size = new System.Drawing.Size(58, 20);
            this.tsmiTools.Text = "**Tools";
            // 
            // tsmiGenerateNewScripts
            // 
            this.tsmiGenerateNewScripts.Name = "tsmiGenerateNewScripts";
            this.tsmiGenerateNewScripts.Size = new System.Drawing.Size(152, 22);
            this.tsmiGenerateNewScripts.Text = "** New";
            this.tsmiGenerateNewScripts.Click += new System.EventHandler(this.tsmiGenerateNewScripts_Click);
            // 
            // tsmiGenerateUpgradeScripts
            // 
            this.tsmiGenerateUpgradeScripts.Name = "tsmiGenerateUpgradeScripts";
            this.tsmiGenerateUpgradeScripts.Size = new System.Drawing.Size(152, 22);
            this.tsmiGenerateUpgradeScripts.Text = "** Upgrade";
            this.tsmiGenerateUpgradeScripts.Click += new System.EventHandler(this.tsmiGenerateUpgradeScripts_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(480, 541);
            this.Controls.Add(this.panelErrors);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.WtSeparator);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.lblInstruction);
            this.Controls.Add(this.menuStripMain);
            this.MainMenuStrip = this.menuStripMain;
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(409, 401);
            this.Name = "MainForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.panelErrors.ResumeLayout(false);
            this.menuStripMain.ResumeLayout(false);
            this.menuStripMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Constructor and events

        /// <summary>
        /// Stores the product and edition and derives m_sAppType before the controls are built. The
        /// edition takes precedence over the product: a PRO or ENT edition of a nest product gets
        /// 'PRO' or 'ENT', and only a standard-edition nest product gets 'NEST'. Example: edition 1
        /// with NESTINVENTORY gives 'PRO'; edition 0 with NESTINVENTORY7 gives 'NEST'.
        /// </summary>
        public MainForm( int edition, Products prod)
        {
            m_Product = prod;
            m_Edition = edition;

            // Set mAppType
            if (edition == EDITION_ENT)
                m_sAppType = "ENT";
            else if (edition == EDITION_PRO)
                m_sAppType = "PRO";
            else if (prod == Products.NESTASSET || prod == Products.NESTINVENTORY || prod == Products.NESTINVENTORY7)
                m_sAppType = "NEST";

            InitializeComponent();
        }

        /// <summary>
        /// Prepares the whole run before the first screen: product settings, target name and a
        /// working administrator password. It ends either on the welcome step, with credentials
        /// that later steps reuse, or directly on the final screen when no credentials work. Any
        /// exception is logged, shown in a message box and added to the error list.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                this.Text = WtLanguageStrings.TITLE_INSTALLER;
                this.Icon = WtIcons.App;
                this.StartPosition = FormStartPosition.CenterScreen;

                // Each product case sets the newest version, both script lists, the application id
                // and the account names used when the database is registered. The asset web
                // product uses the classic asset settings.
                switch (m_Product)
                {
                    case Products.MOBILEASSET:
                    case Products.NESTASSET:
                    case Products.ASSETWEB:
                        m_sDB_VERSION_LATEST = DB_LATEST_VERSION_ASSET;
                        m_sDB_ACTION_UPGRADE_SCRIPTS = DB_ACTION_UPGRADE_SCRIPTS_ASSET;
                        m_sDB_INSTALL_SCRIPTS = DB_INSTALL_SCRIPTS_ASSET;
                        m_nAppId = 1;
                        m_sUpdateUser = "AssetUser";
                        m_sReadUser = "AssetReader";
                        break;
                    case Products.MOBILEASSET7:
                    case Products.MOBILEASSET7EDU:
                        m_sDB_VERSION_LATEST = DB_LATEST_VERSION_ASSET7;
                        m_sDB_ACTION_UPGRADE_SCRIPTS = DB_ACTION_UPGRADE_SCRIPTS_ASSET7;
                        m_sDB_INSTALL_SCRIPTS = DB_INSTALL_SCRIPTS_ASSET7;

                        // Appends the education inserts to copies of both lists, so the shared
                        // asset 7 arrays keep their contents and the extra script always runs
                        // last.
                        if (m_Product == Products.MOBILEASSET7EDU)
                        {
                            var list = new List<string>(m_sDB_INSTALL_SCRIPTS);
                            list.Add("Modify_Inserts_EDU.sql");
                            m_sDB_INSTALL_SCRIPTS = list.ToArray();
                            list = new List<string>(m_sDB_ACTION_UPGRADE_SCRIPTS);
                            list.Add("Modify_Inserts_EDU.sql");
                            m_sDB_ACTION_UPGRADE_SCRIPTS = list.ToArray();
                        }

                        m_nAppId = 1;
                        m_sUpdateUser = "AssetUser";
                        m_sReadUser = "AssetReader";
                        break;
                    case Products.INVENTORYCONTROL:
                    case Products.NESTINVENTORY:
                        m_sDB_VERSION_LATEST = DB_LATEST_VERSION_INVENTORY;
                        m_sDB_ACTION_UPGRADE_SCRIPTS = DB_ACTION_UPGRADE_SCRIPTS_INVENTORY;
                        m_sDB_INSTALL_SCRIPTS = DB_INSTALL_SCRIPTS_INVENTORY;
                        m_nAppId = 2;
                        m_sUpdateUser = "InventoryUser";
                        m_sReadUser = "InventoryReader";
                        break;
                    case Products.INVENTORYCONTROL7:
                    case Products.NESTINVENTORY7:
                        m_sDB_VERSION_LATEST = DB_LATEST_VERSION_INVENTORY_7;
                        m_sDB_ACTION_UPGRADE_SCRIPTS = DB_ACTION_UPGRADE_SCRIPTS_INVENTORY_7;
                        m_sDB_INSTALL_SCRIPTS = DB_INSTALL_SCRIPTS_INVENTORY_7;
                        m_nAppId = 2;
                        m_sUpdateUser = "InventoryUser";
                        m_sReadUser = "InventoryReader";
                        break;
                    // The web product uses the inventory 7 version with its own four-script lists.
                    // ProcessDatabaseToDate never treats it as already up to date, so an existing
                    // target is always upgraded.
                    case Products.ICWEB:
                        m_sDB_VERSION_LATEST = DB_LATEST_VERSION_INVENTORY_7;
                        m_sDB_ACTION_UPGRADE_SCRIPTS = DB_ACTION_UPGRADE_SCRIPTS_INVENTORY_WEB;
                        m_sDB_INSTALL_SCRIPTS = DB_INSTALL_SCRIPTS_INVENTORY_WEB;
                        m_nAppId = 2;
                        m_sUpdateUser = "InventoryUser";
                        m_sReadUser = "InventoryReader";
                        break;
                    default: // Install as Inventory Control
                        m_sDB_VERSION_LATEST = DB_LATEST_VERSION_INVENTORY;
                        m_sDB_ACTION_UPGRADE_SCRIPTS = DB_ACTION_UPGRADE_SCRIPTS_INVENTORY;
                        m_sDB_INSTALL_SCRIPTS = DB_INSTALL_SCRIPTS_INVENTORY;
                        m_nAppId = 2;
                        break;
                }

                m_lstErrors.Clear();

                // Loads the localised texts and background before any status text is appended to
                // lblInstruction.
                LoadImagesStrings();

                #region Collect info on the "To" database

                // Target connection details start from the Program settings. The login dialogs may
                // replace them later.
                m_DB_To.InstanceName = Program.SqlInstance;

                m_DB_To.saIntegratedSecurity = Program.SqlIntegrated;
                m_DB_To.saLogin = Program.SqlUser;

                // Set up the database name
                if (Program.SqlDatabaseName == null || (Program.SqlDatabaseName != null && Program.SqlDatabaseName.Length == 0))
                {
                    // With no configured database name, the product default is used and written
                    // back to Program.SqlDatabaseName. ProcessDatabaseToDate then sees a name and
                    // does not need to show the dialog for it.
                    m_DB_To.DatabaseName = this.GetDatabaseNameForProduct();

                    if (m_DB_To.DatabaseName.Length > 0)
                        Program.SqlDatabaseName = m_DB_To.DatabaseName;
                }
                else
                {
                    m_DB_To.DatabaseName = Program.SqlDatabaseName;
                }

                // Set up the saPassword, the list will be filled in with the valid password
                m_DB_To.saPassword.Clear();
                // Builds the candidate password list only when a login is set. The configured
                // password comes first. For the sa login, the other of two fixed alternates is
                // added when the configured password matches either one, and then an empty entry.
                // Example: a configured password equal to the first alternate gives three entries:
                // that password, the second alternate and the empty entry.
                if (m_DB_To.saLogin.Length > 0)
                {
                    m_DB_To.saPassword.Add(Program.SqlPassword);

                    if (m_DB_To.saLogin.ToLower().Trim() == "sa")
                    {
                        if ((Program.SqlPassword == "SA_PASSWORD_PLACEHOLDER_1") && !m_DB_To.saPassword.Contains("SA_PASSWORD_PLACEHOLDER_2"))
                            m_DB_To.saPassword.Add("SA_PASSWORD_PLACEHOLDER_2");
                        if ((Program.SqlPassword == "SA_PASSWORD_PLACEHOLDER_2") && !m_DB_To.saPassword.Contains("SA_PASSWORD_PLACEHOLDER_1"))
                            m_DB_To.saPassword.Add("SA_PASSWORD_PLACEHOLDER_1");

                        m_DB_To.saPassword.Add("");
                    }
                }

                // Saves bFound and forces it to true for the tests below, because TestServerLogin
                // refuses to try any password while bFound is false. The saved value is restored
                // once testing is done.
                bool bFound = m_DB_To.bFound;
                m_DB_To.bFound = true;

                // Tests run when there is at least one candidate. For the enterprise edition, the
                // credential dialog below can still supply credentials when the list is empty.
                if (m_DB_To.saPassword.Count > 0 || m_Edition == EDITION_ENT)
                {
                    if (m_DB_To.saPassword.Count > 0)
                    {
                        // Walks the list from its last entry to its first. A failing password is
                        // removed. The first one that logs in stays, and every entry before it is
                        // removed, so the list ends with just that password. Example: with three
                        // entries where only the middle one works, the last is tested and removed,
                        // the middle succeeds, and the first is removed, leaving one.
                        PelmeviaLogger.Log(WtLogLevel.DEBUG, "MainForm_Load() calling TestServerLogin on m_DB_To");

                        // Test the to database connection
                        // Loop through the list, stop at the first one that is valid
                        for (int i = m_DB_To.saPassword.Count - 1; i >= 0; i--)
                        {
                            if ( !TestServerLogin(m_DB_To, i, false ) )
                            {
                                PelmeviaLogger.Log(WtLogLevel.DEBUG, string.Format("MainForm_Load: TestServerLogin failed... {0}", m_DB_To.saLogin));
                                m_DB_To.saPassword.Remove(m_DB_To.saPassword[i]);
                            }
                            else
                            {
                                PelmeviaLogger.Log(WtLogLevel.DEBUG, string.Format("MainForm_Load: TestServerLogin suceeded... {0}, {1}", m_DB_To.saLogin, i));
                                // remove all the one before
                                if ( i > 0 )
                                {
                                    for (int j = i - 1; j >= 0; j--)
                                    {
                                        m_DB_To.saPassword.Remove(m_DB_To.saPassword[j]);
                                    }
                                }
                                break;
                            }
                        }
                    }

                    // Enterprise edition with no working password: ask for server and credentials
                    // and adopt them. Program.SqlInstance and Program.SqlUser are filled only
                    // where they are still empty, so the configured values keep priority.
                    if (m_DB_To.saPassword.Count == 0 &&
                            m_Edition == EDITION_ENT)
                    {
                        // Not able to login
                        // Retrieve from database 
                        ProvideInfo.PassInData pwdData = new ProvideInfo.PassInData();

                        pwdData.IntegratedSecurity = m_DB_To.saIntegratedSecurity.ToUpper().Equals("YES");
                        pwdData.Login = m_DB_To.saLogin;
                        pwdData.Password = "";
                        pwdData.UseServer = m_DB_To.InstanceName;
                        pwdData.UseSQLVersion = 0;
                        pwdData.Instruction = WtLanguageStrings.LABEL_DEST_INSTANCE;

                        ProvideInfo provInfo = new ProvideInfo(pwdData);
                        provInfo.StartPosition = FormStartPosition.CenterParent;
                        DialogResult result = provInfo.ShowDialog(this);

                        if (result == DialogResult.OK)
                        {
                            pwdData = provInfo.GetServerLoginInfo();

                            if (pwdData.IntegratedSecurity)
                            {
                                m_DB_To.saIntegratedSecurity = "YES";
                            }
                            else
                            {
                                m_DB_To.saIntegratedSecurity = "NO";
                            }

                            m_DB_To.saLogin = pwdData.Login;
                            m_DB_To.saPassword.Clear();
                            m_DB_To.saPassword.Add(pwdData.Password);

                            m_DB_To.InstanceName = pwdData.UseServer;
                            if (Program.SqlInstance == null || (Program.SqlInstance != null && Program.SqlInstance.Length == 0))
                            {
                                if (m_DB_To.InstanceName.Length > 0)
                                {
                                    Program.SqlInstance = m_DB_To.InstanceName;
                                    if (Program.SqlUser == null || (Program.SqlUser != null && Program.SqlUser.Length == 0))
                                    {
                                        if (m_DB_To.saLogin.Length > 0)
                                            Program.SqlUser = m_DB_To.saLogin;
                                    }
                                }
                            }

                            // Makes the following test possible; the saved bFound is restored
                            // after this block.
                            m_DB_To.bFound = true;

                            // Tests only the first entry of the new credentials. A login that
                            // works but lacks sysadmin rights ends the wizard on the final screen
                            // with an error.
                            if (TestServerLogin(m_DB_To, 0, false) == true)
                            {
                                if (IsSysAdminForSqlServer(m_DB_To) == false)
                                {
                                    m_nCurrentStep = FINAL_STEP;
                                    m_lstErrors.Add("The credentials supplied for the database do not have SysAdmin rights.\n\nInstaller Terminating");
                                    DisplayFinalScreen();
                                    return;
                                }
                            }
                        }
                    }
                }

                m_DB_To.bFound = bFound;

                #endregion

                // An empty list means neither the Program settings nor the dialog gave a login
                // that works, so the run ends at once. Otherwise the wizard waits on the welcome
                // step for Next.
                if (m_DB_To.saPassword.Count == 0)
                {
                    m_nCurrentStep = FINAL_STEP;
                    m_lstErrors.Add(WtLanguageStrings.ERROR_NO_VALID_PASSWORD);
                    DisplayFinalScreen();
                }
                else
                {
                    m_nCurrentStep = INITIAL_STEP;
                    SetupScreen();
                }
            }
            catch (Exception ex)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in MainForm_Load: \n" + ex.ToString());
                MessageBox.Show(ex.ToString());
                m_lstErrors.Add(ex.Message);
            }
        }

        /// <summary>
        /// Any click advances one step. SetupScreen acts only on step one and on the final step, so
        /// the first click starts the entire database process.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            m_nCurrentStep++;
            SetupScreen();
        }

        /// <summary>
        /// At the final step Cancel acts as Finish and closes without asking. Before that, the user
        /// must confirm closing.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (m_nCurrentStep == FINAL_STEP)
            {
                this.Close();
            }
            else
            {
                if (MessageBox.Show(WtLanguageStrings.MSG_CONFIRM_FORM_CLOSE, WtLanguageStrings.TITLE_WARNING,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    this.Close();
            }
        }

        /// <summary>
        /// Checks sysadmin membership over a direct SqlClient connection to master with the first
        /// password in the list, not through the helper tool. IS_SRVROLEMEMBER returns 1 for
        /// members and 0 otherwise. A NULL result makes GetInt32 throw, and that, like any
        /// connection error, is shown in a message box and leaves the result false.
        /// </summary>
        private bool IsSysAdminForSqlServer(PelmeviaDBInfo dbInfo)
        {
            WtConnectionInfo ci = new WtConnectionInfo();

            ci.Integrated = dbInfo.saIntegratedSecurity.ToUpper().Equals("YES");
            ci.LogonId = dbInfo.saLogin;
            ci.Database = "master";
            ci.Server = dbInfo.InstanceName;
            if (dbInfo.saPassword.Count >= 1)
                ci.Password = dbInfo.saPassword[0].ToString();

            int isSysAdmin = 0;
            try
            {
                SqlConnection connection = new SqlConnection(ci.ConnectionString);
                connection.Open();
                SqlCommand queryCommand = connection.CreateCommand();
                queryCommand.CommandText = "select IS_SRVROLEMEMBER('sysadmin')";
                SqlDataReader reader = queryCommand.ExecuteReader();
                if (reader.HasRows)
                {
                    reader.Read();
                    isSysAdmin = reader.GetInt32(0);
                }
                reader.Close();
                connection.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(this, e.Message, "Check For Admin Rights", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return (isSysAdmin == 1); // 1 means sysadmin, 0 means not
        }

        #endregion


        #region Screen Handler

        /// <summary>
        /// Resets the controls and acts on the new step. Step one runs ProcessDatabaseToDate, the
        /// final step shows the results, and any other value only resets the controls.
        /// </summary>
        private void SetupScreen()
        {
            ResetPanelButtonStates();

            switch (m_nCurrentStep)
            {
                case INITIAL_STEP + 1:
                    ProcessDatabaseToDate();
                    break;

                case FINAL_STEP:
                    DisplayFinalScreen();
                    break;
            }
        }

        /// <summary>
        /// Main work of the wizard, run on the first Next. It confirms the target credentials (up
        /// to three tries) and sysadmin rights, and asks for an access code where needed. It then
        /// takes one path: a managed upgrade from another instance when
        /// Program.AutoUpgradeFromInstance is set, or otherwise an upgrade of an existing target or
        /// a fresh install. Every path ends at FINAL_STEP, with results or errors for
        /// DisplayFinalScreen.
        /// </summary>
        private void ProcessDatabaseToDate()
        {
            lblInstruction.Text = "";

            // Get the to database instance information
            int nTries = 0;
            // The loop ends on a successful test (break), after three failed tests, or at once
            // when the dialog is cancelled. A cancel sets the counter to three, so it is reported
            // as a login failure.
            while (nTries < 3)
            {
                // Collect user credential info
                ProvideInfo.PassInData pwdData = new ProvideInfo.PassInData();

                pwdData.IntegratedSecurity = m_DB_To.saIntegratedSecurity.ToUpper().Equals("YES");
                pwdData.Login = m_DB_To.saLogin;
                if (m_DB_To.saPassword.Count == 1)
                    pwdData.Password = (string)m_DB_To.saPassword[0];
                else
                    pwdData.Password = "";
                pwdData.UseServer = m_DB_To.InstanceName;
                pwdData.UseSQLVersion = 0;
                pwdData.Instruction = WtLanguageStrings.LABEL_DEST_INSTANCE;

                ProvideInfo provInfo = new ProvideInfo(pwdData);

                DialogResult result = DialogResult.OK;

                // The dialog appears only when something is missing or unclear: no instance, no
                // database name, SQL authentication without a user, or more than one candidate
                // password left. Otherwise the configured values are used without a prompt and
                // result stays OK.
                if (Program.SqlInstance == null || (Program.SqlInstance != null && Program.SqlInstance.Length == 0) ||
                    Program.SqlDatabaseName == null || (Program.SqlDatabaseName != null && Program.SqlDatabaseName.Length == 0) ||
                    ((Program.SqlIntegrated.ToLower() == "no" &&
                    (Program.SqlUser == null || (Program.SqlUser != null && Program.SqlUser.Length == 0))) ||
                    m_DB_To.saPassword.Count > 1))
                {
                    result = provInfo.ShowDialog();
                }
                else
                {
                    pwdData.Login = Program.SqlUser;
                    pwdData.IntegratedSecurity = Program.SqlIntegrated.ToUpper().Equals("YES");
                    pwdData.UseServer = Program.SqlInstance;
                }
                if (result == DialogResult.OK)
                {
                    // The dialog's values replace the target's login, its single password and its
                    // instance. The instance is copied back to Program.SqlInstance only if that
                    // was empty.
                    pwdData = provInfo.GetServerLoginInfo();

                    if (pwdData.IntegratedSecurity)
                    {
                        m_DB_To.saIntegratedSecurity = "YES";
                    }
                    else
                    {
                        m_DB_To.saIntegratedSecurity = "NO";
                    }

                    m_DB_To.saLogin = pwdData.Login;
                    m_DB_To.saPassword.Clear();
                    m_DB_To.saPassword.Add(pwdData.Password);

                    m_DB_To.InstanceName = pwdData.UseServer;
                    if (Program.SqlInstance == null || (Program.SqlInstance != null && Program.SqlInstance.Length == 0))
                    {
                        if (m_DB_To.InstanceName.Length > 0)
                            Program.SqlInstance = m_DB_To.InstanceName;
                    }

                    m_DB_To.bFound = true;

                    // A login that works but lacks sysadmin rights ends the wizard immediately. A
                    // failed login counts as one try and the dialog is shown again.
                    if (TestServerLogin(m_DB_To) == true)
                    {
                        if (IsSysAdminForSqlServer(m_DB_To) == false)
                        {
                            m_lstErrors.Add(string.Format("The credentials supplied for the database on {0} do not have SysAdmin rights.",m_DB_To.InstanceName));
                            m_nCurrentStep = FINAL_STEP;
                            DisplayFinalScreen();
                            return;
                        }
                        break;
                    }
                    nTries++;
                }
                else
                {
                    nTries = 3;
                }
            }

            // All three tries used up, or the dialog cancelled: record the login failure for the
            // target instance and stop.
            if (nTries == 3)
            {
                m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_LOGIN_TO_DATABASE, m_DB_To.InstanceName));
                m_nCurrentStep = FINAL_STEP;
                DisplayFinalScreen();
                return;
            }

            // For PRO and ENT editions of asset products, the configuration database is checked
            // unless Program.BypassAccessCode is set. If that database is missing or its
            // application row has no access code, the user is asked for one. Inventory products
            // never set the flag, because their m_nAppId is 2.
            if (m_Edition != EDITION_STD)
            {
                // Check for asset access code if it is a PRO or an ENT
                bool bExist = false;
                if (m_nAppId == 1)
                {
                    PelmeviaDBInfo dbAsset = new PelmeviaDBInfo();

                    dbAsset.DatabaseName = DB_NAME_CONFIG;
                    dbAsset.InstanceName = m_DB_To.InstanceName;
                    dbAsset.nVersion = m_DB_To.nVersion;
                    dbAsset.saIntegratedSecurity = m_DB_To.saIntegratedSecurity;
                    dbAsset.saLogin = m_DB_To.saLogin;
                    // Assigns the same ArrayList, not a copy, so passwords that IsAccessCodeSet
                    // drops after a login failure are also gone from m_DB_To.
                    dbAsset.saPassword = m_DB_To.saPassword;

                    // Asset DB not found...will need to install config from CD
                    if (FindDB(dbAsset) == false)
                    {
                        if (Program.BypassAccessCode == false)
                        {
                            bExist = true;
                        }
                    }
                    else
                    {
                        if (Program.BypassAccessCode == false)
                        {
                            // Need to create access code for asset
                            if (IsAccessCodeSet(dbAsset, m_nAppId) == false)
                            {
                                bExist = true;
                            }
                        }
                    }
                }

                if (bExist == true)
                {
                    string sProduct = PRODUCT_NAME_ASSET;

                    switch (m_Product)
                    {
                        case Products.INVENTORYCONTROL:
                        case Products.NESTINVENTORY:
                        case Products.ICWEB:
                        case Products.INVENTORYCONTROL7:
                        case Products.NESTINVENTORY7:
                            sProduct = PRODUCT_NAME_INVENOTRY;
                            break;
                    }

                    // A cancelled dialog leaves m_sDatabaseManagerPassword empty, and
                    // CreateOrUpdatePelmeviaConfig then writes no access code.
                    AskForPasswordDialog pwd = new AskForPasswordDialog(sProduct);
                    pwd.StartPosition = FormStartPosition.CenterParent;

                    DialogResult dr = pwd.ShowDialog(this);
                    if (dr == DialogResult.OK)
                        m_sDatabaseManagerPassword = pwd.Password;
                }
            }

            // check to see if this is a managed upgrade
            if (Program.AutoUpgradeFromInstance.Length > 0)
            {
                // provide the host instance name
                m_DB_From.InstanceName = Program.AutoUpgradeFromInstance;
                // Managed upgrade: the source starts with the sa login and a single empty password
                // entry, marked as found so the login test will try it, and it uses the product's
                // default database name.
                m_DB_From.saIntegratedSecurity = "no";
                m_DB_From.saLogin = "sa";
                m_DB_From.saPassword.Add("");
                m_DB_From.bFound = true;
                m_DB_From.DatabaseName = this.GetDatabaseNameForProduct();

                // Records whether that first source login works. If not, the user gets dialog
                // tries to supply working credentials. Either way the source database is then
                // looked up.
                bool bBlank = false;
                for (int i = m_DB_From.saPassword.Count - 1; i >= 0; i--)
                {
                    if ( TestServerLogin(m_DB_From) == true)
                    {
                        bBlank = true;
                        break;
                    }
                }

                if (bBlank == false)
                {
                    // Request for login information
                    nTries = 1;
                    // The counter starts at 1, so at most two prompts are shown before the source
                    // login is given up and the run ends with an error.
                    while (nTries < 3)
                    {
                        // Collect user credential info
                        ProvideInfo.PassInData pwdData = new ProvideInfo.PassInData();

                        pwdData.IntegratedSecurity = m_DB_From.saIntegratedSecurity.ToUpper().Equals("YES");
                        pwdData.Login = m_DB_From.saLogin;
                        if (m_DB_From.saPassword.Count == 1)
                            pwdData.Password = (string)m_DB_From.saPassword[0];
                        else
                            pwdData.Password = "";
                        pwdData.UseServer = m_DB_From.InstanceName;
                        pwdData.UseSQLVersion = 0;
                        pwdData.Instruction = WtLanguageStrings.LABEL_DEST_INSTANCE;

                        ProvideInfo provInfo = new ProvideInfo(pwdData);

                        DialogResult result = provInfo.ShowDialog();

                        if (result == DialogResult.OK)
                        {
                            pwdData = provInfo.GetServerLoginInfo();

                            if (pwdData.IntegratedSecurity)
                            {
                                m_DB_From.saIntegratedSecurity = "YES";
                            }
                            else
                            {
                                m_DB_From.saIntegratedSecurity = "NO";
                            }

                            m_DB_From.saLogin = pwdData.Login;
                            m_DB_From.saPassword.Clear();
                            m_DB_From.saPassword.Add(pwdData.Password);

                            m_DB_From.InstanceName = pwdData.UseServer;

                            if (TestServerLogin(m_DB_From) == true)
                            {
                                break;
                            }
                            nTries++;
                        }
                        else
                        {
                            nTries = 3;
                        }
                    }

                    if (nTries == 3)
                    {
                        m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_LOGIN_TO_DATABASE, m_DB_From.InstanceName));
                        m_nCurrentStep = FINAL_STEP;
                        DisplayFinalScreen();
                        return;
                    }
                }

                // Replaces the forced bFound with the real lookup result. That result decides
                // below between migration and a fresh install.
                m_DB_From.bFound = this.FindDB( m_DB_From );
            }

            // Managed upgrade outcome. An existing target is upgraded or left as it is. Otherwise
            // the source is migrated if it was found, or a new database is installed. This branch
            // always returns.
            if (Program.AutoUpgradeFromInstance.Length > 0)
            {
                // found target db from the host ==> overwrite
                if (FindDB(m_DB_To))
                {
                    // Upgrades when the version check is bypassed or the target's version string
                    // sorts at or below the newest. The check compares strings, so '6.3.1' against
                    // '6.3.5' sorts below and upgrades, and an equal version also upgrades on this
                    // path. A failed read returns '0.0', which sorts below as well.
                    if (Program.BypassVersionCheck || this.GetDBVersionOnPelmeviaDBExpress(m_DB_To).CompareTo(m_sDB_VERSION_LATEST) <= 0)
                    {
                        // upgrade the database 
                        this.Cursor = Cursors.WaitCursor;
                        this.RunDatabaseScripts(DB_ACTION_UPGRADE);
                        m_nCurrentStep = FINAL_STEP;
                        this.Cursor = Cursors.Default;
                        DisplayFinalScreen();
                    }
                    else
                    {
                        // Target version sorts above the newest: write the result file and finish
                        // as up to date without touching the database. The form stays open at
                        // FINAL_STEP.
                        try
                        {
                            System.IO.StreamWriter logFile = new System.IO.StreamWriter(DB_SCRIPT_TXT_RUN_RESULT, false, System.Text.Encoding.GetEncoding(437));
                            if (m_lstErrors.Count == 0)
                                logFile.WriteLine("OK");
                            else
                                logFile.WriteLine("ERROR");
                            logFile.Flush();
                            logFile.Close();
                        }
                        catch (Exception ex)
                        {
                            PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in DisplayFinalScreen: \n" + ex.ToString());
                            m_lstErrors.Add(ex.Message);
                        }

                        btnNext.Enabled = false;
                        btnCancel.Text = WtLanguageStrings.BTN_FINISH;

                        lblInstruction.Text = WtLanguageStrings.LABEL_FINISH_DB_UP_TO_DATE;
                        m_nCurrentStep = FINAL_STEP;
                    }
                    return;
                }
                // found source db from the src instance ==> install new
                if (m_DB_From.bFound)
                {
                    MigrateSameMachineDiffInstance();
                }
                // source not found correctly, install new
                else
                {
                    // install new db
                    this.Cursor = Cursors.WaitCursor;
                    this.RunDatabaseScripts(DB_ACTION_INSTALL_NEW);
                    m_nCurrentStep = FINAL_STEP;
                    this.Cursor = Cursors.Default;
                    DisplayFinalScreen();
                }
                return;
            }

            // not a managed upgrade, continue working

            if (FindDB(m_DB_To))
            {
                // Ordinary run with an existing target. It is skipped as up to date when its
                // version sorts at or above the newest, unless it is the web product or the check
                // is bypassed; otherwise it is upgraded. Unlike the managed path, an equal version
                // counts as up to date here.
                string db_version = GetDBVersionOnPelmeviaDBExpress(m_DB_To);

                if (m_Product != Products.ICWEB && !Program.BypassVersionCheck && db_version.CompareTo(m_sDB_VERSION_LATEST) >= 0)
                {
                    try
                    {
                        System.IO.StreamWriter logFile = new System.IO.StreamWriter(DB_SCRIPT_TXT_RUN_RESULT, false, System.Text.Encoding.GetEncoding(437));
                        if (m_lstErrors.Count == 0)
                            logFile.WriteLine("OK");
                        else
                            logFile.WriteLine("ERROR");
                        logFile.Flush();
                        logFile.Close();
                    }
                    catch (Exception ex)
                    {
                        PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in DisplayFinalScreen: \n" + ex.ToString());
                        m_lstErrors.Add(ex.Message);
                    }

                    btnNext.Enabled = false;
                    btnCancel.Text = WtLanguageStrings.BTN_FINISH;

                    lblInstruction.Text = WtLanguageStrings.LABEL_FINISH_DB_UP_TO_DATE;
                    m_nCurrentStep = FINAL_STEP;

                    return;
                }


                // The wait cursor covers the whole blocking script run, since each helper call
                // waits for its process on the UI thread.
                this.Cursor = Cursors.WaitCursor;
                RunDatabaseScripts(DB_ACTION_UPGRADE);
                m_nCurrentStep = FINAL_STEP;
                this.Cursor = Cursors.Default;
                DisplayFinalScreen();

                return;
            }


            // A trial install makes the same call as a normal install. RunDatabaseScripts itself
            // adds the trial script named in Program.TrialDbScript.
            if ( Program.TrialDbScript.Length > 0 )
            {
                this.Cursor = Cursors.WaitCursor;
                RunDatabaseScripts(DB_ACTION_INSTALL_NEW);
                m_nCurrentStep = FINAL_STEP;
                this.Cursor = Cursors.Default;
                DisplayFinalScreen();

                return;
            }

            // No target database was found, so a new one is installed.
            this.Cursor = Cursors.WaitCursor;
            RunDatabaseScripts(DB_ACTION_INSTALL_NEW);
            m_nCurrentStep = FINAL_STEP;
            this.Cursor = Cursors.Default;
            DisplayFinalScreen();
        }

        /// <summary>
        /// Migrates the source database from another instance by detaching it there and attaching
        /// copies of its files to the target. If the current source login fails, the user gets one
        /// dialog, and a second failure ends the run. The migration runs only when FindDB sees the
        /// database on the source; otherwise a not-found error is recorded.
        /// </summary>
        private void MigrateSameMachineDiffInstance()
        {
            if (TestServerLogin(m_DB_From) == false)
            {
                // Request for login information
                ProvideInfo.PassInData pwdData = new ProvideInfo.PassInData();

                pwdData.IntegratedSecurity = m_DB_From.saIntegratedSecurity.ToUpper().Equals("YES");
                pwdData.Login = m_DB_From.saLogin;
                if (m_DB_From.saPassword.Count == 1)
                    pwdData.Password = (string)m_DB_From.saPassword[0];
                else
                    pwdData.Password = "";
                pwdData.UseServer = m_DB_From.InstanceName;
                pwdData.UseSQLVersion = 0;
                pwdData.Instruction = WtLanguageStrings.LABEL_SOURCE_INSTANCE;

                ProvideInfo provInfo = new ProvideInfo(pwdData);

                DialogResult result = provInfo.ShowDialog();

                if (result == DialogResult.OK)
                {
                    pwdData = provInfo.GetServerLoginInfo();

                    if (pwdData.IntegratedSecurity)
                    {
                        m_DB_From.saIntegratedSecurity = "YES";
                    }
                    else
                    {
                        m_DB_From.saIntegratedSecurity = "NO";
                    }

                    m_DB_From.saLogin = pwdData.Login;
                    m_DB_From.saPassword.Clear();
                    m_DB_From.saPassword.Add(pwdData.Password);
                    m_DB_From.InstanceName = pwdData.UseServer;
                }

                if (TestServerLogin(m_DB_From) == false)
                {
                    m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_LOGIN_TO_DATABASE, m_DB_From.InstanceName));
                    m_nCurrentStep = FINAL_STEP;
                    DisplayFinalScreen();
                    return;
                }
            }

            if (FindDB(m_DB_From))
            {
                this.Cursor = Cursors.WaitCursor;
                RunDatabaseScripts(DB_ACTION_MIGRATE_AND_DETACH);
                m_nCurrentStep = FINAL_STEP;
                this.Cursor = Cursors.Default;
                DisplayFinalScreen();
                return;
            }

            if (m_Product == Products.INVENTORYCONTROL || m_Product == Products.INVENTORYCONTROL7)
            {
                if (FindDB(m_DB_From))
                {
                    this.Cursor = Cursors.WaitCursor;
                    RunDatabaseScripts(DB_ACTION_MIGRATE_AND_DETACH);
                    m_nCurrentStep = FINAL_STEP;
                    this.Cursor = Cursors.Default;
                    DisplayFinalScreen();
                    return;
                }
            }

            // The source login works but the database is not listed on the source instance.
            m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_FIND_DB_ON_INSTANCE, m_DB_From.DatabaseName, m_DB_From.InstanceName));
            m_nCurrentStep = FINAL_STEP;
            DisplayFinalScreen();
        }


        private int GetMdfFilePath(string sDbName)
        {
            openFileDialog1.InitialDirectory = Environment.SpecialFolder.MyComputer.ToString();
            openFileDialog1.Filter = sDbName + "*.MDF (*.mdf)|" + this.GetDatabaseNameForProduct() + "*.MDF";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.FileName = "";
            openFileDialog1.Title = WtLanguageStrings.LABEL_SELECT_MDF;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                FileInfo mdfFile = new FileInfo(openFileDialog1.FileName);

                if (mdfFile.Exists)
                {
                    m_DB_From.MdfFile = mdfFile.FullName;

                    openFileDialog1.Filter = sDbName + "*.LDF (*.ldf)|" + this.GetDatabaseNameForProduct() + "*.LDF";
                    openFileDialog1.FilterIndex = 1;
                    openFileDialog1.RestoreDirectory = true;
                    openFileDialog1.FileName = "";
                    openFileDialog1.Title = WtLanguageStrings.LABEL_SELECT_MDF;

                    if (openFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        mdfFile = new FileInfo(openFileDialog1.FileName);

                        if (mdfFile.Exists)
                        {
                            m_DB_From.LdfFile = mdfFile.FullName;
                            return 1;
                        }
                        else
                            return 0;
                    }
                }
                else
                    return 0;
            }

            if (MessageBox.Show("Do you want to cancel the wizard? If you choose YES to cancel the wizard, your database will NOT be set up completely",
                        "Exit the Wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                return 0;
            else
                return -1;
        }

        /// <summary>
        /// Starts the helper with the .wql file name as its only argument, without a window, and
        /// blocks until it exits. The .wql, which holds the login's password, is then deleted.
        /// Results are read afterwards only from the log file named in the .wql. The exit code is
        /// not checked.
        /// </summary>
        private void ExecuteFile(string sProgram, string sParameter)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.CreateNoWindow = true;
            startInfo.ErrorDialog = true;
            startInfo.FileName = sProgram;
            startInfo.Arguments = sParameter;
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            startInfo.RedirectStandardOutput = true;

            Process process = Process.Start(startInfo);
            process.WaitForExit();
            File.Delete(sParameter);
        }

        /// <summary>
        /// Tries every candidate password, from the last entry down, by running sp_databases
        /// against master through the helper and reading its log. Passwords whose log reports a
        /// login failure are removed. The first run whose log mentions master after the connection
        /// line gives true. The result is false when bFound is false, when no password works, or on
        /// any exception, which is added to the error list.
        /// </summary>
        private bool TestServerLogin(PelmeviaDBInfo db)
        {
            try
            {
                lblInstruction.Text += string.Format(WtLanguageStrings.MSG_TEST_DB_CONNECTION_PLZ_WAIT, db.InstanceName);
                Refresh();

                if (!db.bFound)
                {
                    return false;
                }

                bool bResult = false;

                // look for sa login
                for (int i = db.saPassword.Count - 1; i >= 0; i--)
                {
                    // File names start with the database name, so runs for different databases do
                    // not overwrite each other's .wql and log files. Code page 437 is used for the
                    // file the helper reads.
                    StreamWriter sw1 = new StreamWriter(db.DatabaseName + "_TestDBConnection.wql", false, System.Text.Encoding.GetEncoding(437));
                    sw1.WriteLine("[Connection]");
                    // Server line rule shared by the .wql writers: '(local)' with nVersion 8 stays
                    // '(local)', and any other version uses the machine name. Other instances are
                    // written as given when Program.SqlInstance is set, or else with '(local)\' in
                    // front. Example: instance 'SQLEXPRESS' with an empty Program.SqlInstance
                    // gives 'server=(local)\SQLEXPRESS'.
                    if (db.InstanceName == DB_LOCAL)
                    {
                        if (db.nVersion == 8)
                            sw1.WriteLine("server=" + DB_LOCAL);
                        else
                            sw1.WriteLine("server=" + System.Environment.MachineName);
                    }
                    else
                    {
                        if (Program.SqlInstance.Length > 0)
                            sw1.WriteLine("server=" + db.InstanceName);
                        else
                            sw1.WriteLine("server=" + DB_LOCAL + "\\" + db.InstanceName);
                    }
                    sw1.WriteLine("database=master");
                    sw1.WriteLine("logon=" + db.saLogin);
                    sw1.WriteLine("password=" + db.saPassword[i]);
                    sw1.WriteLine("integrated=" + db.saIntegratedSecurity);
                    sw1.WriteLine("silent=yes");
                    sw1.WriteLine("timestamp=no");
                    sw1.WriteLine("");
                    sw1.WriteLine("[Output]");
                    sw1.WriteLine("File=" + db.DatabaseName + "_TestDBConnection.log");
                    sw1.WriteLine("");
                    sw1.WriteLine("[begin script]");
                    sw1.WriteLine("sp_databases");
                    sw1.WriteLine("go");
                    sw1.WriteLine("[end script]");
                    sw1.Flush();
                    sw1.Close();

                    // Execute script to get database name
                    ExecuteFile(WT_SQL_TOOLS_EXE, db.DatabaseName + "_TestDBConnection.wql");

                    // Only lines from the one containing 'data source=' onward are searched, so
                    // the failure text must appear at or after the helper's connection line.
                    if (FindInFile(db.DatabaseName + "_TestDBConnection.log", "data source=", "System.Data.SqlClient.SqlException: Login failed for user"))
                    {
                        // Failed...Bad password 
                        // Remove this password from the possible list
                        db.saPassword.RemoveAt(i);
                    }
                    else
                    {
                        // check for correct password
                        if (FindInFile(db.DatabaseName + "_TestDBConnection.log", "data source=", "master") == true )
                        {
                            bResult = true;
                            break;
                        }
                    }
                }
                return bResult;
            }
            catch (Exception e)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in TestServerLogin: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return false;
            }

        }

        /// <summary>
        /// Tests only the password at nPswdIndex and never changes the list, which lets
        /// MainForm_Load remove entries itself. A failure reported after the connection was
        /// established also counts as false, besides a plain login failure. An index past the end
        /// of the list returns false without running anything, and bShowStatus only controls the
        /// status text.
        /// </summary>
        private bool TestServerLogin(PelmeviaDBInfo db, int nPswdIndex, bool bShowStatus )
		{
            try
            {
                if (bShowStatus == true)
                {
                    lblInstruction.Text += string.Format(WtLanguageStrings.MSG_TEST_DB_CONNECTION_PLZ_WAIT, db.InstanceName);
                    Refresh();
                }
				
                if ( (db.bFound == false) )
                {
					return false;
                }
				
                if (nPswdIndex < db.saPassword.Count)
                {
                    StreamWriter sw1 = new StreamWriter(db.DatabaseName + "_TestDBConnection.wql", false, System.Text.Encoding.GetEncoding(437));
                    sw1.WriteLine("[Connection]");
                    if (db.InstanceName == DB_LOCAL)
                    {
                        if (db.nVersion == 8)
                            sw1.WriteLine("server=" + DB_LOCAL);
                        else
                            sw1.WriteLine("server=" + System.Environment.MachineName);
                    }
                    else
                    {
                        if (Program.SqlInstance.Length > 0)
                            sw1.WriteLine("server=" + db.InstanceName);
                        else
                            sw1.WriteLine("server=" + DB_LOCAL + "\\" + db.InstanceName);
                    }
                    sw1.WriteLine("database=master");
                    sw1.WriteLine("logon=" + db.saLogin);
                    sw1.WriteLine("password=" + db.saPassword[nPswdIndex]);
                    sw1.WriteLine("integrated=" + db.saIntegratedSecurity);
                    sw1.WriteLine("silent=yes");
                    sw1.WriteLine("timestamp=no");
                    sw1.WriteLine("");
                    sw1.WriteLine("[Output]");
                    sw1.WriteLine("File=" + db.DatabaseName + "_TestDBConnection.log" );
                    sw1.WriteLine("");
                    sw1.WriteLine("[begin script]");
                    sw1.WriteLine("sp_databases");
                    sw1.WriteLine("go");
                    sw1.WriteLine("[end script]");
                    sw1.Flush();
                    sw1.Close();
                    // Execute script to get database name
                    ExecuteFile(WT_SQL_TOOLS_EXE, db.DatabaseName + "_TestDBConnection.wql");

                    if (FindInFile(db.DatabaseName + "_TestDBConnection.log", "data source=", "System.Data.SqlClient.SqlException: Login failed for user")
                        || FindInFile(db.DatabaseName + "_TestDBConnection.log", "data source=", "System.Data.SqlClient.SqlException: A connection was successfully established with the server, but then an error occurred during the login process"))
                    {
                        // Failed...Bad password 
                        // Remove this password from the possible list
                        return false;
                    }
					
					return FindInFile(db.DatabaseName + "_TestDBConnection.log", "data source=", "master");
				}
				return false;
			}
			catch (Exception e)
			{
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in TestServerLogin: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return false;
			}

		}

		/// <summary>
		/// Looks for db.DatabaseName in the sp_databases output, trying passwords from the first
		/// and stopping at the first run that finds it. The search starts at the 'DATABASE_NAME|'
		/// header and looks for the name followed by '|', so a listed name that only begins with
		/// it, such as 'PelmeviaTrackAsset_631', does not count. An empty password list returns
		/// false without running anything.
		/// </summary>
		private bool FindDB( PelmeviaDBInfo db )
		{
            try
            {
                lblInstruction.Text += string.Format(WtLanguageStrings.MSG_LOOKING_FOR_DB_PLZ_WAIT, db.DatabaseName, db.InstanceName);
                Refresh();

                bool bResult = false;
                // look for db
                for (int i = 0; i < db.saPassword.Count; i++)
                {
                    StreamWriter sw1 = new StreamWriter(db.DatabaseName + "_GetDBName.wql", false, System.Text.Encoding.GetEncoding(437));
                    sw1.WriteLine("[Connection]");
                    if (db.InstanceName == DB_LOCAL)
                    {
                        if (db.nVersion == 8)
                            sw1.WriteLine("server=" + DB_LOCAL);
                        else
                            sw1.WriteLine("server=" + System.Environment.MachineName);
                    }
                    else
                    {
                        if (Program.SqlInstance.Length > 0)
                            sw1.WriteLine("server=" + db.InstanceName);
                        else
                            sw1.WriteLine("server=" + DB_LOCAL + "\\" + db.InstanceName);
                    }
                    sw1.WriteLine("database=master");
                    sw1.WriteLine("logon=" + db.saLogin);
                    sw1.WriteLine("password=" + db.saPassword[i]);
                    sw1.WriteLine("integrated=" + db.saIntegratedSecurity);
                    sw1.WriteLine("silent=yes");
                    sw1.WriteLine("timestamp=no");
                    sw1.WriteLine("");
                    sw1.WriteLine("[Output]");
                    sw1.WriteLine("File=" + db.DatabaseName + "_GetDBName.log");
                    sw1.WriteLine("");
                    sw1.WriteLine("[begin script]");
                    sw1.WriteLine("sp_databases");
                    sw1.WriteLine("go");
                    sw1.WriteLine("[end script]");
                    sw1.Flush();
                    sw1.Close();
                    // Execute script to get database name
                    ExecuteFile(WT_SQL_TOOLS_EXE, db.DatabaseName + "_GetDBName.wql");

                    bResult = FindInFile(db.DatabaseName + "_GetDBName.log", "DATABASE_NAME|", db.DatabaseName + '|');
                    if (bResult)
                        break;
                }
                return bResult;
            }
            catch (Exception e)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in FindDB: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return false;
            }

		}

		/// <summary>
		/// Reads the file line by line and returns true once a line containing sFindString appears
		/// at or after the first line containing sFromString; the marker line itself is tested too.
		/// A missing file or an absent marker gives false. Example: with marker 'data source=' and
		/// text 'master', a line naming master before the connection line is ignored.
		/// </summary>
		private bool FindInFile( string sInFile,  string sFromString, string sFindString )
		{
			bool bResult = false;
			bool bAfterFrom = false;
			 
			FileInfo theFile = new FileInfo(sInFile);

			if (theFile.Exists)
			{
                StreamReader sr = new StreamReader(System.IO.File.OpenRead(sInFile), System.Text.Encoding.GetEncoding(1252));

				sr.BaseStream.Seek(0, SeekOrigin.Begin);
                while (sr.Peek() > -1 && !bResult)
				{
					string lp = sr.ReadLine();
					if ( lp.Contains( sFromString ) )
					{
						bAfterFrom = true;
					}
					if ( (bAfterFrom == true) && (lp.Contains( sFindString )))
					{
						bResult = true;
					}
				}
				sr.Close();
			}
			return bResult;
		}

		/// <summary>
		/// Returns the first non-empty value after the first line containing sFromString, with '|'
		/// trimmed from both ends. Blank lines after the marker are passed over, because the loop
		/// keeps reading until a value is found. Example: lines 'option_value|' and then '6.3.1|'
		/// give '6.3.1'. A missing file, an absent marker or no later value gives an empty string.
		/// </summary>
		private string FindInFile( string sInFile,  string sFromString )
		{
			bool bAfterFrom = false;
			string sResult = "";

			FileInfo theFile = new FileInfo(sInFile);

			if (theFile.Exists)
			{
                StreamReader sr = new StreamReader(System.IO.File.OpenRead(sInFile), System.Text.Encoding.GetEncoding(1252));

				sr.BaseStream.Seek(0, SeekOrigin.Begin);
                while (sr.Peek() > -1 && (sResult.Length == 0))
				{
					string lp = sr.ReadLine();
                    // Checked before the marker test, so the marker line itself is never returned
                    // as the value.
                    if (bAfterFrom)
                    {
                        sResult = lp.Trim('|');
                    }
                    if (lp.Contains(sFromString))
                    {
                        bAfterFrom = true;
                    }
				}
				sr.Close();
			}
			return sResult;
		}

        /// <summary>
        /// Reads the schema version from app_options code 101 in the database itself, trying
        /// passwords from the last entry down and removing those whose log shows a login failure.
        /// The first run without a login failure returns whatever follows the 'option_value|'
        /// header, which can be empty if nothing came back. When every password fails or an
        /// exception occurs, '0.0' is returned.
        /// </summary>
        private string GetDBVersionOnPelmeviaDBExpress(PelmeviaDBInfo db)
        {
            try
            {
                lblInstruction.Text += WtLanguageStrings.MSG_GET_DB_VERSION_PLZ_WAIT;
                Refresh();

                // look for sa login
                for (int i = db.saPassword.Count - 1; i >= 0; i--)
                {
                    StreamWriter sw1 = new StreamWriter(db.DatabaseName + "_GetDBVersion.wql", false, System.Text.Encoding.GetEncoding(437));
                    sw1.WriteLine("[Connection]");
                    // The local-server choice here goes by m_DB_To's instance name, while the
                    // version and the rest of the connection come from db, and nVersion 10 is
                    // treated like 8.
                    if (m_DB_To.InstanceName == DB_LOCAL)
                    {
                        if (db.nVersion == 8 || db.nVersion == 10)
                            sw1.WriteLine("server=" + DB_LOCAL);
                        else
                            sw1.WriteLine("server=" + System.Environment.MachineName);
                    }
                    else
                    {
                        if (Program.SqlInstance.Length > 0)
                            sw1.WriteLine("server=" + db.InstanceName);
                        else
                            sw1.WriteLine("server=" + DB_LOCAL + "\\" + db.InstanceName);
                    }
                    sw1.WriteLine("database=" + db.DatabaseName);
                    sw1.WriteLine("logon=" + db.saLogin);
                    sw1.WriteLine("password=" + db.saPassword[i]);
                    sw1.WriteLine("integrated=" + db.saIntegratedSecurity);
                    sw1.WriteLine("silent=yes");
                    sw1.WriteLine("timestamp=no");
                    sw1.WriteLine("");
                    sw1.WriteLine("[Output]");
                    sw1.WriteLine("File=" + db.DatabaseName + "_GetDBVersion.log");
                    sw1.WriteLine("");
                    sw1.WriteLine("[begin script]");
                    sw1.WriteLine("select option_value from app_options where code = '101'");
                    sw1.WriteLine("go");
                    sw1.WriteLine("[end script]");
                    sw1.Flush();
                    sw1.Close();

                    // Execute script to get database name
                    ExecuteFile(WT_SQL_TOOLS_EXE, db.DatabaseName + "_GetDBVersion.wql");

                    if (FindInFile(db.DatabaseName + "_GetDBVersion.log", "data source=", "System.Data.SqlClient.SqlException: Login failed for user"))
                    {
                        // Failed...Bad password 
                        // Remove this password from the possible list
                        db.saPassword.RemoveAt(i);
                    }
                    else
                    {
                        return (FindInFile(db.DatabaseName + "_GetDBVersion.log", "option_value|"));
                    }
                }
                return "0.0";
            }
            catch (Exception e)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in GetDBVersionOnPelmeviaDBExpress: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return "0.0";
            }
        }

        private bool FoundPelmeviaDB()
        {
            try
            {
                // Specify the path of the registry key.
                string path = "SOFTWARE\\Microsoft\\Microsoft SQL Server\\WASPDB";
                RegistryKey rk = Registry.LocalMachine;

                RegistryKey key = rk.OpenSubKey(path);
                if (key == null)
                    return false;

                path = "SOFTWARE\\Microsoft\\Microsoft SQL Server\\WASPDB\\MSSQLServer\\CurrentVersion";
                key = rk.OpenSubKey(path);
                if (key == null)
                    return false;

                path = "SOFTWARE\\Microsoft\\Microsoft SQL Server\\WASPDB\\Setup";
                key = rk.OpenSubKey(path);
                if (key == null)
                    return false;

                // See if we can get the path for data
                string p = key.GetValue("SQLPath").ToString();
                if (p.Length == 0)
                    return false;

                return true;
            }
            catch (Exception e)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in FoundPelmeviaDB: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reports whether the applications row for nAppId has a non-empty access_code. It selects
        /// DATALENGTH divided by two, the character count of a Unicode column, under the header
        /// 'length'. Passwords with login failures are removed, and the first other run decides.
        /// Example: a six-character nvarchar code has DATALENGTH 12, so 'length' is 6 and the
        /// result is true. A missing row gives an empty value, which fails both parses; the outer
        /// catch then records an error and returns false.
        /// </summary>
        private bool IsAccessCodeSet(PelmeviaDBInfo db, int nAppId)
        {
            try
            {
                lblInstruction.Text += string.Format(WtLanguageStrings.MSG_CHECK_ACCESS_CODE_PLZ_WAIT, db.DatabaseName);
                Refresh();

                // look for sa login
                for (int i = db.saPassword.Count - 1; i >= 0; i--)
                {
                    StreamWriter sw1 = new StreamWriter(db.DatabaseName + "_CheckCode.wql", false, System.Text.Encoding.GetEncoding(437));
                    sw1.WriteLine("[Connection]");
                    if (m_DB_To.InstanceName == DB_LOCAL)
                    {
                        if (db.nVersion == 8 || db.nVersion == 10)
                            sw1.WriteLine("server=" + DB_LOCAL);
                        else
                            sw1.WriteLine("server=" + System.Environment.MachineName);
                    }
                    else
                    {
                        if (Program.SqlInstance.Length > 0)
                            sw1.WriteLine("server=" + db.InstanceName);
                        else
                            sw1.WriteLine("server=" + DB_LOCAL + "\\" + db.InstanceName);
                    }

                    sw1.WriteLine("database=" + db.DatabaseName);
                    sw1.WriteLine("logon=" + db.saLogin);
                    sw1.WriteLine("password=" + db.saPassword[i]);
                    sw1.WriteLine("integrated=" + db.saIntegratedSecurity);
                    sw1.WriteLine("silent=yes");
                    sw1.WriteLine("timestamp=no");
                    sw1.WriteLine("");
                    sw1.WriteLine("[Output]");
                    sw1.WriteLine("File=" + db.DatabaseName + "_CheckCode.log");
                    sw1.WriteLine("");
                    sw1.WriteLine("[begin script]");
                    sw1.WriteLine("SELECT DATALENGTH(access_code) / 2 AS length FROM applications WHERE (app_id = " + nAppId.ToString() + ")");
                    sw1.WriteLine("go");
                    sw1.WriteLine("[end script]");
                    sw1.Flush();
                    sw1.Close();

                    // Execute script to get database name
                    ExecuteFile(WT_SQL_TOOLS_EXE, db.DatabaseName + "_CheckCode.wql");

                    if (FindInFile(db.DatabaseName + "_CheckCode.log", "data source=", "System.Data.SqlClient.SqlException: Login failed for user"))
                    {
                        // Failed...Bad password 
                        // Remove this password from the possible list
                        db.saPassword.RemoveAt(i);
                    }
                    else
                    {
                        string s = FindInFile(db.DatabaseName + "_CheckCode.log", "length|");

                        try
                        {
                            if (int.Parse(s) > 0) return true; else return false;
                        }
                        //To catch sybase error of the returned string having a value tab1
                        catch (Exception)
                        {
                            // Fallback when the value does not parse as a whole number: only its
                            // last character is parsed.
                            if (int.Parse(s.Substring(s.Length - 1, 1)) > 0) return true; else return false;
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in IsAccessCodeSet: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Default database name per product; the inventory web product falls through to the
        /// inventory name. It is also the text replaced in staged and exported scripts.
        /// </summary>
        private string GetDatabaseNameForProduct()
        {
            switch (m_Product)
            {
                case Products.INVENTORYCONTROL:
                case Products.NESTINVENTORY:
                case Products.INVENTORYCONTROL7:
                case Products.NESTINVENTORY7:
                    return DB_NAME_INVENTORY;
                case Products.MOBILEASSET:
                case Products.NESTASSET:
                case Products.ASSETWEB:
                case Products.MOBILEASSET7:
                case Products.MOBILEASSET7EDU:
                    return DB_NAME_ASSET;
            }

            return DB_NAME_INVENTORY;
        }

        /// <summary>
        /// Builds the base of backup file names from the database name plus the product's newest
        /// version without dots, or '_WEB' for the inventory web product. An empty name is first
        /// replaced by the product default. Example: 'PelmeviaTrackAsset' for MOBILEASSET7 gives
        /// 'PelmeviaTrackAsset_71'.
        /// </summary>
        private string GetDatabaseNameWithVersionForProduct(string sDbName)
        {
            switch (m_Product)
            {
                case Products.INVENTORYCONTROL:
                case Products.NESTINVENTORY:
                    if (sDbName.Length == 0)
                        sDbName = DB_NAME_INVENTORY;
                    return sDbName + "_" + DB_LATEST_VERSION_INVENTORY.Replace(".", "");
                case Products.ICWEB:
                    if (sDbName.Length == 0)
                        sDbName = DB_NAME_INVENTORY;
                    return sDbName + "_WEB";
                case Products.INVENTORYCONTROL7:
                case Products.NESTINVENTORY7:
                    if (sDbName.Length == 0)
                        sDbName = DB_NAME_INVENTORY;
                    return sDbName + "_" + DB_LATEST_VERSION_INVENTORY_7.Replace(".", "");
                case Products.MOBILEASSET:
                case Products.NESTASSET:
                case Products.ASSETWEB:
                    if (sDbName.Length == 0)
                        sDbName = DB_NAME_ASSET;
                    return sDbName + "_" + DB_LATEST_VERSION_ASSET.Replace(".", "");
                case Products.MOBILEASSET7:
                case Products.MOBILEASSET7EDU:
                    if (sDbName.Length == 0)
                        sDbName = DB_NAME_ASSET;
                    return sDbName + "_" + DB_LATEST_VERSION_ASSET7.Replace(".", "");
            }

            if (sDbName.Length == 0)
                sDbName = DB_NAME_UNKNOWN;

            return sDbName;
        }

        /// <summary>
        /// Runs install, upgrade or migration for m_DB_To and returns whether the script pass
        /// succeeded; failures are also added to m_lstErrors. Install backs up any existing target,
        /// stages the InstallNew scripts, runs them, and then takes a '_Blank.bak' backup. Upgrade
        /// and migrate optionally detach the source and attach copied files, back up before, stage
        /// and run the Upgrade scripts, and back up after. Staged .sql files in the current
        /// directory are deleted before and after each pass.
        /// </summary>
        private bool RunDatabaseScripts(int nMode)
        {
            if (nMode == DB_ACTION_INSTALL_NEW)
            {
                // backup pre-existing database
                if (FindDB(m_DB_To) && BackupDatabase(m_DB_To, true) == false)
                {
                    m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_BACK_UP_DATABASE, m_DB_To.InstanceName));
                    return false;
                }

                try
                {
                    // Clean up the local directory first
                    DirectoryInfo di = new DirectoryInfo(Environment.CurrentDirectory);
                    // Clears .sql files left in the current directory, so only this run's staged
                    // scripts are there when the helper resolves the [Files] names.
                    foreach (FileInfo fi in di.GetFiles("*.sql"))
                    {
                        if (fi.Exists)
                        {
                            fi.IsReadOnly = false;
                            fi.Delete();
                        }
                    }

                    // Replace the database name if required
                    di = new DirectoryInfo(Environment.CurrentDirectory + "\\InstallNew");
                    // Copies every install script into the current directory, replacing the
                    // product's default database name with the target name (case-insensitive, as a
                    // regular expression), so the scripts create and use the chosen database.
                    foreach (FileInfo fi in di.GetFiles("*.sql"))
                    {
                        string fileName = Environment.CurrentDirectory + "\\" + fi.Name;
                        this.FileSearchAndReplace(fi.FullName, this.GetDatabaseNameForProduct(), m_DB_To.DatabaseName, fileName);
                    }

                    // A trial script name gets '.sql' appended if it is missing, and
                    // Program.TrialDbScript keeps the extension for later checks. The matching
                    // file from the Trial folder is staged the same way.
                    if (Program.TrialDbScript.Length > 0)
                    {
                        if (!Program.TrialDbScript.EndsWith(".sql"))
                            Program.TrialDbScript += ".sql";
                        di = new DirectoryInfo(Environment.CurrentDirectory + "\\Trial");
                        foreach (FileInfo fi in di.GetFiles(Program.TrialDbScript))
                        {
                            string fileName = Environment.CurrentDirectory + "\\" + fi.Name;
                            FileSearchAndReplace(fi.FullName, GetDatabaseNameForProduct(), m_DB_To.DatabaseName, fileName);
                        }
                    }

                    // Create the execute script file
                    lblInstruction.Text += string.Format(WtLanguageStrings.MSG_NEW_DB_PLZ_WAIT, m_DB_To.InstanceName);
                    Refresh();

                    bool bResult = false;

                    // look for sa login
                    for (int i = m_DB_To.saPassword.Count - 1; i >= 0; i--)
                    {
                        // Writes the install .wql for the current password, listing the scripts as
                        // File1 to FileN in array order and then the trial script under the next
                        // number. Example: ten inventory scripts plus a trial script give File1 to
                        // File11.
                        StreamWriter sw1 = new StreamWriter(m_DB_To.DatabaseName + "_InstallDB.wql", false, System.Text.Encoding.GetEncoding(437));
                        sw1.WriteLine("[Connection]");
                        if (m_DB_To.InstanceName == DB_LOCAL)
                        {
                            if (m_DB_To.nVersion == 8)
                                sw1.WriteLine("server=" + DB_LOCAL);
                            else
                                sw1.WriteLine("server=" + System.Environment.MachineName);
                        }
                        else
                        {
                            if (Program.SqlInstance.Length > 0)
                                sw1.WriteLine("server=" + m_DB_To.InstanceName);
                            else
                                sw1.WriteLine("server=" + DB_LOCAL + "\\" + m_DB_To.InstanceName);
                        }
                        sw1.WriteLine("database=master");
                        sw1.WriteLine("logon=" + m_DB_To.saLogin);
                        sw1.WriteLine("password=" + m_DB_To.saPassword[i]);
                        sw1.WriteLine("integrated=" + m_DB_To.saIntegratedSecurity);
                        sw1.WriteLine("silent=yes");
                        sw1.WriteLine("timestamp=no");
                        sw1.WriteLine("");
                        sw1.WriteLine("[Output]");
                        sw1.WriteLine("File=" + m_DB_To.DatabaseName + "_DatabaseScripts.log");
                        sw1.WriteLine("");
                        sw1.WriteLine("[Files]");
                        int nFile = 0;
                        for (int j = 0; j <= (m_sDB_INSTALL_SCRIPTS.GetUpperBound(0)); j++)
                        {
                            nFile = j + 1;
                            sw1.WriteLine("File" + nFile.ToString() + "=" + m_sDB_INSTALL_SCRIPTS[j]);
                        }
                        if (Program.TrialDbScript.Length > 0)
                        {
                            if (!Program.TrialDbScript.EndsWith(".sql"))
                                Program.TrialDbScript += ".sql";
                            nFile++;
                            sw1.WriteLine("File" + nFile.ToString() + "=" + Program.TrialDbScript);
                        }
                        // Asset installs add a [begin script] block that registers the database in
                        // the configuration database after the files run.
                        if (m_nAppId == 1)
                            CreateOrUpdatePelmeviaConfig(sw1, true);

                        sw1.WriteLine("");
                        sw1.Flush();
                        sw1.Close();

                        // Execute scripts
                        ExecuteFile(WT_SQL_TOOLS_EXE, m_DB_To.DatabaseName + "_InstallDB.wql");

                        // This would mean that no password was successfully in creating a database, removed it from the list and try again.
                        if (FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "System.Data.SqlClient.SqlException: Login failed for user '"))
                        {
                            // A login failure removes this password, and the loop tries the next
                            // lower index with a freshly written .wql.
                            m_DB_To.saPassword.RemoveAt(i);
                            continue;
                        }

                        // The run counts as successful when none of these failure texts appears
                        // after the connection line. A successful run stops the loop and takes a
                        // '_Blank.bak' backup; a failed backup is recorded but does not change the
                        // result.
                        if (FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "CREATE DATABASE failed. Some file names listed could not be created.") == false &&
                            FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "System.IO.FileNotFoundException: ") == false &&
                            FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "Insert Error:") == false
                            && FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "The operation failed because an index or statistics with name") == false
                            )
                        {

                            // backup the database
                            if (BackupDatabase(m_DB_To, this.GetDatabaseNameWithVersionForProduct(m_DB_To.DatabaseName) + "_Blank.bak") == false)
                            {
                                m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_BACK_UP_DATABASE, m_DB_To.InstanceName));
                            }
                            bResult = true;
                            break;
                        }
                    }

                    // Clean up the local directory
                    di = new DirectoryInfo(Environment.CurrentDirectory);
                    foreach (FileInfo fi in di.GetFiles("*.sql"))
                    {
                        if (fi.Exists)
                        {
                            fi.IsReadOnly = false;
                            fi.Delete();
                        }
                    }

                    return bResult;
                }
                catch (Exception e)
                {
                    PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in RunDatabaseScript: \n" + e.ToString());
                    m_lstErrors.Add(e.Message);
                    return false;
                }
            }
            else
            {
                try
                {

                    // Migrate-and-detach: the source's file paths are read from sysfiles unless
                    // they are already known, and then the source is detached so its files can be
                    // copied.
                    if (nMode == DB_ACTION_MIGRATE_AND_DETACH)
                    {
                        // pole from from DB to get mdf and ldf file
                        if (m_DB_From.MdfFile.Length == 0 ||
                            m_DB_From.LdfFile.Length == 0)
                        {
                            if (!GetMdfLdfFile(m_DB_From, m_DB_From.DatabaseName, ref m_DB_From.MdfFile, ref m_DB_From.LdfFile))
                            {
                                m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_GET_MDF_LDF_INFO, m_DB_From.DatabaseName, m_DB_From.InstanceName));
                                return false;
                            }
                        }
                        if (DetachDatabase(m_DB_From) == false)
                        {
                            m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_DETACH_DATABASE, m_DB_From.DatabaseName, m_DB_From.InstanceName));
                            return false;
                        }
                    }


                    // Both migrate modes need the target data folder, taken from the instance's
                    // SQLDataRoot setting unless MdfPath is already set.
                    if (nMode == DB_ACTION_MIGRATE_AND_DETACH ||
                        nMode == DB_ACTION_MIGRATE_NO_DETACH)
                    {
                        // pool destination data path
                        if (m_DB_To.MdfPath.Length == 0)
                        {
                            string p = PollSQLServerDataDir(m_DB_To);

                            // Normalises the polled root: a trailing backslash is dropped, then a
                            // path ending in 'data' is used as it is and one ending in 'mssql'
                            // gets 'Data' appended. Anything else, an empty result included, is an
                            // error. Example: 'C:\SQL\MSSQL\' becomes 'C:\SQL\MSSQL\Data\'.
                            if (p.EndsWith("\\"))
                                p = p.Substring(0, p.Length - 1);

                            if (p.ToLower().EndsWith("data"))
                                m_DB_To.MdfPath = p + "\\";
                            else if (p.ToLower().EndsWith("mssql"))
                                m_DB_To.MdfPath = p + "\\Data\\";
                            else
                            {
                                m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_GET_MDF_LDF_INFO, m_DB_To.DatabaseName, m_DB_To.InstanceName));
                                return false;
                            }
                        }

                        // Status lines show the source files and the target folder before the copy
                        // starts.
                        this.lblInstruction.Text += "  .... " + m_DB_From.MdfFile + "\n";
                        this.lblInstruction.Text += "  .... " + m_DB_From.LdfFile + "\n";
                        this.lblInstruction.Text += "  .... " + m_DB_To.MdfPath + "\n";
                        this.Refresh();

                        FileInfo mdfFileFrom = new FileInfo(m_DB_From.MdfFile);
                        FileInfo ldfFileFrom = new FileInfo(m_DB_From.LdfFile);

                        // copy mdf and ldf file for from DB to destination DB
                        if (mdfFileFrom.Exists && ldfFileFrom.Exists)
                        {
                            // Target file names keep the source file names, placed in the target
                            // data folder. Example: source 'D:\Old\Inv_Data.MDF' with folder
                            // 'C:\SQL\Data\' gives 'C:\SQL\Data\Inv_Data.MDF'.
                            m_DB_To.MdfFile = m_DB_To.MdfPath + m_DB_From.MdfFile.Substring(m_DB_From.MdfFile.LastIndexOf("\\") + 1, m_DB_From.MdfFile.Length - m_DB_From.MdfFile.LastIndexOf("\\") - 1);
                            m_DB_To.LdfFile = m_DB_To.MdfPath + m_DB_From.LdfFile.Substring(m_DB_From.LdfFile.LastIndexOf("\\") + 1, m_DB_From.LdfFile.Length - m_DB_From.LdfFile.LastIndexOf("\\") - 1);

                            // CopyTo without the overwrite flag throws if the destination file
                            // exists; the catch below turns that into an error entry and a false
                            // result.
                            mdfFileFrom.CopyTo(m_DB_To.MdfFile);
                            ldfFileFrom.CopyTo(m_DB_To.LdfFile);
                        }
                        else
                        {
                            // For a source database named 'mi3' whose recorded files are missing,
                            // the folder is read from a registry value with 'Database\' appended.
                            // Files named after the source are then copied under the product's
                            // default name.
                            if (m_DB_From.DatabaseName == "mi3")
                            {
                                RegistryKey rk = Registry.LocalMachine;
                                RegistryKey key = rk.OpenSubKey(@"SOFTWARE\Pelmevia Technologies\MobileInventory");
                                string s = (string)key.GetValue("Path");
                                if (!s.EndsWith(@"\"))
                                    s += @"\";
                                s += @"Database\";

                                mdfFileFrom = new FileInfo(s + m_DB_From.DatabaseName + "_Data.MDF");
                                ldfFileFrom = new FileInfo(s + m_DB_From.DatabaseName + "_Log.LDF");

                                if (mdfFileFrom.Exists && ldfFileFrom.Exists)
                                {
                                    m_DB_From.MdfPath = s;
                                    mdfFileFrom.CopyTo(m_DB_To.MdfPath + GetDatabaseNameForProduct() + "_Data.MDF");
                                    ldfFileFrom.CopyTo(m_DB_To.MdfPath + GetDatabaseNameForProduct() + "_Log.LDF");
                                }
                                else
                                {
                                    m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_LOCATE_OLD_DATABASE_MDF, m_DB_From.DatabaseName, m_DB_From.MdfPath + m_DB_From.DatabaseName + "_Data.MDF"));
                                    return false;
                                }
                            }
                            else
                            {

                                m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_LOCATE_OLD_DATABASE_MDF, m_DB_From.DatabaseName, m_DB_From.MdfFile));
                                return false;
                            }
                        }

                        // attach the registered DB and upgrade to latest version
                        if (AttachDatabase(m_DB_To) == false)
                        {
                            // The attach must succeed before the upgrade pass runs.
                            m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_ATTACH_DATABASE, m_DB_To.DatabaseName, m_DB_To.InstanceName));
                            return false;
                        }

                    }
                }

                catch (Exception e)
                {
                    PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in RunDatabaseScript: \n" + e.ToString());
                    m_lstErrors.Add(e.Message);
                    return false;
                }

                // Upgrade pass shared by upgrade and both migrate modes. Any other mode falls
                // through to return false.
                if (nMode == DB_ACTION_UPGRADE ||
                    nMode == DB_ACTION_MIGRATE_AND_DETACH ||
                    nMode == DB_ACTION_MIGRATE_NO_DETACH )
                {

                    // A failed pre-conversion backup stops the upgrade before any script runs. If
                    // the user cancels the backup dialog, BackupDatabase returns true and the
                    // upgrade goes on.
                    if (BackupDatabase(m_DB_To, true) == false)
                    {
                        m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_BACK_UP_DATABASE, m_DB_To.InstanceName));
                        return false;
                    }

                    try
                    {
                        // Clean up the local directory
                        DirectoryInfo di = new DirectoryInfo(Environment.CurrentDirectory);
                        foreach (FileInfo fi in di.GetFiles("*.sql"))
                        {
                            if (fi.Exists)
                            {
                                fi.IsReadOnly = false;
                                fi.Delete();
                            }
                        }

                        // Replace the database name if required
                        di = new DirectoryInfo(Environment.CurrentDirectory + "\\Upgrade");
                        // Stages the Upgrade folder's scripts with the database name replaced, as
                        // the install path does with InstallNew.
                        foreach (FileInfo fi in di.GetFiles("*.sql"))
                        {
                            string fileName = Environment.CurrentDirectory + "\\" + fi.Name;
                            this.FileSearchAndReplace(fi.FullName, this.GetDatabaseNameForProduct(), m_DB_To.DatabaseName, fileName);
                        }

                        if (Program.TrialDbScript.Length > 0)
                        {
                            if (!Program.TrialDbScript.EndsWith(".sql"))
                                Program.TrialDbScript += ".sql";
                            di = new DirectoryInfo(Environment.CurrentDirectory + "\\Trial");
                            foreach (FileInfo fi in di.GetFiles(Program.TrialDbScript))
                            {
                                string fileName = Environment.CurrentDirectory + "\\" + fi.Name;
                                FileSearchAndReplace(fi.FullName, GetDatabaseNameForProduct(), m_DB_To.DatabaseName, fileName);
                            }
                        }

                        // Create the execute script file
                        lblInstruction.Text += string.Format(WtLanguageStrings.MSG_UPG_DB_PLZ_WAIT, m_DB_To.InstanceName);
                        Refresh();

                        bool bResult = false;

                        // look for sa login
                        for (int i = 0; i < m_DB_To.saPassword.Count; i++)
                        {
                            // Passwords are tried from the first entry here, and none is removed
                            // when a run fails.
                            StreamWriter sw1 = new StreamWriter(m_DB_To.DatabaseName + "_UpgradeDB.wql", false, System.Text.Encoding.GetEncoding(437));
                            sw1.WriteLine("[Connection]");

                            if (m_DB_To.InstanceName == DB_LOCAL)
                            {
                                if (m_DB_To.nVersion == 8)
                                    sw1.WriteLine("server=" + DB_LOCAL);
                                else
                                    sw1.WriteLine("server=" + System.Environment.MachineName);
                            }
                            else
                            {
                                if (Program.SqlInstance.Length > 0)
                                    sw1.WriteLine("server=" + m_DB_To.InstanceName);
                                else
                                    sw1.WriteLine("server=" + DB_LOCAL + "\\" + m_DB_To.InstanceName);
                            }
                            sw1.WriteLine("database=master");
                            sw1.WriteLine("logon=" + m_DB_To.saLogin);
                            sw1.WriteLine("password=" + m_DB_To.saPassword[i]);
                            sw1.WriteLine("integrated=" + m_DB_To.saIntegratedSecurity);
                            sw1.WriteLine("silent=yes");
                            sw1.WriteLine("");
                            sw1.WriteLine("[Output]");
                            sw1.WriteLine("File=" + m_DB_To.DatabaseName + "_DatabaseScripts.log");
                            sw1.WriteLine("");
                            sw1.WriteLine("[Files]");
                            int nFile = 0;
                            for (int j = 0; j <= (m_sDB_ACTION_UPGRADE_SCRIPTS.GetUpperBound(0)); j++)
                            {
                                nFile = j + 1;
                                sw1.WriteLine("File" + nFile.ToString() + "=" + m_sDB_ACTION_UPGRADE_SCRIPTS[j]);
                            }

                            if (Program.TrialDbScript.Length > 0)
                            {
                                if (!Program.TrialDbScript.EndsWith(".sql"))
                                    Program.TrialDbScript += ".sql";
                                nFile++;
                                sw1.WriteLine("File" + nFile.ToString() + "=" + Program.TrialDbScript);
                            }

                            // Asset products append the configuration update block on upgrade as
                            // well.
                            switch (m_Product)
                            {
                                case Products.MOBILEASSET:
                                case Products.NESTASSET:
                                case Products.ASSETWEB:
                                case Products.MOBILEASSET7:
                                case Products.MOBILEASSET7EDU:
                                    CreateOrUpdatePelmeviaConfig(sw1, true);
                                    break;
                            }

                            sw1.WriteLine("");
                            sw1.Flush();
                            sw1.Close();

                            // Execute scripts
                            ExecuteFile(WT_SQL_TOOLS_EXE, m_DB_To.DatabaseName + "_UpgradeDB.wql");

                            // Success means none of these SQL error texts appears after the
                            // connection line. A post-conversion backup then runs, and its failure
                            // is recorded without changing the result.
                            if (FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "System.IO.FileNotFoundException: ") == false &&
                                FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "Insert Error:") == false &&
                                FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "Could not create constraint. See previous errors.") == false &&
                                FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "Cannot find the object") == false &&
                                FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "because it does not exist or you do not have permissions") == false &&
                                FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "The INSERT statement conflicted with the FOREIGN KEY constraint") == false &&
                                FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "The statement has been terminated") == false &&
                                FindInFile(m_DB_To.DatabaseName + "_DatabaseScripts.log", "data source=", "The operation failed because an index or statistics with name") == false
                                )
                            {

                                if (BackupDatabase(m_DB_To, false) == false)
                                {
                                    m_lstErrors.Add(string.Format(WtLanguageStrings.ERROR_FAILED_TO_BACK_UP_DATABASE, m_DB_To.InstanceName));
                                }
                                bResult = true;
                                break;
                            }
                        }

                        // Clean up the local directory
                        di = new DirectoryInfo(Environment.CurrentDirectory);
                        foreach (FileInfo fi in di.GetFiles("*.sql"))
                        {
                            if (fi.Exists)
                            {
                                fi.IsReadOnly = false;
                                fi.Delete();
                            }
                        }

                        return bResult;
                    }
                    catch (Exception e)
                    {
                        PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in RunDatabaseScript: \n" + e.ToString());
                        m_lstErrors.Add(e.Message);
                        return false;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Reads the physical paths of file ids 1 and 2 from the database's sysfiles into sMDF and
        /// sLDF. Passwords with login failures are removed. The first other run returns true even
        /// if a value came back empty. The result is false when every password fails or on an
        /// exception.
        /// </summary>
        private bool GetMdfLdfFile(PelmeviaDBInfo db, string sDBName, ref string sMDF, ref string sLDF)
        {
            try
            {
                // look for sa login
                for (int i = db.saPassword.Count - 1; i >= 0; i--)
                {
                    StreamWriter sw1 = new StreamWriter(sDBName + "_GetMdfLdfFile.wql", false, System.Text.Encoding.GetEncoding(437));
                    sw1.WriteLine("[Connection]");
                    if (db.InstanceName == DB_LOCAL)
                    {
                        if (db.nVersion == 8 || db.nVersion == 10)
                            sw1.WriteLine("server=" + DB_LOCAL);
                        else
                            sw1.WriteLine("server=" + System.Environment.MachineName);
                    }
                    else
                    {
                        if (Program.SqlInstance.Length > 0)
                            sw1.WriteLine("server=" + db.InstanceName);
                        else
                            sw1.WriteLine("server=" + DB_LOCAL + "\\" + db.InstanceName);
                    }
                    sw1.WriteLine("database=" + sDBName);
                    sw1.WriteLine("logon=" + db.saLogin);
                    sw1.WriteLine("password=" + db.saPassword[i]);
                    sw1.WriteLine("integrated=" + db.saIntegratedSecurity);
                    sw1.WriteLine("silent=yes");
                    sw1.WriteLine("timestamp=no");
                    sw1.WriteLine("");
                    sw1.WriteLine("[Output]");
                    sw1.WriteLine("File=" + sDBName + "_GetMdfLDf.log");
                    sw1.WriteLine("");
                    sw1.WriteLine("[begin script]");
                    sw1.WriteLine("select filename AS 'GotMdf' from dbo.sysfiles where fileid = 1");
                    sw1.WriteLine("select filename AS 'GotLdf' from dbo.sysfiles where fileid = 2");
                    sw1.WriteLine("go");
                    sw1.WriteLine("[end script]");
                    sw1.Flush();
                    sw1.Close();

                    // Execute script to get database name
                    ExecuteFile(WT_SQL_TOOLS_EXE, sDBName + "_GetMdfLdfFile.wql");

                    if (FindInFile(sDBName + "_GetMdfLDf.log", "data source=", "System.Data.SqlClient.SqlException: Login failed for user"))
                    {
                        // Failed...Bad password 
                        // Remove this password from the possible list
                        db.saPassword.RemoveAt(i);
                    }
                    else
                    {
                        sMDF = FindInFile(sDBName + "_GetMdfLDf.log", "GotMdf|").Trim();
                        sLDF = FindInFile(sDBName + "_GetMdfLDf.log", "GotLdf|").Trim();

                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in GetMdfLdfFile: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes T-SQL that registers the target in the configuration database. It makes sure
        /// application rows 1 and 2 exist, sets licenses, inserts or updates the
        /// application_databases row, sets the application type and, if one was given, the access
        /// code. With bIncludeBeginEndScript the text is wrapped in [begin script] and [end script]
        /// for a .wql file; without it, it starts with 'use [master]' as a standalone .sql file.
        /// </summary>
        private void CreateOrUpdatePelmeviaConfig(StreamWriter sw, bool bIncludeBeginEndScript)
        {
            // The database is marked as demo ('T') only for a trial script on a product other than
            // NESTASSET and NESTINVENTORY. Its description becomes the trial script name without
            // '.sql', or 'Default Company' when there is no trial script.
            string sTrial = "F";
            if (Program.TrialDbScript.Length > 0)
            {
                if (m_Product == Products.NESTASSET || m_Product == Products.NESTINVENTORY)
                    sTrial = "F";
                else
                    sTrial = "T";
            }

            string sComment = "Default Company";
            if (Program.TrialDbScript.Length > 0)
                sComment = Program.TrialDbScript.Replace(".sql", "");

            sw.WriteLine("");
            if (bIncludeBeginEndScript)
                sw.WriteLine("[begin script]");
            else
                sw.WriteLine("use [master]");

            string sLicense1, sLicense2;
            string sComment2 = "";

            // With no license from Program, the license statements are written commented out with
            // '--' and preceded by instructions, so an exported script can be edited and run by
            // hand.
            if (!String.IsNullOrEmpty(Program.License1))
            {
                sLicense1 = Program.License1;
                sLicense2 = Program.License2;
                sComment2 = "";
            }
            else
            {
                sLicense1 = "LICENSE";
                sLicense2 = "WEBLICENSE";
                sComment2 = "--";

                sw.WriteLine("");
                sw.WriteLine("-- -------- Replace LICENSE with your serial number");
                sw.WriteLine("-- -------- If you have the web module, Replace WEBLICENSE with your web module serial number, otherwise, make it '' ");
                sw.WriteLine("-- -------- After you make the above changes, you can uncomment the following lines by removing the \"--\" at the beginning");
                sw.WriteLine("");
            }

            sw.WriteLine(sComment2 + "IF NOT Exists (select * from PelmeviaConfig..applications where app_id = 1)");
            // The license row inserted or updated is always application 1. An existing second
            // license is kept; only an empty or NULL one is replaced.
            sw.WriteLine(sComment2 + "   insert into PelmeviaConfig..applications (app_id,app_name,app_type,app_code,access_code,license1,license2) values (1,'MobileAsset','STD','MA','','{0}','{1}')", SqlEscape(sLicense1), SqlEscape(sLicense2));

            // Update license
            sw.WriteLine(sComment2 + "ELSE");
            sw.WriteLine(sComment2 + "BEGIN");
            sw.WriteLine(sComment2 + "   UPDATE	PelmeviaConfig..applications set license1 = '{0}' where app_id = 1 ", SqlEscape(sLicense1));
            sw.WriteLine(sComment2 + "   UPDATE	PelmeviaConfig..applications set license2 = '{0}' where app_id = 1 and (license2='' OR license2 IS NULL) ", SqlEscape(sLicense2));
            sw.WriteLine(sComment2 + "END");

            sw.WriteLine("GO");
            sw.WriteLine("");

            sw.WriteLine("IF NOT Exists (select * from PelmeviaConfig..applications where app_id = 2)");
            sw.WriteLine("   insert into PelmeviaConfig..applications (app_id,app_name,app_type,app_code,access_code) values (2,'InventoryControl','STD','IC','')");
            sw.WriteLine("GO");
            sw.WriteLine("");

            // Add Or Update Registered Databse
            sw.WriteLine("IF NOT Exists (select * from PelmeviaConfig..application_databases where db_server_name='{0}' and db_database_name='{1}')",
                SqlEscape(m_DB_To.InstanceName),
                SqlEscape(m_DB_To.DatabaseName));
            sw.WriteLine("BEGIN");
            // A new registration is inserted with app_id 1, the product's account names and fixed
            // password values. For an existing row, the demo flag is updated and each stored
            // password changes only where it still equals the older fixed value.
            sw.WriteLine("   insert into PelmeviaConfig..application_databases (db_server_name,db_database_name,db_update_user,db_update_password,db_read_user,db_read_password,db_is_demo,app_id,db_description,db_integrated,db_version) values ('{0}','{1}','{2}','UPDATE_PWD_PLACEHOLDER_NEW','{3}','READ_PWD_PLACEHOLDER_NEW','" + sTrial + "',1,'" + SqlEscape(sComment) + "','F','')",
                SqlEscape(m_DB_To.InstanceName),
                SqlEscape(m_DB_To.DatabaseName),
                m_sUpdateUser,
                m_sReadUser);
            sw.WriteLine("END");
            sw.WriteLine("ELSE");
            sw.WriteLine("BEGIN");
            sw.WriteLine("   UPDATE PelmeviaConfig..application_databases SET db_is_demo = '{0}' where db_server_name='{1}' and db_database_name='{2}'", sTrial, SqlEscape(m_DB_To.InstanceName), SqlEscape(m_DB_To.DatabaseName));
            sw.WriteLine("   UPDATE PelmeviaConfig..application_databases SET db_update_password = '{0}' where db_update_password = '{1}' and db_server_name='{2}' and db_database_name='{3}'", "UPDATE_PWD_PLACEHOLDER_NEW", "UPDATE_PWD_PLACEHOLDER_OLD", SqlEscape(m_DB_To.InstanceName), SqlEscape(m_DB_To.DatabaseName));
            sw.WriteLine("   UPDATE PelmeviaConfig..application_databases SET db_read_password = '{0}' where db_read_password = '{1}' and db_server_name='{2}' and db_database_name='{3}'", "READ_PWD_PLACEHOLDER_NEW", "READ_PWD_PLACEHOLDER_OLD", SqlEscape(m_DB_To.InstanceName), SqlEscape(m_DB_To.DatabaseName));
            sw.WriteLine("END");

            // 'NEST' is stored as 'NST'; other types are stored as they are, on the row for the
            // current application id.
            if (m_sAppType == "NEST")
            {
                sw.WriteLine("update PelmeviaConfig..applications set app_type = 'NST' where app_id = {0}", m_nAppId);
            }
            else
            {
                sw.WriteLine("update PelmeviaConfig..applications set app_type = '{0}' where app_id = {1}", m_sAppType, m_nAppId);
            }

            // The access code is set only where the column is still empty, so an existing code is
            // never replaced.
            if (m_sDatabaseManagerPassword.Length > 0)
                sw.WriteLine("update PelmeviaConfig..applications set access_code = '{0}' where app_id = {1} and access_code=''", SqlEscape(m_sDatabaseManagerPassword), m_nAppId);

            if (bIncludeBeginEndScript)
                sw.WriteLine("[end script]");
        }

        /// <summary>
        /// Names the backup from the versioned database name, a pre- or post-conversion tag and a
        /// twelve-digit 'yyyyMMddHHmm' timestamp. Example: an inventory 7 target gives
        /// 'PelmeviaTrackInventory_73_PreConversion_' followed by the timestamp and '.bak'.
        /// </summary>
        private bool BackupDatabase(PelmeviaDBInfo db, bool bPreConversion)
        {
            string sDbVersion = "";
            if (bPreConversion)
                sDbVersion = "_PreConversion_";
            else
                sDbVersion = "_PostConversion_";

            string bkpName = this.GetDatabaseNameWithVersionForProduct(db.DatabaseName) + sDbVersion;

            bkpName += DateTime.Now.ToString("yyyyMMddHHmm") + ".bak";

            return BackupDatabase(db, bkpName);
        }

        /// <summary>
        /// Backs up db to a file agreed with the user and reports whether the helper's log confirms
        /// completion. The instance's backup folder, or the current directory when none is found,
        /// is offered first. 'No' opens a save dialog, whose cancel keeps the offered file, and
        /// 'Cancel' skips the backup but still returns true. Passwords are tried in list order
        /// until one run reports success.
        /// </summary>
        private bool BackupDatabase(PelmeviaDBInfo db, string sBackupName)
        {
            string origPath = Environment.CurrentDirectory;

            try
            {
                lblInstruction.Text += string.Format(WtLanguageStrings.MSG_BACKUP_DB_PLZ_WAIT, db.InstanceName);
                this.Refresh();

                string p = PollSQLServerBackupDir(db);

                if (p.Length == 0)
                    p = Environment.CurrentDirectory;

                if (!p.EndsWith("\\"))
                    p = p + "\\";

                DialogResult dr = BackupDialog.Show(string.Format(WtLanguageStrings.MSG_ASK_BACKUP_PATH, p + sBackupName), WtLanguageStrings.TITLE_INSTALLER);

                if (dr == DialogResult.No)
                {
                    SaveFileDialog dlg = new SaveFileDialog();

                    dlg.InitialDirectory = p;
                    dlg.AddExtension = true;

                    dlg.FileName = sBackupName;
                    dlg.Filter = "Database Backup(*.bak)|*.bak|Database Backup(*.bkp)|*.bkp";

                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        p = dlg.FileName;
                    }
                    else
                        p += sBackupName;

                    // The save dialog can change the process's current directory; it is restored
                    // because every .wql and log path is relative to it.
                    Environment.CurrentDirectory = origPath;
                }
                else if (dr == DialogResult.Cancel)
                {
                    return true;
                }
                else
                {
                    p += sBackupName;
                }

                bool bSuccess = false;
                // look for sa login
                for (int i = 0; i < db.saPassword.Count; i++)
                {
                    StreamWriter sw1 = new StreamWriter(db.DatabaseName + "_BackupDB.wql", false, System.Text.Encoding.GetEncoding(437));
                    sw1.WriteLine("[Connection]");
                    if (db.InstanceName == DB_LOCAL)
                    {
                        if (db.nVersion == 8)
                            sw1.WriteLine("server=" + DB_LOCAL);
                        else
                            sw1.WriteLine("server=" + System.Environment.MachineName);
                    }
                    else
                    {
                        if (Program.SqlInstance.Length > 0)
                            sw1.WriteLine("server=" + db.InstanceName);
                        else
                            sw1.WriteLine("server=" + DB_LOCAL + "\\" + db.InstanceName);
                    }
                    sw1.WriteLine("database=master");
                    sw1.WriteLine("logon=" + db.saLogin);
                    // Use the same password
                    sw1.WriteLine("password=" + db.saPassword[i]);
                    sw1.WriteLine("integrated=" + db.saIntegratedSecurity);
                    sw1.WriteLine("silent=yes");
                    sw1.WriteLine("timestamp=no");
                    sw1.WriteLine("");
                    sw1.WriteLine("[Output]");
                    sw1.WriteLine("File=" + db.DatabaseName + "_BackupDB.log");
                    sw1.WriteLine("");
                    sw1.WriteLine("[begin script]");
                    sw1.WriteLine("use [MASTER]");
                    // The BACKUP runs only if the database exists; otherwise the log lacks the
                    // success texts and the result is false. WITH INIT overwrites any backup sets
                    // already in the chosen file.
                    sw1.WriteLine("if Exists ( select * from dbo.sysdatabases where name = N'" + SqlEscape(db.DatabaseName) + "')");
                    sw1.WriteLine("BEGIN");
                    sw1.WriteLine("DECLARE @BkpName nvarchar(4000)");
                    sw1.WriteLine("SET @BkpName = N'" + SqlEscape(p) + "'");
                    sw1.WriteLine("print @BkpName");
                    sw1.WriteLine("BACKUP DATABASE [" + db.DatabaseName + "] TO  DISK = @BkpName WITH  INIT ,  NOUNLOAD ,  NAME = N'" + SqlEscape(sBackupName) + "',  NOSKIP ,  STATS = 10,  NOFORMAT");
                    sw1.WriteLine("END");
                    sw1.WriteLine("GO");
                    sw1.WriteLine("[end script]");
                    sw1.WriteLine("");
                    sw1.Flush();
                    sw1.Close();

                    // Execute script to get database name
                    ExecuteFile(WT_SQL_TOOLS_EXE, db.DatabaseName + "_BackupDB.wql");

                    // An abnormal termination moves on to the next password. Success needs both
                    // '100 percent' from the STATS = 10 progress lines and the completion message
                    // after 'Execute:'.
                    if (FindInFile(db.DatabaseName + "_BackupDB.log", "Execute:", "BACKUP DATABASE is terminating abnormally"))
                        continue;
                    else
                    {
                        bSuccess = (FindInFile(db.DatabaseName + "_BackupDB.log", "Execute:", "100 percent") && FindInFile(db.DatabaseName + "_BackupDB.log", "Execute:", "BACKUP DATABASE successfully"));
                        if (bSuccess)
                            break;
                    }
                }
                return bSuccess;
            }
            catch (Exception e)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in BackupDatabase: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Asks the server for its BackupDirectory registry value through xp_regread, so the path
        /// is the one on the server's machine. Passwords with login failures are removed. The first
        /// other run returns the value after the 'BackupDirectory|' header, which can be empty. An
        /// empty string is returned when all passwords fail or on an exception.
        /// </summary>
        private string PollSQLServerBackupDir(PelmeviaDBInfo db)
        {
            try
            {
                // look for sa login
                for (int i = 0; i < db.saPassword.Count; i++)
                {
                    string sInstanceName = "";
                    // The registry instance name is the part after the first backslash, or
                    // MSSQLSERVER for a default instance. Example: 'MYPC\SQLEXPRESS' gives
                    // 'SQLEXPRESS'. A name starting with a backslash also gives MSSQLSERVER, since
                    // the index must be above zero.
                    if (db.InstanceName.IndexOf("\\") > 0)
                        sInstanceName = db.InstanceName.Substring(db.InstanceName.IndexOf("\\") + 1);
                    else
                        sInstanceName = "MSSQLSERVER";

                    StreamWriter sw1 = new StreamWriter(db.DatabaseName + "_GetBKPath.wql", false, System.Text.Encoding.GetEncoding(437));
                    sw1.WriteLine("[Connection]");
                    if (db.InstanceName == DB_LOCAL)
                    {
                        if (db.nVersion == 8)
                            sw1.WriteLine("server=" + DB_LOCAL);
                        else
                            sw1.WriteLine("server=" + System.Environment.MachineName);
                    }
                    else
                    {
                        if (Program.SqlInstance.Length > 0)
                            sw1.WriteLine("server=" + db.InstanceName);
                        else
                            sw1.WriteLine("server=" + DB_LOCAL + "\\" + db.InstanceName);
                    }
                    sw1.WriteLine("database=master");
                    sw1.WriteLine("logon=" + db.saLogin);
                    sw1.WriteLine("password=" + db.saPassword[i]);
                    sw1.WriteLine("integrated=" + db.saIntegratedSecurity);
                    sw1.WriteLine("silent=yes");
                    sw1.WriteLine("timestamp=no");
                    sw1.WriteLine("");
                    sw1.WriteLine("[Output]");
                    sw1.WriteLine("File=" + db.DatabaseName + "_GetBKPath.log");
                    sw1.WriteLine("");
                    sw1.WriteLine("[begin script]");
                    sw1.WriteLine("use [MASTER]");
                    sw1.WriteLine("declare @Instance nvarchar(50), @BUdir nvarchar(4000), @rc int");
                    sw1.WriteLine("declare @path nvarchar(200)");
                    sw1.WriteLine("set @Instance = ''");
                    // Maps the instance name to its registry folder under 'Instance Names\SQL'.
                    // When no mapping is found, the older key layout under
                    // SOFTWARE\Microsoft\<instance> is used instead.
                    sw1.WriteLine("exec @rc = master.dbo.xp_regread  N'HKEY_LOCAL_MACHINE',N'SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL',N'" + SqlEscape(sInstanceName) + "', @Instance OUT, N'no output'");
                    sw1.WriteLine("print @Instance");
                    sw1.WriteLine("if (@Instance = '') begin ");
                    sw1.WriteLine("   set @Instance = '" + SqlEscape(sInstanceName) + "'");
                    sw1.WriteLine("   set @path = N'SOFTWARE\\Microsoft\\'+@Instance+'\\MSSQLServer'");
                    sw1.WriteLine("end");
                    sw1.WriteLine("else");
                    sw1.WriteLine("   set @path = N'SOFTWARE\\Microsoft\\Microsoft SQL Server\\'+@Instance+'\\MSSQLServer'");
                    sw1.WriteLine("print @path");
                    sw1.WriteLine("exec @rc = master.dbo.xp_regread N'HKEY_LOCAL_MACHINE',@path,N'BackupDirectory', @BUdir OUT, N'no output'");
                    sw1.WriteLine("select @BUdir AS 'BackupDirectory'");
                    sw1.WriteLine("GO");
                    sw1.WriteLine("[end script]");
                    sw1.WriteLine("");
                    sw1.Flush();
                    sw1.Close();

                    // Execute script to get database name
                    ExecuteFile(WT_SQL_TOOLS_EXE, db.DatabaseName + "_GetBKPath.wql");

                    if (FindInFile(db.DatabaseName + "_GetBKPath.log", "data source=", "System.Data.SqlClient.SqlException: Login failed for user"))
                    {
                        // Failed...Bad password 
                        // Remove this password from the possible list
                        db.saPassword.RemoveAt(i);
                    }
                    else
                    {
                        return (FindInFile(db.DatabaseName + "_GetBKPath.log", "BackupDirectory|"));
                    }
                }
            }
            catch (Exception e)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in PollSQLServerBackupDir: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return "";
            }
            return "";
        }

        /// <summary>
        /// Same pattern as the backup poll, but it reads SQLDataRoot from the instance's Setup key
        /// and returns the value after 'DataRootDirectory|'. RunDatabaseScripts then expects that
        /// value to end in 'data' or 'mssql'.
        /// </summary>
        private string PollSQLServerDataDir(PelmeviaDBInfo db)
        {
            try
            {
                // look for sa login
                for (int i = 0; i < db.saPassword.Count; i++)
                {
                    string sInstanceName = "";
                    if (db.InstanceName.IndexOf("\\") > 0)
                        sInstanceName = db.InstanceName.Substring(db.InstanceName.IndexOf("\\") + 1);
                    else
                        sInstanceName = "MSSQLSERVER";

                    StreamWriter sw1 = new StreamWriter(db.DatabaseName + "_GetSqlDataPath.wql", false, System.Text.Encoding.GetEncoding(437));
                    sw1.WriteLine("[Connection]");
                    if (db.InstanceName == DB_LOCAL)
                    {
                        if (db.nVersion == 8)
                            sw1.WriteLine("server=" + DB_LOCAL);
                        else
                            sw1.WriteLine("server=" + System.Environment.MachineName);
                    }
                    else
                    {
                        if (Program.SqlInstance.Length > 0)
                            sw1.WriteLine("server=" + db.InstanceName);
                        else
                            sw1.WriteLine("server=" + DB_LOCAL + "\\" + db.InstanceName);
                    }
                    sw1.WriteLine("database=master");
                    sw1.WriteLine("logon=" + db.saLogin);
                    sw1.WriteLine("password=" + db.saPassword[i]);
                    sw1.WriteLine("integrated=" + db.saIntegratedSecurity);
                    sw1.WriteLine("silent=yes");
                    sw1.WriteLine("timestamp=no");
                    sw1.WriteLine("");
                    sw1.WriteLine("[Output]");
                    sw1.WriteLine("File=" + db.DatabaseName + "_GetSqlDataPath.log");
                    sw1.WriteLine("");
                    sw1.WriteLine("[begin script]");
                    sw1.WriteLine("use [MASTER]");
                    sw1.WriteLine("declare @Instance nvarchar(50), @BUdir nvarchar(4000), @rc int");
                    sw1.WriteLine("declare @path nvarchar(200)");
                    sw1.WriteLine("set @Instance = ''");
                    sw1.WriteLine("exec @rc = master.dbo.xp_regread  N'HKEY_LOCAL_MACHINE',N'SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL',N'" + SqlEscape(sInstanceName) + "', @Instance OUT, N'no output'");
                    // Unlike the backup poll, an unmapped instance keeps the Microsoft SQL Server
                    // key layout with the raw instance name.
                    sw1.WriteLine("if (@Instance = '') set @Instance = '" + SqlEscape(sInstanceName) + "'");
                    sw1.WriteLine("set @path = N'SOFTWARE\\Microsoft\\Microsoft SQL Server\\'+@Instance+'\\Setup'");
                    sw1.WriteLine("exec @rc = master.dbo.xp_regread N'HKEY_LOCAL_MACHINE',@path,N'SQLDataRoot', @BUdir OUT, N'no output'");
                    sw1.WriteLine("select @BUdir AS 'DataRootDirectory'");
                    sw1.WriteLine("GO");
                    sw1.WriteLine("[end script]");
                    sw1.WriteLine("");
                    sw1.Flush();
                    sw1.Close();

                    // Execute script to get database name
                    ExecuteFile(WT_SQL_TOOLS_EXE, db.DatabaseName + "_GetSqlDataPath.wql");

                    if (FindInFile(db.DatabaseName + "_GetSqlDataPath.log", "data source=", "System.Data.SqlClient.SqlException: Login failed for user"))
                    {
                        // Failed...Bad password 
                        // Remove this password from the possible list
                        db.saPassword.RemoveAt(i);
                    }
                    else
                    {
                        return (FindInFile(db.DatabaseName + "_GetSqlDataPath.log", "DataRootDirectory|"));
                    }
                }

            }
            catch (Exception e)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in PollSQLServerDataDir: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return "";
            }
            return "";
        }

        /// <summary>
        /// Detaches the database with sp_detach_db if it exists, then lists the databases in the
        /// same run. Success means the name no longer appears after the 'DATABASE_NAME|' header;
        /// the name is matched anywhere in a line, without the trailing '|' that FindDB uses.
        /// Passwords are tried in order until one run shows the database gone.
        /// </summary>
        private bool DetachDatabase(PelmeviaDBInfo db)
        {
            try
            {
                lblInstruction.Text += string.Format(WtLanguageStrings.MSG_DETACH_DB_PLZ_WAIT, db.InstanceName, db.DatabaseName);
                Refresh();

                bool bResult = false;
                for (int i = 0; i < db.saPassword.Count; i++)
                {
                    StreamWriter sw1 = new StreamWriter(db.DatabaseName + "_DetachDB.wql", false, System.Text.Encoding.GetEncoding(437));
                    sw1.WriteLine("[Connection]");
                    if (db.InstanceName == DB_LOCAL)
                    {
                        if (db.nVersion == 8)
                            sw1.WriteLine("server=" + DB_LOCAL);
                        else
                            sw1.WriteLine("server=" + System.Environment.MachineName);
                    }
                    else
                    {
                        if (Program.SqlInstance.Length > 0)
                            sw1.WriteLine("server=" + db.InstanceName);
                        else
                            sw1.WriteLine("server=" + DB_LOCAL + "\\" + db.InstanceName);
                    }
                    sw1.WriteLine("database=master");
                    sw1.WriteLine("logon=" + db.saLogin);
                    sw1.WriteLine("password=" + db.saPassword[i]);
                    sw1.WriteLine("integrated=" + db.saIntegratedSecurity);
                    sw1.WriteLine("silent=yes");
                    sw1.WriteLine("timestamp=no");
                    sw1.WriteLine("");
                    sw1.WriteLine("[Output]");
                    sw1.WriteLine("File=" + db.DatabaseName + "_DetachDB.log");
                    sw1.WriteLine("");
                    sw1.WriteLine("[begin script]");
                    sw1.WriteLine("use [MASTER]");
                    sw1.WriteLine("if Exists ( select * from dbo.sysdatabases where name = N'" + SqlEscape(db.DatabaseName) + "')");
                    sw1.WriteLine("BEGIN");
                    sw1.WriteLine("exec sp_detach_db '" + SqlEscape(db.DatabaseName) + "'");
                    sw1.WriteLine("END");
                    sw1.WriteLine("GO");
                    sw1.WriteLine("exec sp_databases");
                    sw1.WriteLine("GO");
                    sw1.WriteLine("[end script]");
                    sw1.WriteLine("");
                    sw1.Flush();
                    sw1.Close();

                    // Execute script to get database name
                    ExecuteFile(WT_SQL_TOOLS_EXE, db.DatabaseName + "_DetachDB.wql");

                    bResult = (FindInFile(db.DatabaseName + "_DetachDB.log", "DATABASE_NAME|", db.DatabaseName) == false );
                    if (bResult)
                        break;
                }
                return bResult;
            }
            catch (Exception e)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in DetachDatabase: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return false;
            }

        }

        /// <summary>
        /// Attaches db.MdfFile and db.LdfFile under db.DatabaseName when no database of that name
        /// exists, then lists the databases in the same run. Success means the name followed by '|'
        /// appears after the 'DATABASE_NAME|' header, whether or not the server converted the files.
        /// Passwords are tried in order until one run shows the database.
        /// </summary>
        private bool AttachDatabase(PelmeviaDBInfo db)
        {
            try
            {
                lblInstruction.Text += string.Format(WtLanguageStrings.MSG_ATTACH_DB_PLZ_WAIT, db.InstanceName);
                Refresh();

                bool bResult = false;
                for (int i = 0; i < db.saPassword.Count; i++)
                {
                    StreamWriter sw1 = new StreamWriter(db.DatabaseName + "_AttachDB.wql", false, System.Text.Encoding.GetEncoding(437));
                    sw1.WriteLine("[Connection]");
                    if (db.InstanceName == DB_LOCAL)
                    {
                        if (db.nVersion == 8)
                            sw1.WriteLine("server=" + DB_LOCAL);
                        else
                            sw1.WriteLine("server=" + System.Environment.MachineName);
                    }
                    else
                    {
                        if (Program.SqlInstance.Length > 0)
                            sw1.WriteLine("server=" + db.InstanceName);
                        else
                            sw1.WriteLine("server=" + DB_LOCAL + "\\" + db.InstanceName);
                    }
                    sw1.WriteLine("database=master");
                    sw1.WriteLine("logon=" + db.saLogin);
                    sw1.WriteLine("password=" + db.saPassword[i]);
                    sw1.WriteLine("integrated=" + db.saIntegratedSecurity);
                    sw1.WriteLine("silent=yes");
                    sw1.WriteLine("timestamp=no");
                    sw1.WriteLine("");
                    sw1.WriteLine("[Output]");
                    sw1.WriteLine("File=" + db.DatabaseName + "_AttachDB.log");
                    sw1.WriteLine("");
                    sw1.WriteLine("[begin script]");
                    sw1.WriteLine("use [MASTER]");
                    sw1.WriteLine("if NOT Exists ( select * from dbo.sysdatabases where name = N'" + SqlEscape(db.DatabaseName) + "')");
                    sw1.WriteLine("BEGIN");
                    sw1.WriteLine("exec sp_attach_db '" + SqlEscape(db.DatabaseName) + "','" + SqlEscape(db.MdfFile) + "','" + SqlEscape(db.LdfFile) + "'");
                    sw1.WriteLine("END");
                    sw1.WriteLine("GO");
                    sw1.WriteLine("exec sp_databases");
                    sw1.WriteLine("GO");
                    sw1.WriteLine("[end script]");
                    sw1.WriteLine("");
                    sw1.Flush();
                    sw1.Close();

                    // Execute script to get database name
                    ExecuteFile(WT_SQL_TOOLS_EXE, db.DatabaseName + "_AttachDB.wql");

                    bResult = FindInFile(db.DatabaseName + "_AttachDB.log", "DATABASE_NAME|", db.DatabaseName + '|');
                    if (bResult)
                        break;
                }
                return bResult;
            }
            catch (Exception e)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in AttachDatabase: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return false;
            }
        }

        private bool RunSpHelpDb(ref PelmeviaDBInfo db, string sDatabaseName)
        {
            try
            {
                lblInstruction.Text += string.Format(WtLanguageStrings.MSG_RUN_SP_HELP_PLZ_WAIT, db.InstanceName);
                Refresh();

                bool bResult = false;
                // look for sa login
                for (int i = 0; i < db.saPassword.Count; i++)
                {
                    StreamWriter sw1 = new StreamWriter(DB_SCRIPT_WQL_SP_HELP, false, System.Text.Encoding.GetEncoding(437));
                    sw1.WriteLine("[Connection]");
                    if (db.InstanceName == DB_LOCAL)
                    {
                        if (db.nVersion == 8)
                            sw1.WriteLine("server=" + DB_LOCAL);
                        else
                            sw1.WriteLine("server=" + System.Environment.MachineName);
                    }
                    else
                    {
                        if (Program.SqlInstance.Length > 0)
                            sw1.WriteLine("server=" + db.InstanceName);
                        else
                            sw1.WriteLine("server=" + DB_LOCAL + "\\" + db.InstanceName);
                    }
                    sw1.WriteLine("database=master");
                    sw1.WriteLine("logon=" + db.saLogin);
                    sw1.WriteLine("password=" + db.saPassword[i]);
                    sw1.WriteLine("integrated=" + db.saIntegratedSecurity);
                    sw1.WriteLine("silent=yes");
                    sw1.WriteLine("timestamp=no");
                    sw1.WriteLine("");
                    sw1.WriteLine("[Output]");
                    sw1.WriteLine("File=" + DB_SCRIPT_LOG_SP_HELP);
                    sw1.WriteLine("");
                    sw1.WriteLine("[begin script]");
                    sw1.WriteLine("use [MASTER]");
                    sw1.WriteLine("sp_helpdb  N'" + SqlEscape(sDatabaseName) + "'");
                    sw1.WriteLine("GO");
                    sw1.WriteLine("[end script]");
                    sw1.WriteLine("");
                    sw1.Flush();
                    sw1.Close();

                    // Execute script to get database name
                    ExecuteFile(WT_SQL_TOOLS_EXE, DB_SCRIPT_WQL_SP_HELP);

                    bResult = ( FindInFile(DB_SCRIPT_LOG_SP_HELP, "Execute:", "Converting database '" + db.DatabaseName) &&
                                FindInFile(DB_SCRIPT_LOG_SP_HELP, "Execute:", "running the upgrade step from version") );
                    if (bResult)
                        break;
                }

                return bResult;
            }
            catch (Exception e)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in RunSpHelpDb: \n" + e.ToString());
                m_lstErrors.Add(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Ends the wizard: Next is disabled, Cancel becomes Finish, the form stays on top, and the
        /// result file gets OK or ERROR. Errors are numbered in the panel, for example '1. first'
        /// and then '2. second' on the next line, and the instruction text switches to the error or
        /// success message. A failure writing the result file is itself added to the list before
        /// the list is shown.
        /// </summary>
        private void DisplayFinalScreen()
        {
            this.SuspendLayout();
            btnNext.Enabled = false;
            btnCancel.Text = WtLanguageStrings.BTN_FINISH;

            this.TopMost = true;
            try
            {
                System.IO.StreamWriter logFile = new System.IO.StreamWriter(DB_SCRIPT_TXT_RUN_RESULT, false, System.Text.Encoding.GetEncoding(437));
                if (m_lstErrors.Count == 0)
                    logFile.WriteLine("OK");
                else
                    logFile.WriteLine("ERROR");
                logFile.Flush();
                logFile.Close();
            }
            catch (Exception ex)
            {
                PelmeviaLogger.Log(WtLogLevel.ERROR, "Error in DisplayFinalScreen: \n" + ex.ToString());
                m_lstErrors.Add(ex.Message);
            }

            if (m_lstErrors.Count > 0)
            {
                panelErrors.Visible = true;
                panelErrors.Left = this.lblInstruction.Left;
                panelErrors.Width = this.ClientSize.Width - panelErrors.Left - 20;
                rtbErrors.Width = panelErrors.Width - 5;
                rtbErrors.Text = "";
                for (int i = 0; i < m_lstErrors.Count; i++)
                {
                    if (i == 0)
                        this.rtbErrors.Text = (i + 1).ToString() + ". " + m_lstErrors[i].ToString();
                    else
                        this.rtbErrors.Text = this.rtbErrors.Text + "\n" + (i + 1).ToString() + ". " + m_lstErrors[i].ToString();
                }

                this.lblInstruction.Text = WtLanguageStrings.LABEL_FINISH_ERROR;
            }
            else
                this.lblInstruction.Text = WtLanguageStrings.LABEL_FINISH_OK;


            this.ResumeLayout();
        }
        #endregion

        #region Screen Helpers

        /// <summary>
        /// Hides every panel placed directly on the form, here the error panel, and moves it to y =
        /// 128 while keeping its x. It then enables both buttons again.
        /// </summary>
        private void ResetPanelButtonStates()
        {
            // Hide all panels
            foreach (Control c in this.Controls)
            {
                if (c is Panel)
                {
                    c.Visible = false;
                    c.Location = new System.Drawing.Point(c.Location.X, 128);
                }
            }

            btnNext.Enabled = true;
            btnCancel.Enabled = true;
        }


        /// <summary>
        /// Applies the localised texts and background, replacing the designer texts; it must run
        /// before any status text is appended.
        /// </summary>
        private void LoadImagesStrings()
        {
            this.BackgroundImage = WtImages.Background;

            lblInstruction.Text = WtLanguageStrings.LABEL_WELCOME;
            tsmiTools.Text = WtLanguageStrings.MENU_TOOLS;
            tsmiGenerateNewScripts.Text = WtLanguageStrings.MENU_TOOLS_GENERATE_NEW_SCRIPTS;
            tsmiGenerateUpgradeScripts.Text = WtLanguageStrings.MENU_TOOLS_GENERATE_UPGRADE_SCRIPTS;
            btnCancel.Text = WtLanguageStrings.BTN_CANCEL;
            btnNext.Text = WtLanguageStrings.BTN_NEXT;
        }

        /// <summary>
        /// Doubles single quotes so that values fit inside T-SQL string literals; null is returned
        /// as null. Example: O'Brien becomes O''Brien.
        /// </summary>
        private static string SqlEscape(string s)
        {
            return s == null ? s : s.Replace("'", "''");
        }

        /// <summary>
        /// Copies a text file to sDestinationFile with every case-insensitive match of sSearchText
        /// replaced. sSearchText is used as a regular-expression pattern; the default product names
        /// passed here contain only letters. The destination is overwritten if it exists.
        /// </summary>
        private void FileSearchAndReplace(string sSourceFile, string sSearchText, string sReplaceText, string sDestinationFile)
        {
            System.IO.StreamReader reader = new System.IO.StreamReader(sSourceFile);

            string text = reader.ReadToEnd();
            reader.Close();

            text = Regex.Replace(text, sSearchText, sReplaceText, RegexOptions.IgnoreCase);

            System.IO.StreamWriter writer = new System.IO.StreamWriter(sDestinationFile);
            writer.Write(text);
            writer.Close();
        }

        /// <summary>
        /// Exit code 2 when closing on the welcome step, 0 at the final step and 1 anywhere else.
        /// The final step is reached on errors too, so exit code 0 does not mean success; the
        /// result file carries OK or ERROR.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_nCurrentStep == INITIAL_STEP)
                Environment.ExitCode = 2;
            else if (m_nCurrentStep == FINAL_STEP)
                Environment.ExitCode = 0;
            else
                Environment.ExitCode = 1;
        }

        /// <summary>
        /// Exports the install or upgrade scripts to a chosen folder instead of running them.
        /// Existing .sql files there are deleted and the scripts are copied with the database name
        /// replaced. Each listed script is then renamed with its run position and '_New_' or
        /// '_Upgrade_', the trial script comes next, and asset products get a configuration script
        /// last. The form closes when this finishes or fails; cancelling the folder dialog returns
        /// without closing.
        /// </summary>
        private void GenerateScripts(bool bInstallNewScripts)
        {
            bool bSuccess = false;
            string p = "";
            try
            {
                FolderBrowserDialog dlg = new FolderBrowserDialog();
                dlg.Description = "Select a folder for the generated script files:";
                
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    p = dlg.SelectedPath;
                else
                    return;
                
                if (string.IsNullOrEmpty(p))
                    return;

                // Clean up the local directory
                DirectoryInfo di = new DirectoryInfo(p);
                foreach (FileInfo fi in di.GetFiles("*.sql"))
                {
                    if (fi.Exists)
                    {
                        fi.IsReadOnly = false;
                        fi.Delete();
                    }
                }

                if (bInstallNewScripts)
                    di = new DirectoryInfo(Environment.CurrentDirectory + "\\InstallNew");
                else
                    di = new DirectoryInfo(Environment.CurrentDirectory + "\\Upgrade");
                // Copies every .sql file in the source folder, including ones that are not in the
                // current list; those keep their original names.
                foreach (FileInfo fi in di.GetFiles("*.sql"))
                {
                    string fileName = p + "\\" + fi.Name;
                    this.FileSearchAndReplace(fi.FullName, this.GetDatabaseNameForProduct(), m_DB_To.DatabaseName, fileName);
                }

                if (Program.TrialDbScript.Length > 0)
                {
                    if (!Program.TrialDbScript.EndsWith(".sql"))
                        Program.TrialDbScript += ".sql";
                    di = new DirectoryInfo(Environment.CurrentDirectory + "\\Trial");
                    foreach (FileInfo fi in di.GetFiles(Program.TrialDbScript))
                    {
                        string fileName = p + "\\" + fi.Name;
                        FileSearchAndReplace(fi.FullName, GetDatabaseNameForProduct(), m_DB_To.DatabaseName, fileName);
                    }

                }

                int nFile = 0;
                if (bInstallNewScripts)
                {
                    // Renames listed scripts to their run position. Example: the inventory install
                    // list gives '1_New_CreateDatabase.sql' through
                    // '10_New_CreatePelmeviaAccounts.sql'. A listed script missing from the folder
                    // is skipped but still uses up its number.
                    for (int i = 0; i <= (m_sDB_INSTALL_SCRIPTS.GetUpperBound(0)); i++)
                    {
                        nFile = i + 1;
                        FileInfo fi = new FileInfo(Path.Combine(p,m_sDB_INSTALL_SCRIPTS[i]));
                        if (fi.Exists == true)
                        {
                            fi.MoveTo(Path.Combine(p, nFile.ToString() + "_New_" + m_sDB_INSTALL_SCRIPTS[i] ));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i <= (m_sDB_ACTION_UPGRADE_SCRIPTS.GetUpperBound(0)); i++)
                    {
                        nFile = i + 1;
                        FileInfo fi = new FileInfo(Path.Combine(p, m_sDB_ACTION_UPGRADE_SCRIPTS[i]));
                        if (fi.Exists == true)
                        {                        
                            fi.MoveTo(Path.Combine(p, nFile.ToString() + "_Upgrade_" + m_sDB_ACTION_UPGRADE_SCRIPTS[i] ));
                        }
                    }
                }

                string sNewOrUpgrade = "";
                if (bInstallNewScripts)
                    sNewOrUpgrade = "_New_";
                else
                    sNewOrUpgrade = "_Upgrade_";

                // The trial script takes the next number after the list, and the configuration
                // script the number after that.
                if (Program.TrialDbScript.Length > 0)
                {
                    if (!Program.TrialDbScript.EndsWith(".sql"))
                        Program.TrialDbScript += ".sql";
                    nFile++;
                    FileInfo fi = new FileInfo(Path.Combine(p, Program.TrialDbScript));
                    if (fi.Exists == true)
                    {
                        fi.MoveTo(Path.Combine(p, nFile.ToString() + sNewOrUpgrade + Program.TrialDbScript));
                    }
                }

                switch (m_Product)
                {
                    case Products.MOBILEASSET:
                    case Products.NESTASSET:
                    case Products.ASSETWEB:
                    case Products.MOBILEASSET7:
                    case Products.MOBILEASSET7EDU:
                        nFile++;
                        // The configuration script is written without [begin script] markers and
                        // starts with 'use [master]', so it runs as plain T-SQL.
                        StreamWriter sw = new StreamWriter(Path.Combine(p, nFile.ToString() + sNewOrUpgrade + DB_SCRIPT_SQL_WASPCONFIG_UPDATE), false, System.Text.Encoding.GetEncoding(437));
                        CreateOrUpdatePelmeviaConfig(sw, false);
                        sw.Flush();
                        sw.Close();
                        break;
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, WtLanguageStrings.TITLE_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (bSuccess)
            {
                string s = "";
                if (bInstallNewScripts)
                    s = tsmiGenerateNewScripts.Text.Replace("&", "");
                else
                    s = tsmiGenerateUpgradeScripts.Text.Replace("&", "");

                MessageBox.Show(string.Format(WtLanguageStrings.MSG_SCRIPTS_GENERATED_OK, p), s, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            Close();
        }

        #endregion

        /// <summary>
        /// Tools menu entries. Each one exports scripts and then closes the wizard.
        /// </summary>
        private void tsmiGenerateNewScripts_Click(object sender, EventArgs e)
        {
            GenerateScripts(true);
        }

        private void tsmiGenerateUpgradeScripts_Click(object sender, EventArgs e)
        {
            GenerateScripts(false);
        }
    }
}
