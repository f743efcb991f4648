namespace Pelmevia.Resources {
    using System;
    using System.Drawing;
    
    public class WtImages {
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Image.
        /// </summary>
        public static System.Drawing.Image Background {
            get {
                System.Drawing.Image iRet = WtResourceInternal.m_iDefault;
                if(WtResourceBase.rmRes != null) {
                    try {
                        iRet = (System.Drawing.Image)WtResourceBase.rmRes.GetObject("Background");
                        if(iRet == null) {
                            iRet = WtResourceInternal.m_iDefault;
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
