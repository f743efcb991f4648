namespace Pelmevia.Resources {
    public class WtResourceBase : WtResourceInternal {
	    public static WtResourceMapper rmRes = new WtResourceMapper();
	
	    public static void OnMapKey(WtResourceMapper.MapKey fnHandler) {
		    rmRes.m_RemapString = fnHandler;
	    }
	
	    public static WtResourceMapper.MapKey OnStringReplacer {
		    get {
			    return rmRes.m_StringReplacer;
		    }
		    set {
			    rmRes.m_StringReplacer = value;
		    }
	    }
    }
}
