namespace Pelmevia.Resources {
    using System;
    using System.Windows.Forms;

    public class WtResourceMapper {
	    public delegate String MapKey(String sLabel);
	    public WtResourceMapper.MapKey m_RemapString;
	    public WtResourceMapper.MapKey m_StringReplacer;
	
	    public string DefaultMap(String sLabel) {
		    return "";
	    }
	
	    public string DefaultStringReplacer(String sRes) {
		    return sRes;
	    }
	
	    public WtResourceMapper() {
		    m_RemapString = DefaultMap;
		    m_StringReplacer = DefaultStringReplacer;
	    }

public string GetString(string str) {
    string sRet = "";
    string sKey = "";
    try {
        sKey = m_RemapString(str);
        if (sKey == "") {
            sKey = str;
        }
    }
    catch (Exception) {
        sKey = str;
    }
    finally {
        sRet = WtResourceInternal.rmResx.GetString(sKey);
        sRet = m_StringReplacer(sRet);
    }

    return sRet;
}
public object GetObject(string sKey) {
    return WtResourceInternal.rmResx.GetObject(sKey);
}
    }
}
