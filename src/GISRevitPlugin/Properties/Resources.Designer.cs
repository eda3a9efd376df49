namespace GISRevitPlugin.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("GISRevitPlugin.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static global::System.Drawing.Bitmap PRJ16 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("PRJ16", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap PRJ32 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("PRJ32", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap SHP16 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("SHP16", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap SHP32 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("SHP32", resourceCulture)));
            }
        }
    }
}
