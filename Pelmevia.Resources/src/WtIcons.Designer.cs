namespace Pelmevia.Resources {
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    
    public class WtIcons {
        /// <summary>
        /// icon of the application
        /// </summary>
        public static System.Windows.Forms.ImageList WtIconList = new System.Windows.Forms.ImageList();

        public enum WtIconEnum : int {
            App,
        }

        public static void LoadIcons() {
            WtIconList.Images.Add((System.Drawing.Icon)WtResourceBase.rmRes.GetObject("App"));
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon.
        /// </summary>
        public static System.Drawing.Icon App {
            get {
                Icon iRet = WtResourceInternal.m_iconDefault;
                if(WtResourceBase.rmRes != null) {
                    try {
                        iRet = (System.Drawing.Icon)WtResourceBase.rmRes.GetObject("App");
                        if(iRet == null) {
                            iRet = WtResourceInternal.m_iconDefault;
                        }
                    } catch(Exception) {
                        ;
                    }
                }
                return iRet;
            }
        }
    }
}
