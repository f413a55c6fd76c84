namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the images and the cursor the tool controls use.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.UI.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap DashedArcIcon {
            get {
                object obj = ResourceManager.GetObject("DashedArcIcon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DashedLineIcon {
            get {
                object obj = ResourceManager.GetObject("DashedLineIcon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   The pick cursor (a .cur file).
        /// </summary>
        internal static byte[] editpick {
            get {
                object obj = ResourceManager.GetObject("editpick", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
