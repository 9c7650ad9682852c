#pragma warning disable 1591

namespace Quest.MaintenancePlan.PL.Utils.Resources {
    /// <summary>
    ///   Provides access to resource strings.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ProjectStringsLog {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ProjectStringsLog() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Quest.MaintenancePlan.PL.Utils.Resources.ProjectStringsLog", typeof(ProjectStringsLog).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AddressBookNoItemsSelected {
            get {
                return ResourceManager.GetString("AddressBookNoItemsSelected", resourceCulture);
            }
        }
        
        internal static string AddressBookSuccess {
            get {
                return ResourceManager.GetString("AddressBookSuccess", resourceCulture);
            }
        }
        
        internal static string AddressBookUnit {
            get {
                return ResourceManager.GetString("AddressBookUnit", resourceCulture);
            }
        }
        
        internal static string errAddressbookWasNotSuccessfullyInvokedOrWasCanceled {
            get {
                return ResourceManager.GetString("errAddressbookWasNotSuccessfullyInvokedOrWasCanceled", resourceCulture);
            }
        }
        
        internal static string errCannotGetMAPIInitialize {
            get {
                return ResourceManager.GetString("errCannotGetMAPIInitialize", resourceCulture);
            }
        }
        
        internal static string errCannotLoadMapi32Dll {
            get {
                return ResourceManager.GetString("errCannotLoadMapi32Dll", resourceCulture);
            }
        }
        
        internal static string errCannotLoadMAPIFreeBuffer {
            get {
                return ResourceManager.GetString("errCannotLoadMAPIFreeBuffer", resourceCulture);
            }
        }
        
        internal static string errLogonIsNotSuccessful {
            get {
                return ResourceManager.GetString("errLogonIsNotSuccessful", resourceCulture);
            }
        }
        
        internal static string errMAPILogonExPointerIsNull {
            get {
                return ResourceManager.GetString("errMAPILogonExPointerIsNull", resourceCulture);
            }
        }
        
        internal static string errNo {
            get {
                return ResourceManager.GetString("errNo", resourceCulture);
            }
        }
        
        internal static string ErrorInputIntToString {
            get {
                return ResourceManager.GetString("ErrorInputIntToString", resourceCulture);
            }
        }
        
        internal static string errSessionIsNull {
            get {
                return ResourceManager.GetString("errSessionIsNull", resourceCulture);
            }
        }
        
        internal static string errUnknownAddressBookError {
            get {
                return ResourceManager.GetString("errUnknownAddressBookError", resourceCulture);
            }
        }
        
        internal static string InitMethodsForBackup {
            get {
                return ResourceManager.GetString("InitMethodsForBackup", resourceCulture);
            }
        }
        
        internal static string logConnect {
            get {
                return ResourceManager.GetString("logConnect", resourceCulture);
            }
        }
        
        internal static string logConnectADO {
            get {
                return ResourceManager.GetString("logConnectADO", resourceCulture);
            }
        }
        
        internal static string logConnected {
            get {
                return ResourceManager.GetString("logConnected", resourceCulture);
            }
        }
        
        internal static string logConnectedADO {
            get {
                return ResourceManager.GetString("logConnectedADO", resourceCulture);
            }
        }
        
        internal static string logConnectionAlreadyOpened {
            get {
                return ResourceManager.GetString("logConnectionAlreadyOpened", resourceCulture);
            }
        }
        
        internal static string logDisconnect {
            get {
                return ResourceManager.GetString("logDisconnect", resourceCulture);
            }
        }
        
        internal static string logLoad {
            get {
                return ResourceManager.GetString("logLoad", resourceCulture);
            }
        }
        
        internal static string logReConnect {
            get {
                return ResourceManager.GetString("logReConnect", resourceCulture);
            }
        }
        
        internal static string OpenAddressBook {
            get {
                return ResourceManager.GetString("OpenAddressBook", resourceCulture);
            }
        }
        
        internal static string PerfomanceCheckFolderExists {
            get {
                return ResourceManager.GetString("PerfomanceCheckFolderExists", resourceCulture);
            }
        }
        
        internal static string PerfomanceGetNewName {
            get {
                return ResourceManager.GetString("PerfomanceGetNewName", resourceCulture);
            }
        }
        
        internal static string PerfomanceGetTapeList {
            get {
                return ResourceManager.GetString("PerfomanceGetTapeList", resourceCulture);
            }
        }
        
        internal static string PerfomanceLastBackupDirrectory {
            get {
                return ResourceManager.GetString("PerfomanceLastBackupDirrectory", resourceCulture);
            }
        }
        
        internal static string PerfomanceReadBackupHeader {
            get {
                return ResourceManager.GetString("PerfomanceReadBackupHeader", resourceCulture);
            }
        }
        
        internal static string PerfomanceReadMediaHeader {
            get {
                return ResourceManager.GetString("PerfomanceReadMediaHeader", resourceCulture);
            }
        }
        
        internal static string PerfomanceSetLastBackupDirrectory {
            get {
                return ResourceManager.GetString("PerfomanceSetLastBackupDirrectory", resourceCulture);
            }
        }
        
        internal static string ReadDataRoot {
            get {
                return ResourceManager.GetString("ReadDataRoot", resourceCulture);
            }
        }
        
        internal static string ReadingMajorVersionProperty {
            get {
                return ResourceManager.GetString("ReadingMajorVersionProperty", resourceCulture);
            }
        }
        
        internal static string ReadMedia {
            get {
                return ResourceManager.GetString("ReadMedia", resourceCulture);
            }
        }
        
        internal static string SaveSecurityManagementComponent {
            get {
                return ResourceManager.GetString("SaveSecurityManagementComponent", resourceCulture);
            }
        }
        
        internal static string Selected {
            get {
                return ResourceManager.GetString("Selected", resourceCulture);
            }
        }
        
        internal static string SetLastBackupDirrectory {
            get {
                return ResourceManager.GetString("SetLastBackupDirrectory", resourceCulture);
            }
        }
        
        internal static string TestingNetSend {
            get {
                return ResourceManager.GetString("TestingNetSend", resourceCulture);
            }
        }
        
        internal static string UnableToLogon {
            get {
                return ResourceManager.GetString("UnableToLogon", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
