namespace Tormera.Devices.DataCollection.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tormera.Devices.DataCollection.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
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
        
        /// <summary>
        ///   Looks up a localized string similar to Delete operation completed; {0} file(s) deleted..
        /// </summary>
        internal static string AdrDeleteFileTask_DeleteOperationCompleted {
            get {
                return ResourceManager.GetString("AdrDeleteFileTask_DeleteOperationCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete operation cancelled; {0} of {1} file(s) deleted..
        /// </summary>
        internal static string DeleteOperationCancelled {
            get {
                return ResourceManager.GetString("DeleteOperationCancelled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleted file {0}..
        /// </summary>
        internal static string DeletedFile {
            get {
                return ResourceManager.GetString("DeletedFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleting file {0}.
        /// </summary>
        internal static string DeletingFile {
            get {
                return ResourceManager.GetString("DeletingFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No response from the device..
        /// </summary>
        internal static string NoResponseFromDevice {
            get {
                return ResourceManager.GetString("NoResponseFromDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ALTER TABLE Devices DROP COLUMN LastUpdate;.
        /// </summary>
        internal static string RemoveLegacyColumns {
            get {
                return ResourceManager.GetString("RemoveLegacyColumns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to delete file {0}..
        /// </summary>
        internal static string UnableToDelete {
            get {
                return ResourceManager.GetString("UnableToDelete", resourceCulture);
            }
        }
    }
}
