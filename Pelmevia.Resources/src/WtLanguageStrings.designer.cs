namespace Pelmevia.Resources {
    using System;
    using System.Windows.Forms;
    
    public class WtLanguageStrings {
	    private static String m_ProductName = "";
	    public static string ProductName {
		    get {
			    return m_ProductName;
		    }
		    set {
			    m_ProductName = value;
		    }
	    }

        /// <summary>
        ///   Looks up a localized string. Similar to GetString (sKey).
        /// </summary>
        public static string GetString(string sKey) {
            string sRet = WtResourceInternal.m_sNullResources;

            if (WtResourceBase.rmRes != null) {
                // server from resource dll
                try {
                    sRet = (string)WtResourceBase.rmRes.GetObject(sKey);
                    sRet = WtResourceBase.OnStringReplacer(sRet);
                }
                catch {
                    return "** GetString failed to find " + sKey;
                }
            }
            return sRet;
        }

	    public static string TITLE_INSTALLER {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("TITLE_INSTALLER").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
        
        public static string TITLE_WARNING {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("TITLE_WARNING").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string TITLE_SERVER_LOGIN {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("TITLE_SERVER_LOGIN").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
        public static string BTN_BACK {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("BTN_BACK").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string BTN_NEXT {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("BTN_NEXT").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string BTN_CANCEL {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("BTN_CANCEL").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string BTN_FINISH {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("BTN_FINISH").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string BTN_BROWSE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("BTN_BROWSE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string BTN_OK {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("BTN_OK").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string BTN_YES {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("BTN_YES").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string BTN_NO {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("BTN_NO").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string BTN_INSTALL_NEW {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("BTN_INSTALL_NEW").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string BTN_MIGRATE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("BTN_MIGRATE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string LABEL_WELCOME {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_WELCOME").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string LABEL_SELECT_MDF {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_SELECT_MDF").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string LABEL_PROVIDE_DB_LOGIN_NEW {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_PROVIDE_DB_LOGIN_NEW").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string LABEL_GROUP_DB_INFO {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_GROUP_DB_INFO").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string LABEL_DB_INSTANCE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_DB_INSTANCE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string LABEL_DB_LOGIN {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_DB_LOGIN").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string LABEL_DB_PSWD {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_DB_PSWD").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string LABEL_DB_SECURITY {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_DB_SECURITY").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string LABEL_DEST_INSTANCE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_DEST_INSTANCE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string LABEL_SOURCE_INSTANCE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_SOURCE_INSTANCE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string LABEL_FINISH_DB_UP_TO_DATE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_FINISH_DB_UP_TO_DATE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string LABEL_FINISH_OK {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_FINISH_OK").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string LABEL_FINISH_ERROR {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_FINISH_ERROR").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string MENU_TOOLS {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MENU_TOOLS").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string MENU_TOOLS_GENERATE_NEW_SCRIPTS {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MENU_TOOLS_GENERATE_NEW_SCRIPTS").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string MENU_TOOLS_GENERATE_UPGRADE_SCRIPTS {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MENU_TOOLS_GENERATE_UPGRADE_SCRIPTS").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string MSG_SCRIPTS_GENERATED_OK {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_SCRIPTS_GENERATED_OK").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string MSG_CONFIRM_FORM_CLOSE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_CONFIRM_FORM_CLOSE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string MSG_ASK_MIGRATE_OR_NEW_FOUND_NEITHER {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_ASK_MIGRATE_OR_NEW_FOUND_NEITHER").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string MSG_ASK_MIGRATE_OR_NEW_FOR_ENTERPRISE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_ASK_MIGRATE_OR_NEW_FOR_ENTERPRISE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }


	    public static string MSG_LOOKING_FOR_DB_PLZ_WAIT {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_LOOKING_FOR_DB_PLZ_WAIT").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string MSG_TEST_DB_CONNECTION_PLZ_WAIT {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_TEST_DB_CONNECTION_PLZ_WAIT").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string MSG_GET_DB_VERSION_PLZ_WAIT {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_GET_DB_VERSION_PLZ_WAIT").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string MSG_NEW_DB_PLZ_WAIT {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_NEW_DB_PLZ_WAIT").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string MSG_UPG_DB_PLZ_WAIT {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_UPG_DB_PLZ_WAIT").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string MSG_BACKUP_DB_PLZ_WAIT {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_BACKUP_DB_PLZ_WAIT").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string MSG_DETACH_DB_PLZ_WAIT {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_DETACH_DB_PLZ_WAIT").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string MSG_ATTACH_DB_PLZ_WAIT {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_ATTACH_DB_PLZ_WAIT").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string MSG_CHECK_ACCESS_CODE_PLZ_WAIT {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_CHECK_ACCESS_CODE_PLZ_WAIT").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string MSG_ASK_BACKUP_PATH {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_ASK_BACKUP_PATH").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string MSG_RUN_SP_HELP_PLZ_WAIT {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MSG_RUN_SP_HELP_PLZ_WAIT").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string MG_ASK_BACKSLASH_IN_SERVER_INSTANCE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("MG_ASK_BACKSLASH_IN_SERVER_INSTANCE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string ERROR_MUST_PASS_IN_PRODUCT_NAME_AS_PARAMETER {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_MUST_PASS_IN_PRODUCT_NAME_AS_PARAMETER").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string ERROR_FAILED_TO_LOCATE_WASPDBEXPRESS {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_FAILED_TO_LOCATE_WASPDBEXPRESS").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string ERROR_FAILED_TO_BACK_UP_DATABASE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_FAILED_TO_BACK_UP_DATABASE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string ERROR_FAILED_TO_LOGIN_TO_DATABASE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_FAILED_TO_LOGIN_TO_DATABASE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string ERROR_USER_CANCELLATION {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_USER_CANCELLATION").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string ERROR_FILE_NOT_FOUND {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_FILE_NOT_FOUND").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string ERROR_FAILED_TO_ATTACH_DATABASE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_FAILED_TO_ATTACH_DATABASE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string ERROR_FAILED_TO_DETACH_DATABASE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_FAILED_TO_DETACH_DATABASE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string ERROR_FAILED_TO_GET_MDF_LDF_INFO {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_FAILED_TO_GET_MDF_LDF_INFO").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string ERROR_FAILED_TO_FIND_DB_ON_INSTANCE {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_FAILED_TO_FIND_DB_ON_INSTANCE").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string ERROR_NO_RIGHT_IN_SQL_DIR {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_NO_RIGHT_IN_SQL_DIR").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string ERROR_FAILED_TO_FIND_BOTH_INSTANCES {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_FAILED_TO_FIND_BOTH_INSTANCES").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string ERROR_FAILED_TO_LOCATE_OLD_DATABASE_MDF {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_FAILED_TO_LOCATE_OLD_DATABASE_MDF").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

	    public static string ERROR_NO_VALID_PASSWORD {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_NO_VALID_PASSWORD").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string TITLE_ASK_PASSWORD {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("TITLE_ASK_PASSWORD").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string INSTRUCTION_ENTER_PASSWORD {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("INSTRUCTION_ENTER_PASSWORD").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string LABEL_PASSWORD {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_PASSWORD").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string LABEL_PASSWORD_CONFIRM {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("LABEL_PASSWORD_CONFIRM").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string ERROR_ASK_PASSWORD_NO_EMPTY_PSWD {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_ASK_PASSWORD_NO_EMPTY_PSWD").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string TITLE_ERROR {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("TITLE_ERROR").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }
	    public static string ERROR_ASK_PASSWORD_INCONSISTENT_ENTRY {
		    get {
			    return (WtResourceBase.rmRes != null) ? WtResourceBase.rmRes.GetString("ERROR_ASK_PASSWORD_INCONSISTENT_ENTRY").Replace("\\n", "\n"): WtResourceInternal.m_sNullResources;
		    }
	    }

    }
}
