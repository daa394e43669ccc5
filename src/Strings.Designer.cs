namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3 {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.DataSourcesProviderApplicationV3.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unable to find application with GUID &apos;{0}&apos; entspricht.
        /// </summary>
        public static string ApplicationNotFoundError {
            get {
                return ResourceManager.GetString("ApplicationNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No path to application set entspricht.
        /// </summary>
        public static string ApplicationPathNotSetError {
            get {
                return ResourceManager.GetString("ApplicationPathNotSetError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Triggered by the assignment of auto-comm-settings.
        /// </summary>
        public static string AutoCommSettingsChanged {
            get {
                return ResourceManager.GetString("AutoCommSettingsChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select project file entspricht.
        /// </summary>
        public static string ChooseProjectFile_Name {
            get {
                return ResourceManager.GetString("ChooseProjectFile_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die current project entspricht.
        /// </summary>
        public static string CurrentProject {
            get {
                return ResourceManager.GetString("CurrentProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The datasource object provided cannot be updated by this implementation (like a directly modified parameter map object) entspricht.
        /// </summary>
        public static string DatasourceObjectCannotBeUpdated_Error {
            get {
                return ResourceManager.GetString("DatasourceObjectCannotBeUpdated_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Notification for data source change: {0} entspricht.
        /// </summary>
        public static string DataSourceUpdateNotificationPattern {
            get {
                return ResourceManager.GetString("DataSourceUpdateNotificationPattern", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Communication data set must be direct child of an address device des Typs Address oder Address container entspricht.
        /// </summary>
        public static string DirectChildOfAddress {
            get {
                return ResourceManager.GetString("DirectChildOfAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Communication data set must be direct child of a PLC type device entspricht.
        /// </summary>
        public static string DirectChildOfPlc {
            get {
                return ResourceManager.GetString("DirectChildOfPlc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Communication data set must be direct child of a PLC or address device des Typs Address oder Address container entspricht.
        /// </summary>
        public static string DirectChildOfPlcOrAddress {
            get {
                return ResourceManager.GetString("DirectChildOfPlcOrAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Variable &apos;{0}&apos; cannot be of this type because of the pragma entspricht.
        /// </summary>
        public static string ErrorCodes_VariableTypeNotCorrect {
            get {
                return ResourceManager.GetString("ErrorCodes_VariableTypeNotCorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No address variable specified / calculated, check pragma &apos;{0}&apos; entspricht.
        /// </summary>
        public static string ErrorMissingDynVariableAddress {
            get {
                return ResourceManager.GetString("ErrorMissingDynVariableAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Found matching entspricht.
        /// </summary>
        public static string ExactlyFoundDevice {
            get {
                return ResourceManager.GetString("ExactlyFoundDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Update data sources was aborted because of exception occured while updating data source {0}. Reason: {1} entspricht.
        /// </summary>
        public static string ExceptionWhileUpdating {
            get {
                return ResourceManager.GetString("ExceptionWhileUpdating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Found different, using first selection entspricht.
        /// </summary>
        public static string FirstFoundDevice {
            get {
                return ResourceManager.GetString("FirstFoundDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die INT value requested, please check the pragma entspricht.
        /// </summary>
        public static string IntValueRequested {
            get {
                return ResourceManager.GetString("IntValueRequested", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die line must be inserted by datasources addon entspricht.
        /// </summary>
        public static string LibResolutionByDataSourcesAppV3 {
            get {
                return ResourceManager.GetString("LibResolutionByDataSourcesAppV3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No collected address info available.	Make sure the pragma &apos;{0}&apos; is inside the source entspricht.
        /// </summary>
        public static string NoAddressInfoError {
            get {
                return ResourceManager.GetString("NoAddressInfoError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No collected compile info available.	Build needed. entspricht.
        /// </summary>
        public static string NoCompileInfoError {
            get {
                return ResourceManager.GetString("NoCompileInfoError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No path to application set at other project &apos;{0}&apos; entspricht.
        /// </summary>
        public static string OtherApplicationNotPathSetError {
            get {
                return ResourceManager.GetString("OtherApplicationNotPathSetError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die other project entspricht.
        /// </summary>
        public static string OtherProject {
            get {
                return ResourceManager.GetString("OtherProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Project file  &apos;{0}&apos; does not exist. entspricht.
        /// </summary>
        public static string ProjectFileNotFoundError {
            get {
                return ResourceManager.GetString("ProjectFileNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ELREVIA projects (*.project)|*.project entspricht.
        /// </summary>
        public static string ProjectFilter {
            get {
                return ResourceManager.GetString("ProjectFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Build has to be done, because data of source application with guid &apos;{0}&apos; in project &apos;{1}&apos; has been changed. entspricht.
        /// </summary>
        public static string SourceAppRecompiled {
            get {
                return ResourceManager.GetString("SourceAppRecompiled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die TCP connections are not supported yet entspricht.
        /// </summary>
        public static string TCPConnectionNotYetImplemented {
            get {
                return ResourceManager.GetString("TCPConnectionNotYetImplemented", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Undetermined entspricht.
        /// </summary>
        public static string Undetermined {
            get {
                return ResourceManager.GetString("Undetermined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Updating data sources...This operation can be cancelled in case of problems entspricht.
        /// </summary>
        public static string UpdatingDatasources {
            get {
                return ResourceManager.GetString("UpdatingDatasources", resourceCulture);
            }
        }
    }
}
