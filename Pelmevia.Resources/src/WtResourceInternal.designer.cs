namespace Pelmevia.Resources {
    using System;
    using System.Drawing;
    using System.Reflection;
    using System.Resources;
    using System.Windows.Forms;
    
    public class WtResourceInternal {
	    public static string m_sNullResources = "** Language strings not initialized";
	    public static ResourceManager rmResx = new ResourceManager("PelmeviaDbInstallerResources.PelmeviaResources", typeof(WtLanguageStrings).Assembly);

	    public static System.Drawing.Image m_iDefault = null;
	    public static System.Drawing.Icon m_iconDefault = null;

	    public static bool InitializeResources() {
		    rmResx = new System.Resources.ResourceManager("PelmeviaDbInstallerResources.PelmeviaResources", typeof(WtLanguageStrings).Assembly);
		    CreateDefault();
		    WtIcons.LoadIcons();
		    return true;
	    }
	
	    private static void CreateDefault() {
		    Bitmap b = new Bitmap(16,16);
		    int top = 0;
		    int ibottom = 15;
		    for (int x = 0; x < 16; x++) {
			    b.SetPixel(x, top++, Color.Red );
			    b.SetPixel(x, (ibottom-- ), Color.Red);
		    }
		    IntPtr ibit = b.GetHbitmap();
		    m_iDefault = System.Drawing.Image.FromHbitmap(ibit);
		    m_iconDefault = System.Drawing.Icon.FromHandle(b.GetHicon());
	    }
    }
}
