using System.CodeDom.Compiler;
using System.Reflection;
using System.Resources;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace CyraVan.Properties {
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "14.0.0.0")]
    [DebuggerNonUserCode()]
    [CompilerGenerated()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal Resources() {
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CyraVan.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static byte[] idhtml {
            get {
                object obj = ResourceManager.GetObject("idhtml", resourceCulture);
                return ((byte[]  )(obj));
            }
        }
        internal static byte[] mbox_msg_icon {
            get {
                object obj = ResourceManager.GetObject("mbox_msg_icon", resourceCulture);
                return ((byte[]  )(obj));
            }
        }
        internal static string error_WebServiceClient_Msg {
            get {
                return ResourceManager.GetString("error_WebServiceClient_Msg", resourceCulture);
            }
        }
        internal static string error_BabLoginOrPassword {
            get {
                return ResourceManager.GetString("error_BabLoginOrPassword", resourceCulture);
            }
        }
        internal static string error_ActiveUserCountExceeded {
            get {
                return ResourceManager.GetString("error_ActiveUserCountExceeded", resourceCulture);
            }
        }
        internal static string letterWasDelted {
            get {
                return ResourceManager.GetString("letterWasDelted", resourceCulture);
            }
        }
        internal static string letterActionsTitle {
            get {
                return ResourceManager.GetString("letterActionsTitle", resourceCulture);
            }
        }
        internal static string error_WebServiceClient_OldVersion {
            get {
                return ResourceManager.GetString("error_WebServiceClient_OldVersion", resourceCulture);
            }
        }
        internal static string Open_url_is_failed {
            get {
                return ResourceManager.GetString("Open_url_is_failed", resourceCulture);
            }
        }
    }
}
