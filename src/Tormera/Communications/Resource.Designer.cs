namespace Tormera.Communications {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resource() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tormera.Communications.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A channel must be assigned to the device..
        /// </summary>
        internal static string ChannelMustBeAssigned {
            get {
                return ResourceManager.GetString("ChannelMustBeAssigned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A {0} channel cannot be used for a {1} device..
        /// </summary>
        internal static string ChannelNotSupported {
            get {
                return ResourceManager.GetString("ChannelNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IdentificationCategory.
        /// </summary>
        internal static string IdentificationCategory {
            get {
                return ResourceManager.GetString("IdentificationCategory", resourceCulture);
            }
        }
    }
}
