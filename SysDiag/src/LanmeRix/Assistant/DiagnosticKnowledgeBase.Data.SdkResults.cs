namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    private static readonly IReadOnlyDictionary<uint, AppPackageSdkResult> AppPackageSdkResults = new Dictionary<uint, AppPackageSdkResult>
    {
        [0x80080200u] = new("APPX_E_PACKAGING_INTERNAL", "The packaging API has encountered an internal error"),
        [0x80080201u] = new("APPX_E_INTERLEAVING_NOT_ALLOWED", "The file is not a valid app package because it contains interleaved data"),
        [0x80080202u] = new("APPX_E_RELATIONSHIPS_NOT_ALLOWED", "The file is not a valid app package because it contains OPC relationships"),
        [0x80080203u] = new("APPX_E_MISSING_REQUIRED_FILE", "The file is not a valid app package because it is missing a manifest or block map, or a signature file is missing for a signature block"),
        [0x80080204u] = new("APPX_E_INVALID_MANIFEST", "The app package's manifest is invalid"),
        [0x80080205u] = new("APPX_E_INVALID_BLOCKMAP", "The app package's block map is invalid"),
        [0x80080206u] = new("APPX_E_CORRUPT_CONTENT", "The app package's content cannot be read because it is corrupt"),
        [0x80080207u] = new("APPX_E_BLOCK_HASH_INVALID", "The computed hash value of the block does not match the one stored in the block map"),
        [0x80080208u] = new("APPX_E_REQUESTED_RANGE_TOO_LARGE", "The requested byte range is over 4GB when translated to a byte range of blocks"),
        [0x80080209u] = new("APPX_E_INVALID_SIP_CLIENT_DATA", "The SIP_SUBJECTINFO structure used to sign the package did not contain the required data"),
        [0x8008020Au] = new("APPX_E_INVALID_KEY_INFO", "The key info passed to the packaging API was not valid"),
        [0x8008020Bu] = new("APPX_E_INVALID_CONTENTGROUPMAP", "The app package's content group map is invalid"),
    };

    private static readonly IReadOnlyDictionary<uint, AppxDeploymentSdkResult> AppxDeploymentSdkResults = new Dictionary<uint, AppxDeploymentSdkResult>
    {
        [15600u] = new("ERROR_INSTALL_OPEN_PACKAGE_FAILED", "Package could not be opened"),
        [15601u] = new("ERROR_INSTALL_PACKAGE_NOT_FOUND", "Package could not be found"),
        [15602u] = new("ERROR_INSTALL_INVALID_PACKAGE", "Package data is invalid"),
        [15603u] = new("ERROR_INSTALL_RESOLVE_DEPENDENCY_FAILED", "Package failed updates, dependency or conflict validation"),
        [15604u] = new("ERROR_INSTALL_OUT_OF_DISK_SPACE", "There is not enough disk space on your computer"),
        [15605u] = new("ERROR_INSTALL_NETWORK_FAILURE", "There was a problem downloading your product"),
        [15606u] = new("ERROR_INSTALL_REGISTRATION_FAILURE", "Package could not be registered"),
        [15607u] = new("ERROR_INSTALL_DEREGISTRATION_FAILURE", "Package could not be unregistered"),
        [15609u] = new("ERROR_INSTALL_FAILED", "Install failed. Please contact your software vendor"),
        [15610u] = new("ERROR_REMOVE_FAILED", "Removal failed. Please contact your software vendor"),
        [15611u] = new("ERROR_PACKAGE_ALREADY_EXISTS", "The provided package is already installed, and reinstallation of the package was blocked"),
        [15612u] = new("ERROR_NEEDS_REMEDIATION", "The application cannot be started. Try reinstalling the application to fix the problem"),
        [15615u] = new("ERROR_INSTALL_POLICY_FAILURE", "To install this application you need either a Windows developer license or a sideloading-enabled system"),
        [15617u] = new("ERROR_DEPLOYMENT_BLOCKED_BY_POLICY", "The package deployment operation is blocked by policy. Please contact your system administrator"),
        [15618u] = new("ERROR_PACKAGES_IN_USE", "The package could not be installed because resources it modifies are currently in use"),
        [15622u] = new("ERROR_INSTALL_PACKAGE_DOWNGRADE", "The package could not be installed because a higher version of this package is already installed"),
    };

    private static readonly IReadOnlyDictionary<uint, AudioEngineSdkResult> AudioEngineSdkResults = new Dictionary<uint, AudioEngineSdkResult>
    {
        [0x80660001u] = new("E_AUDIO_ENGINE_NODE_NOT_FOUND", "PortCls could not find an audio engine node exposed by a miniport driver claiming support for IMiniportAudioEngineNode"),
    };

    private static readonly IReadOnlyDictionary<uint, BluetoothBackgroundTaskSdkResult> BluetoothBackgroundTaskSdkResults = new Dictionary<uint, BluetoothBackgroundTaskSdkResult>
    {
        [0x80080300u] = new("BT_E_SPURIOUS_ACTIVATION", "The background task activation is spurious"),
    };

    private static readonly IReadOnlyDictionary<uint, BluetoothSdkResult> BluetoothSdkResults = new Dictionary<uint, BluetoothSdkResult>
    {
        [0x80650001u] = new("E_BLUETOOTH_ATT_INVALID_HANDLE", "The attribute handle given was not valid on this server"),
        [0x80650002u] = new("E_BLUETOOTH_ATT_READ_NOT_PERMITTED", "The attribute cannot be read"),
        [0x80650003u] = new("E_BLUETOOTH_ATT_WRITE_NOT_PERMITTED", "The attribute cannot be written"),
        [0x80650004u] = new("E_BLUETOOTH_ATT_INVALID_PDU", "The attribute PDU was invalid"),
        [0x80650005u] = new("E_BLUETOOTH_ATT_INSUFFICIENT_AUTHENTICATION", "The attribute requires authentication before it can be read or written"),
        [0x80650006u] = new("E_BLUETOOTH_ATT_REQUEST_NOT_SUPPORTED", "Attribute server does not support the request received from the client"),
        [0x80650007u] = new("E_BLUETOOTH_ATT_INVALID_OFFSET", "Offset specified was past the end of the attribute"),
        [0x80650008u] = new("E_BLUETOOTH_ATT_INSUFFICIENT_AUTHORIZATION", "The attribute requires authorization before it can be read or written"),
        [0x80650009u] = new("E_BLUETOOTH_ATT_PREPARE_QUEUE_FULL", "Too many prepare writes have been queued"),
        [0x8065000Au] = new("E_BLUETOOTH_ATT_ATTRIBUTE_NOT_FOUND", "No attribute found within the given attribute handle range"),
        [0x8065000Bu] = new("E_BLUETOOTH_ATT_ATTRIBUTE_NOT_LONG", "The attribute cannot be read or written using the Read Blob Request"),
        [0x8065000Cu] = new("E_BLUETOOTH_ATT_INSUFFICIENT_ENCRYPTION_KEY_SIZE", "The Encryption Key Size used for encrypting this link is insufficient"),
    };

    private static readonly IReadOnlyDictionary<uint, CertificateTrustSdkResult> CertificateTrustSdkResults = new Dictionary<uint, CertificateTrustSdkResult>
    {
        [0x80096005u] = new("TRUST_E_TIME_STAMP", "The timestamp signature and/or certificate could not be verified or is malformed"),
        [0x80096010u] = new("TRUST_E_BAD_DIGEST", "The digital signature of the object did not verify"),
        [0x800B0100u] = new("TRUST_E_NOSIGNATURE", "No signature was present in the subject"),
        [0x800B0101u] = new("CERT_E_EXPIRED", "A required certificate is not within its validity period when verifying against the current system clock or the timestamp in the signed file"),
        [0x800B0106u] = new("CERT_E_PURPOSE", "A certificate being used for a purpose other than the ones specified by its CA"),
        [0x800B0108u] = new("CERT_E_MALFORMED", "A certificate is missing or has an empty value for an important field, such as a subject or issuer name"),
        [0x800B0109u] = new("CERT_E_UNTRUSTEDROOT", "A certificate chain processed, but terminated in a root certificate which is not trusted by the trust provider"),
        [0x800B010Au] = new("CERT_E_CHAINING", "A certificate chain could not be built to a trusted root authority"),
        [0x800B010Cu] = new("CERT_E_REVOKED", "A certificate was explicitly revoked by its issuer"),
        [0x800B010Eu] = new("CERT_E_REVOCATION_FAILURE", "The revocation process could not continue - the certificate(s) could not be checked"),
        [0x800B010Fu] = new("CERT_E_CN_NO_MATCH", "The certificate's CN name does not match the passed value"),
        [0x800B0110u] = new("CERT_E_WRONG_USAGE", "The certificate is not valid for the requested usage"),
        [0x800B0111u] = new("TRUST_E_EXPLICIT_DISTRUST", "The certificate was explicitly marked as untrusted by the user"),
        [0x800B0112u] = new("CERT_E_UNTRUSTEDCA", "Untrusted CA certificate"),
        [0x800B0113u] = new("CERT_E_INVALID_POLICY", "The certificate has invalid policy"),
        [0x800B0114u] = new("CERT_E_INVALID_NAME", "The certificate has an invalid name. The name is not included in the permitted list or is explicitly excluded"),
    };

    private static readonly IReadOnlyDictionary<uint, ComAdminSdkResult> ComAdminSdkResults = new Dictionary<uint, ComAdminSdkResult>
    {
        [0x80110401u] = new("COMADMIN_E_OBJECTERRORS", "Errors occurred accessing one or more objects - the ErrorInfo collection may have more detail"),
        [0x80110402u] = new("COMADMIN_E_OBJECTINVALID", "One or more of the object's properties are missing or invalid"),
        [0x80110403u] = new("COMADMIN_E_KEYMISSING", "The object was not found in the catalog"),
        [0x80110404u] = new("COMADMIN_E_ALREADYINSTALLED", "The object is already registered"),
        [0x8011040Au] = new("COMADMIN_E_BADPATH", "The file path is invalid"),
        [0x8011040Bu] = new("COMADMIN_E_APPLICATIONEXISTS", "The application is already installed"),
        [0x8011040Fu] = new("COMADMIN_E_NOUSER", "One or more users are not valid"),
        [0x80110411u] = new("COMADMIN_E_NOREGISTRYCLSID", "The component's CLSID is missing or corrupt"),
        [0x80110412u] = new("COMADMIN_E_BADREGISTRYPROGID", "The component's progID is missing or corrupt"),
        [0x80110414u] = new("COMADMIN_E_USERPASSWDNOTVALID", "The identity or password set on the application is not valid"),
        [0x8011041Au] = new("COMADMIN_E_DLLREGISTERSERVER", "DllRegisterServer failed on component install"),
        [0x8011041Du] = new("COMADMIN_E_DLLLOADFAILED", "The DLL could not be loaded"),
        [0x80110474u] = new("COMADMIN_E_REGDB_SYSTEMERR", "The COM+ registry database detected a system error"),
        [0x80110486u] = new("COMADMIN_E_CAT_SERVERFAULT", "The COM+ Catalog Server threw an exception during execution"),
        [0x8011080Au] = new("COMADMIN_E_APP_NOT_RUNNING", "The specified application is not currently running"),
    };

    private static readonly IReadOnlyDictionary<uint, ComAutomationSdkResult> ComAutomationSdkResults = new Dictionary<uint, ComAutomationSdkResult>
    {
        [0x80020003u] = new("DISP_E_MEMBERNOTFOUND", "Member not found"),
        [0x80020004u] = new("DISP_E_PARAMNOTFOUND", "Parameter not found"),
        [0x80020005u] = new("DISP_E_TYPEMISMATCH", "Type mismatch"),
        [0x80020006u] = new("DISP_E_UNKNOWNNAME", "Unknown name"),
        [0x80020008u] = new("DISP_E_BADVARTYPE", "Bad variable type"),
        [0x80020009u] = new("DISP_E_EXCEPTION", "Exception occurred"),
        [0x8002000Au] = new("DISP_E_OVERFLOW", "Out of present range"),
        [0x8002000Bu] = new("DISP_E_BADINDEX", "Invalid index"),
        [0x8002000Eu] = new("DISP_E_BADPARAMCOUNT", "Invalid number of parameters"),
        [0x8002000Fu] = new("DISP_E_PARAMNOTOPTIONAL", "Parameter not optional"),
        [0x80028018u] = new("TYPE_E_INVDATAREAD", "Old format or invalid type library"),
        [0x8002801Cu] = new("TYPE_E_REGISTRYACCESS", "Error accessing the OLE registry"),
        [0x8002801Du] = new("TYPE_E_LIBNOTREGISTERED", "Library not registered"),
        [0x8002802Fu] = new("TYPE_E_DLLFUNCTIONNOTFOUND", "Specified DLL function not found"),
        [0x80029C4Au] = new("TYPE_E_CANTLOADLIBRARY", "Error loading type library/DLL"),
    };

    private static readonly IReadOnlyDictionary<uint, ComClientSdkResult> ComClientSdkResults = new Dictionary<uint, ComClientSdkResult>
    {
        [0x80040000u] = new("OLE_E_OLEVERB", "Invalid OLEVERB structure"),
        [0x80040005u] = new("OLE_E_NOTRUNNING", "Need to run the object to perform this operation"),
        [0x80040007u] = new("OLE_E_BLANK", "Uninitialized object"),
        [0x8004000Au] = new("OLE_E_CANT_BINDTOSOURCE", "Not able to bind to the source"),
        [0x8004000Bu] = new("OLE_E_STATIC", "Object is static; operation not allowed"),
        [0x8004000Fu] = new("OLE_E_INVALIDHWND", "Invalid window handle"),
        [0x80040064u] = new("DV_E_FORMATETC", "Invalid FORMATETC structure"),
        [0x8004006Au] = new("DV_E_CLIPFORMAT", "Invalid clipboard format"),
        [0x80040100u] = new("DRAGDROP_E_NOTREGISTERED", "Trying to revoke a drop target that has not been registered"),
        [0x80040101u] = new("DRAGDROP_E_ALREADYREGISTERED", "This window has already been registered as a drop target"),
        [0x80040102u] = new("DRAGDROP_E_INVALIDHWND", "Invalid window handle"),
        [0x800401D0u] = new("CLIPBRD_E_CANT_OPEN", "OpenClipboard Failed"),
        [0x80040203u] = new("EVENT_E_QUERYSYNTAX", "A syntax error occurred trying to evaluate a query string"),
        [0x80040206u] = new("EVENT_E_INTERNALERROR", "An unexpected internal error was detected"),
        [0x80040210u] = new("EVENT_E_PER_USER_SID_NOT_LOGGED_ON", "The owner SID on a per-user subscription does not exist"),
    };

    private static readonly IReadOnlyDictionary<uint, ComPlusTransactionSdkResult> ComPlusTransactionSdkResults = new Dictionary<uint, ComPlusTransactionSdkResult>
    {
        [0x8004D002u] = new("XACT_E_COMMITFAILED", "The transaction failed to commit for an unknown reason. The transaction was aborted"),
        [0x8004D004u] = new("XACT_E_HEURISTICABORT", "Instead of committing, the resource heuristically aborted"),
        [0x8004D006u] = new("XACT_E_HEURISTICDAMAGE", "Some of the states of the resource were committed while others were aborted, likely because of heuristic decisions"),
        [0x8004D00Eu] = new("XACT_E_NOTRANSACTION", "There is no transaction"),
        [0x8004D011u] = new("XACT_E_WRONGSTATE", "The operation is not permitted in the current state of the transaction"),
        [0x8004D016u] = new("XACT_E_INDOUBT", "The transaction is in doubt. A communication failure occurred, or a transaction manager or resource manager has failed"),
        [0x8004D019u] = new("XACT_E_ABORTED", "The transaction has already been aborted"),
        [0x8004D01Au] = new("XACT_E_LOGFULL", "The Transaction Manager failed to log because its log is full"),
        [0x8004D01Bu] = new("XACT_E_TMNOTAVAILABLE", "The transaction manager is not available"),
        [0x8004D01Cu] = new("XACT_E_CONNECTION_DOWN", "A connection with the transaction manager was lost"),
        [0x8004D01Du] = new("XACT_E_CONNECTION_DENIED", "A request to establish a connection with the transaction manager was denied"),
        [0x8004D024u] = new("XACT_E_NETWORK_TX_DISABLED", "The MSDTC transaction manager has disabled its support for remote/network transactions"),
        [0x8004D027u] = new("XACT_E_UNABLE_TO_READ_DTC_CONFIG", "MSDTC was unable to read its configuration information"),
        [0x8004E00Fu] = new("CONTEXT_E_TMNOTAVAILABLE", "COM+ was unable to talk to the Microsoft Distributed Transaction Coordinator"),
    };

    private static readonly IReadOnlyDictionary<uint, ComRuntimeSdkResult> ComRuntimeSdkResults = new Dictionary<uint, ComRuntimeSdkResult>
    {
        [0x00080012u] = new("CO_S_NOTALLINTERFACES", "Not all the requested interfaces were available"),
        [0x00080013u] = new("CO_S_MACHINENAMENOTFOUND", "The specified machine name was not found in the cache"),
        [0x80080009u] = new("MEM_E_INVALID_ROOT", "The root block pointer is not valid"),
        [0x80080010u] = new("MEM_E_INVALID_LINK", "An allocation chain contained an invalid link pointer"),
        [0x80080011u] = new("MEM_E_INVALID_SIZE", "The requested allocation size was too large"),
    };

    private static readonly IReadOnlyDictionary<uint, CryptoApiSdkResult> CryptoApiSdkResults = new Dictionary<uint, CryptoApiSdkResult>
    {
        [0x80091001u] = new("CRYPT_E_MSG_ERROR", "An error occurred while performing an operation on a cryptographic message"),
        [0x80091002u] = new("CRYPT_E_UNKNOWN_ALGO", "Unknown cryptographic algorithm"),
        [0x80091007u] = new("CRYPT_E_HASH_VALUE", "The hash value is not correct"),
        [0x8009100Eu] = new("CRYPT_E_SIGNER_NOT_FOUND", "Cannot find the original signer"),
        [0x80092001u] = new("CRYPT_E_BAD_LEN", "The length specified for the output data was insufficient"),
        [0x80092002u] = new("CRYPT_E_BAD_ENCODE", "An error occurred during encode or decode operation"),
        [0x80092003u] = new("CRYPT_E_FILE_ERROR", "An error occurred while reading or writing to a file"),
        [0x80092004u] = new("CRYPT_E_NOT_FOUND", "Cannot find object or property"),
        [0x80092005u] = new("CRYPT_E_EXISTS", "The object or property already exists"),
        [0x80092006u] = new("CRYPT_E_NO_PROVIDER", "No provider was specified for the store or object"),
        [0x80092007u] = new("CRYPT_E_SELF_SIGNED", "The specified certificate is self signed"),
        [0x80092009u] = new("CRYPT_E_NO_MATCH", "Cannot find the requested object"),
        [0x80092010u] = new("CRYPT_E_REVOKED", "The certificate is revoked"),
        [0x80092012u] = new("CRYPT_E_NO_REVOCATION_CHECK", "The revocation function was unable to check revocation for the certificate"),
        [0x80092013u] = new("CRYPT_E_REVOCATION_OFFLINE", "The revocation function was unable to check revocation because the revocation server was offline"),
        [0x80092014u] = new("CRYPT_E_NOT_IN_REVOCATION_DATABASE", "The certificate is not in the revocation server's database"),
        [0x80092026u] = new("CRYPT_E_SECURITY_SETTINGS", "The cryptographic operation failed due to a local security option setting"),
        [0x8009202Bu] = new("CRYPT_E_NO_TRUSTED_SIGNER", "None of the signers of the cryptographic message or certificate trust list is trusted"),
    };

    private static readonly IReadOnlyDictionary<uint, CryptoProviderSdkResult> CryptoProviderSdkResults = new Dictionary<uint, CryptoProviderSdkResult>
    {
        [0x80090002u] = new("NTE_BAD_HASH", "Bad Hash"),
        [0x80090003u] = new("NTE_BAD_KEY", "Bad Key"),
        [0x80090004u] = new("NTE_BAD_LEN", "Bad Length"),
        [0x80090005u] = new("NTE_BAD_DATA", "Bad Data"),
        [0x80090006u] = new("NTE_BAD_SIGNATURE", "Invalid Signature"),
        [0x80090008u] = new("NTE_BAD_ALGID", "Invalid algorithm specified"),
        [0x8009000Bu] = new("NTE_BAD_KEY_STATE", "Key not valid for use in specified state"),
        [0x8009000Du] = new("NTE_NO_KEY", "Key does not exist"),
        [0x8009000Fu] = new("NTE_EXISTS", "Object already exists"),
        [0x80090010u] = new("NTE_PERM", "Access denied"),
        [0x80090011u] = new("NTE_NOT_FOUND", "Object was not found"),
        [0x80090013u] = new("NTE_BAD_PROVIDER", "Invalid provider specified"),
        [0x80090024u] = new("NTE_TEMPORARY_PROFILE", "The profile for the user is a temporary profile"),
        [0x8009002Eu] = new("NTE_UI_REQUIRED", "This operation requires input from the user"),
        [0x80090030u] = new("NTE_DEVICE_NOT_READY", "The device that is required by this cryptographic provider is not ready for use"),
        [0x80090033u] = new("NTE_INCORRECT_PASSWORD", "The password is not correct"),
        [0x80090035u] = new("NTE_DEVICE_NOT_FOUND", "The device that is required by this cryptographic provider is not found on this platform"),
        [0x80090036u] = new("NTE_USER_CANCELLED", "The operation was canceled by the user"),
    };

    private static readonly IReadOnlyDictionary<uint, DirectCompositionSdkResult> DirectCompositionSdkResults = new Dictionary<uint, DirectCompositionSdkResult>
    {
        [0x88980800u] = new("DCOMPOSITION_ERROR_WINDOW_ALREADY_COMPOSED", "The window has already been composed"),
        [0x88980801u] = new("DCOMPOSITION_ERROR_SURFACE_BEING_RENDERED", "The surface is currently being rendered and cannot be accessed"),
        [0x88980802u] = new("DCOMPOSITION_ERROR_SURFACE_NOT_BEING_RENDERED", "The surface is not currently being rendered"),
    };

    private static readonly IReadOnlyDictionary<uint, DirectWriteSdkResult> DirectWriteSdkResults = new Dictionary<uint, DirectWriteSdkResult>
    {
        [0x88985000u] = new("DWRITE_E_FILEFORMAT", "Indicates an error in an input file such as a font file"),
        [0x88985001u] = new("DWRITE_E_UNEXPECTED", "Indicates an error originating in DirectWrite code, which is not expected to occur but is safe to recover from"),
        [0x88985002u] = new("DWRITE_E_NOFONT", "Indicates the specified font does not exist"),
        [0x88985003u] = new("DWRITE_E_FILENOTFOUND", "A font file could not be opened because the file, directory, network location, drive, or other storage location does not exist or is unavailable"),
        [0x88985004u] = new("DWRITE_E_FILEACCESS", "A font file exists but could not be opened due to access denied, sharing violation, or similar error"),
        [0x88985005u] = new("DWRITE_E_FONTCOLLECTIONOBSOLETE", "A font collection is obsolete due to changes in the system"),
        [0x88985006u] = new("DWRITE_E_ALREADYREGISTERED", "The given interface is already registered"),
        [0x88985007u] = new("DWRITE_E_CACHEFORMAT", "The font cache contains invalid data"),
        [0x88985008u] = new("DWRITE_E_CACHEVERSION", "A font cache file corresponds to a different version of DirectWrite"),
        [0x88985009u] = new("DWRITE_E_UNSUPPORTEDOPERATION", "The operation is not supported for this type of font"),
        [0x8898500Au] = new("DWRITE_E_TEXTRENDERERINCOMPATIBLE", "The version of the text renderer interface is not compatible"),
        [0x8898500Bu] = new("DWRITE_E_FLOWDIRECTIONCONFLICTS", "The flow direction conflicts with the reading direction. They must be perpendicular to each other"),
    };

    private static readonly IReadOnlyDictionary<uint, DisplayMonitorSdkResult> DisplayMonitorSdkResults = new Dictionary<uint, DisplayMonitorSdkResult>
    {
        [0x00261001u] = new("ERROR_MONITOR_NO_DESCRIPTOR", "Monitor descriptor could not be obtained"),
        [0x00261002u] = new("ERROR_MONITOR_UNKNOWN_DESCRIPTOR_FORMAT", "Format of the obtained monitor descriptor is not supported by this release"),
        [0x80260001u] = new("ERROR_HUNG_DISPLAY_DRIVER_THREAD", "{Display Driver Stopped Responding} The display driver has stopped working normally"),
        [0xC0261003u] = new("ERROR_MONITOR_INVALID_DESCRIPTOR_CHECKSUM", "Checksum of the obtained monitor descriptor is invalid"),
        [0xC0261004u] = new("ERROR_MONITOR_INVALID_STANDARD_TIMING_BLOCK", "Monitor descriptor contains an invalid standard timing block"),
        [0xC0261005u] = new("ERROR_MONITOR_WMI_DATABLOCK_REGISTRATION_FAILED", "WMI data block registration failed for one of the MSMonitorClass WMI subclasses"),
        [0xC0261006u] = new("ERROR_MONITOR_INVALID_SERIAL_NUMBER_MONDSC_BLOCK", "Provided monitor descriptor block is either corrupted or does not contain the monitor's detailed serial number"),
        [0xC0261007u] = new("ERROR_MONITOR_INVALID_USER_FRIENDLY_MONDSC_BLOCK", "Provided monitor descriptor block is either corrupted or does not contain the monitor's user friendly name"),
        [0xC0261008u] = new("ERROR_MONITOR_NO_MORE_DESCRIPTOR_DATA", "There is no monitor descriptor data at the specified (offset, size) region"),
        [0xC0261009u] = new("ERROR_MONITOR_INVALID_DETAILED_TIMING_BLOCK", "Monitor descriptor contains an invalid detailed timing block"),
        [0xC026100Au] = new("ERROR_MONITOR_INVALID_MANUFACTURE_DATE", "Monitor descriptor contains invalid manufacture date"),
    };

    private static readonly IReadOnlyDictionary<uint, DwmSdkResult> DwmSdkResults = new Dictionary<uint, DwmSdkResult>
    {
        [0x80263001u] = new("DWM_E_COMPOSITIONDISABLED", "Desktop composition is disabled"),
        [0x80263002u] = new("DWM_E_REMOTING_NOT_SUPPORTED", "Some desktop composition APIs are not supported while remoting"),
        [0x80263003u] = new("DWM_E_NO_REDIRECTION_SURFACE_AVAILABLE", "No DWM redirection surface is available"),
        [0x80263004u] = new("DWM_E_NOT_QUEUING_PRESENTS", "DWM is not queuing presents for the specified window"),
        [0x80263005u] = new("DWM_E_ADAPTER_NOT_FOUND", "The adapter specified by the LUID is not found"),
        [0x80263007u] = new("DWM_E_TEXTURE_TOO_LARGE", "Texture too large"),
        [0x88980500u] = new("DWMERR_STATE_TRANSITION_FAILED", "Desktop Window Manager state transition failed"),
        [0x88980501u] = new("DWMERR_THEME_FAILED", "Desktop Window Manager theme failed"),
        [0x88980506u] = new("DWMERR_CATASTROPHIC_FAILURE", "Desktop Window Manager catastrophic failure"),
    };

    private static readonly IReadOnlyDictionary<uint, FilterManagerSdkResult> FilterManagerSdkResults = new Dictionary<uint, FilterManagerSdkResult>
    {
        [0x801F0001u] = new("ERROR_FLT_NO_HANDLER_DEFINED", "A handler was not defined by the filter for this operation"),
        [0x801F0005u] = new("ERROR_FLT_INVALID_NAME_REQUEST", "An invalid name request was made. The name requested cannot be retrieved at this time"),
        [0x801F0006u] = new("ERROR_FLT_NOT_SAFE_TO_POST_OPERATION", "Posting this operation to a worker thread for further processing is not safe at this time because it could lead to a system deadlock"),
        [0x801F0007u] = new("ERROR_FLT_NOT_INITIALIZED", "The Filter Manager was not initialized when a filter tried to register. Make sure that the Filter Manager is getting loaded as a driver"),
        [0x801F0008u] = new("ERROR_FLT_FILTER_NOT_READY", "The filter is not ready for attachment to volumes because it has not finished initializing"),
        [0x801F0009u] = new("ERROR_FLT_POST_OPERATION_CLEANUP", "The filter must cleanup any operation specific context at this time because it is being removed from the system before the operation is completed by the lower drivers"),
        [0x801F000Au] = new("ERROR_FLT_INTERNAL_ERROR", "The Filter Manager had an internal error from which it cannot recover, therefore the operation has been failed"),
        [0x801F000Bu] = new("ERROR_FLT_DELETING_OBJECT", "The object specified for this action is in the process of being deleted, therefore the action requested cannot be completed at this time"),
        [0x801F000Fu] = new("ERROR_FLT_DO_NOT_ATTACH", "Do not attach the filter to the volume at this time"),
        [0x801F0010u] = new("ERROR_FLT_DO_NOT_DETACH", "Do not detach the filter from the volume at this time"),
        [0x801F0011u] = new("ERROR_FLT_INSTANCE_ALTITUDE_COLLISION", "An instance already exists at this altitude on the volume specified"),
        [0x801F0012u] = new("ERROR_FLT_INSTANCE_NAME_COLLISION", "An instance already exists with this name on the volume specified"),
        [0x801F0013u] = new("ERROR_FLT_FILTER_NOT_FOUND", "The system could not find the filter specified"),
        [0x801F0023u] = new("ERROR_FLT_REGISTRATION_BUSY", "The filesystem database resource is in use. Registration cannot complete at this time"),
    };

    private static readonly IReadOnlyDictionary<uint, GraphicsKernelSdkResult> GraphicsKernelSdkResults = new Dictionary<uint, GraphicsKernelSdkResult>
    {
        [0xC0262003u] = new("ERROR_GRAPHICS_ADAPTER_WAS_RESET", "Specified display adapter handle is invalid because display adapter was reset"),
        [0xC0262004u] = new("ERROR_GRAPHICS_INVALID_DRIVER_MODEL", "Specified driver model is invalid"),
        [0xC0262005u] = new("ERROR_GRAPHICS_PRESENT_MODE_CHANGED", "The present operation was aborted because the video mode changed"),
        [0xC0262006u] = new("ERROR_GRAPHICS_PRESENT_OCCLUDED", "The present operation was aborted because the window is occluded"),
        [0xC0262007u] = new("ERROR_GRAPHICS_PRESENT_DENIED", "Not allowed to access the display"),
        [0xC0262100u] = new("ERROR_GRAPHICS_NO_VIDEO_MEMORY", "Not enough video memory is available to complete the operation"),
        [0xC0262101u] = new("ERROR_GRAPHICS_CANT_LOCK_MEMORY", "Couldn't probe and lock the underlying memory of an allocation"),
        [0xC0262102u] = new("ERROR_GRAPHICS_ALLOCATION_BUSY", "The allocation is currently busy"),
        [0xC0262104u] = new("ERROR_GRAPHICS_TRY_AGAIN_LATER", "A problem could not be solved due to an existing condition. Try again later"),
        [0xC0262105u] = new("ERROR_GRAPHICS_TRY_AGAIN_NOW", "A problem could not be solved due to an existing condition. Try again now"),
        [0xC0262106u] = new("ERROR_GRAPHICS_ALLOCATION_INVALID", "The allocation is invalid"),
        [0xC0262109u] = new("ERROR_GRAPHICS_CANT_EVICT_PINNED_ALLOCATION", "The request failed because a pinned allocation cannot be evicted"),
        [0xC0262116u] = new("ERROR_GRAPHICS_ALLOCATION_CONTENT_LOST", "The specified allocation lost its content"),
        [0xC0262200u] = new("ERROR_GRAPHICS_GPU_EXCEPTION_ON_DEVICE", "GPU exception is detected on the given device. The device is not able to be scheduled"),
    };

    private static readonly IReadOnlyDictionary<uint, GraphicsVidPnSdkResult> GraphicsVidPnSdkResults = new Dictionary<uint, GraphicsVidPnSdkResult>
    {
        [0xC0262300u] = new("ERROR_GRAPHICS_INVALID_VIDPN_TOPOLOGY", "Specified VidPN topology is invalid"),
        [0xC0262301u] = new("ERROR_GRAPHICS_VIDPN_TOPOLOGY_NOT_SUPPORTED", "Specified VidPN topology is valid but is not supported by this model of the display adapter"),
        [0xC0262302u] = new("ERROR_GRAPHICS_VIDPN_TOPOLOGY_CURRENTLY_NOT_SUPPORTED", "Specified VidPN topology is valid but is not supported by the display adapter at this time, due to current allocation of its resources"),
        [0xC0262303u] = new("ERROR_GRAPHICS_INVALID_VIDPN", "Specified VidPN handle is invalid"),
        [0xC0262304u] = new("ERROR_GRAPHICS_INVALID_VIDEO_PRESENT_SOURCE", "Specified video present source is invalid"),
        [0xC0262305u] = new("ERROR_GRAPHICS_INVALID_VIDEO_PRESENT_TARGET", "Specified video present target is invalid"),
        [0xC0262306u] = new("ERROR_GRAPHICS_VIDPN_MODALITY_NOT_SUPPORTED", "Specified VidPN modality is not supported (e.g. at least two of the pinned modes are not cofunctional)"),
        [0xC026230Au] = new("ERROR_GRAPHICS_INVALID_FREQUENCY", "Specified video signal frequency is invalid"),
        [0xC0262313u] = new("ERROR_GRAPHICS_PATH_ALREADY_IN_TOPOLOGY", "Specified video present path is already in VidPN's topology"),
        [0xC0262323u] = new("ERROR_GRAPHICS_NO_RECOMMENDED_FUNCTIONAL_VIDPN", "Miniport does not have any recommendation regarding the request to provide a functional VidPN given the current display adapter configuration"),
        [0xC0262338u] = new("ERROR_GRAPHICS_MONITOR_NOT_CONNECTED", "Specified monitor is not connected"),
        [0xC0262341u] = new("ERROR_GRAPHICS_NO_DISPLAY_MODE_MANAGEMENT_SUPPORT", "Display adapter does not support display mode management"),
        [0xC026258Du] = new("ERROR_GRAPHICS_MONITOR_NO_LONGER_EXISTS", "The monitor connected to the specified video output no longer exists"),
    };

    private static readonly IReadOnlyDictionary<uint, GraphicsOutputProtectionSdkResult> GraphicsOutputProtectionSdkResults = new Dictionary<uint, GraphicsOutputProtectionSdkResult>
    {
        [0xC0262500u] = new("ERROR_GRAPHICS_OPM_NOT_SUPPORTED", "The driver does not support OPM"),
        [0xC0262501u] = new("ERROR_GRAPHICS_COPP_NOT_SUPPORTED", "The driver does not support COPP"),
        [0xC0262503u] = new("ERROR_GRAPHICS_OPM_INVALID_ENCRYPTED_PARAMETERS", "The specified encrypted parameters are invalid"),
        [0xC0262505u] = new("ERROR_GRAPHICS_OPM_NO_VIDEO_OUTPUTS_EXIST", "The GDI display device passed to this function does not have any active video outputs"),
        [0xC026250Bu] = new("ERROR_GRAPHICS_OPM_INTERNAL_ERROR", "An internal error caused this operation to fail"),
        [0xC026250Cu] = new("ERROR_GRAPHICS_OPM_INVALID_HANDLE", "The function failed because the caller passed in an invalid OPM user mode handle"),
        [0xC0262511u] = new("ERROR_GRAPHICS_PVP_HFS_FAILED", "The function failed because the display adapter's Hardware Functionality Scan failed to validate the graphics hardware"),
        [0xC0262512u] = new("ERROR_GRAPHICS_OPM_INVALID_SRM", "The HDCP System Renewability Message passed to this function did not comply with section 5 of the HDCP 1.1 specification"),
        [0xC0262513u] = new("ERROR_GRAPHICS_OPM_OUTPUT_DOES_NOT_SUPPORT_HDCP", "The video output cannot enable the HDCP system because it does not support HDCP"),
        [0xC0262514u] = new("ERROR_GRAPHICS_OPM_OUTPUT_DOES_NOT_SUPPORT_ACP", "The video output cannot enable Analogue Copy Protection because it does not support ACP"),
        [0xC0262517u] = new("ERROR_GRAPHICS_OPM_RESOLUTION_TOO_HIGH", "The IOPMVideoOutput::Configure method cannot enable the specified output protection technology because the output's screen resolution is too high"),
        [0xC0262518u] = new("ERROR_GRAPHICS_OPM_ALL_HDCP_HARDWARE_ALREADY_IN_USE", "The IOPMVideoOutput::Configure method cannot enable HDCP because the display adapter's HDCP hardware is already being used by other physical outputs"),
    };

    private static readonly IReadOnlyDictionary<uint, GraphicsMonitorConfigurationSdkResult> GraphicsMonitorConfigurationSdkResults = new Dictionary<uint, GraphicsMonitorConfigurationSdkResult>
    {
        [0xC0262580u] = new("ERROR_GRAPHICS_I2C_NOT_SUPPORTED", "The monitor connected to the specified video output does not have an I2C bus"),
        [0xC0262581u] = new("ERROR_GRAPHICS_I2C_DEVICE_DOES_NOT_EXIST", "No device on the I2C bus has the specified address"),
        [0xC0262582u] = new("ERROR_GRAPHICS_I2C_ERROR_TRANSMITTING_DATA", "An error occurred while transmitting data to the device on the I2C bus"),
        [0xC0262583u] = new("ERROR_GRAPHICS_I2C_ERROR_RECEIVING_DATA", "An error occurred while receiving data from the device on the I2C bus"),
        [0xC0262584u] = new("ERROR_GRAPHICS_DDCCI_VCP_NOT_SUPPORTED", "The monitor does not support the specified VCP code"),
        [0xC0262585u] = new("ERROR_GRAPHICS_DDCCI_INVALID_DATA", "The data received from the monitor is invalid"),
        [0xC0262586u] = new("ERROR_GRAPHICS_DDCCI_MONITOR_RETURNED_INVALID_TIMING_STATUS_BYTE", "The function failed because a monitor returned an invalid Timing Status byte when the operating system used the DDC/CI Get Timing Report & Timing Message command"),
        [0xC0262588u] = new("ERROR_GRAPHICS_MCA_INTERNAL_ERROR", "An internal Monitor Configuration API error occurred"),
        [0xC0262589u] = new("ERROR_GRAPHICS_DDCCI_INVALID_MESSAGE_COMMAND", "An operation failed because a DDC/CI message had an invalid value in its command field"),
        [0xC026258Au] = new("ERROR_GRAPHICS_DDCCI_INVALID_MESSAGE_LENGTH", "An error occurred because the field length of a DDC/CI message contained an invalid value"),
        [0xC026258Bu] = new("ERROR_GRAPHICS_DDCCI_INVALID_MESSAGE_CHECKSUM", "An error occurred because the checksum field in a DDC/CI message did not match the message's computed checksum value"),
        [0xC026258Cu] = new("ERROR_GRAPHICS_INVALID_PHYSICAL_MONITOR_HANDLE", "This function failed because an invalid monitor handle was passed to it"),
    };

    private static readonly IReadOnlyDictionary<uint, GraphicsPortSdkResult> GraphicsPortSdkResults = new Dictionary<uint, GraphicsPortSdkResult>
    {
        [0xC02625E0u] = new("ERROR_GRAPHICS_ONLY_CONSOLE_SESSION_SUPPORTED", "This function can only be used if a program is running in the local console session. It cannot be used if the program is running on a remote desktop session or on a terminal server session"),
        [0xC02625E1u] = new("ERROR_GRAPHICS_NO_DISPLAY_DEVICE_CORRESPONDS_TO_NAME", "This function cannot find an actual GDI display device which corresponds to the specified GDI display device name"),
        [0xC02625E2u] = new("ERROR_GRAPHICS_DISPLAY_DEVICE_NOT_ATTACHED_TO_DESKTOP", "The function failed because the specified GDI display device was not attached to the Windows desktop"),
        [0xC02625E3u] = new("ERROR_GRAPHICS_MIRRORING_DEVICES_NOT_SUPPORTED", "This function does not support GDI mirroring display devices because GDI mirroring display devices do not have any physical monitors associated with them"),
        [0xC02625E4u] = new("ERROR_GRAPHICS_INVALID_POINTER", "The function failed because an invalid pointer parameter was passed to it"),
        [0xC02625E5u] = new("ERROR_GRAPHICS_NO_MONITORS_CORRESPOND_TO_DISPLAY_DEVICE", "The function failed because the specified GDI device did not have any monitors associated with it"),
        [0xC02625E6u] = new("ERROR_GRAPHICS_PARAMETER_ARRAY_TOO_SMALL", "An array passed to the function cannot hold all of the data that the function must copy into the array"),
        [0xC02625E7u] = new("ERROR_GRAPHICS_INTERNAL_ERROR", "An internal error caused an operation to fail"),
        [0xC02625E8u] = new("ERROR_GRAPHICS_SESSION_TYPE_CHANGE_IN_PROGRESS", "The function failed because the current session is changing its type. This function cannot be called when the current session is changing its type"),
    };

    private static readonly IReadOnlyDictionary<uint, InputSdkResult> InputSdkResults = new Dictionary<uint, InputSdkResult>
    {
        [0x80400000u] = new("INPUT_E_OUT_OF_ORDER", "Input data cannot be processed in the non-chronological order"),
        [0x80400001u] = new("INPUT_E_REENTRANCY", "Requested operation cannot be performed inside the callback or event handler"),
        [0x80400002u] = new("INPUT_E_MULTIMODAL", "Input cannot be processed because there is ongoing interaction with another pointer type"),
        [0x80400003u] = new("INPUT_E_PACKET", "One or more fields in the input packet are invalid"),
        [0x80400004u] = new("INPUT_E_FRAME", "Packets in the frame are inconsistent. Either pointer ids are not unique or there is a discrepancy in timestamps, frame ids, pointer types or source devices"),
        [0x80400005u] = new("INPUT_E_HISTORY", "The history of frames is inconsistent. Pointer ids, types, source devices don't match, or frame ids are not unique, or timestamps are out of order"),
        [0x80400006u] = new("INPUT_E_DEVICE_INFO", "Failed to retrieve information about the input device"),
        [0x80400007u] = new("INPUT_E_TRANSFORM", "Coordinate system transformation failed to transform the data"),
        [0x80400008u] = new("INPUT_E_DEVICE_PROPERTY", "The property is not supported or not reported correctly by the input device"),
    };

    private static readonly IReadOnlyDictionary<uint, JScriptSdkResult> JScriptSdkResults = new Dictionary<uint, JScriptSdkResult>
    {
        [0x89020001u] = new("JSCRIPT_E_CANTEXECUTE", "Function could not execute because it was deleted or garbage collected"),
    };

    private static readonly IReadOnlyDictionary<uint, McaSdkResult> McaSdkResults = new Dictionary<uint, McaSdkResult>
    {
        [651u] = new("ERROR_MCA_OCCURED", "A Machine Check Architecture (MCA) error occurred; the system event log has details"),
        [784u] = new("ERROR_MCA_EXCEPTION", "A hardware error was reported through the Machine Check Architecture exception path"),
        [15200u] = new("ERROR_MCA_INVALID_CAPABILITIES_STRING", "The monitor returned a DDC/CI capabilities string that did not comply with the ACCESS.bus 3.0, DDC/CI 1.1 or MCCS 2 Revision 1 specification"),
        [15201u] = new("ERROR_MCA_INVALID_VCP_VERSION", "The monitor's VCP Version (0xDF) VCP code returned an invalid version value"),
        [15202u] = new("ERROR_MCA_MONITOR_VIOLATES_MCCS_SPECIFICATION", "The monitor does not comply with the MCCS specification it claims to support"),
        [15203u] = new("ERROR_MCA_MCCS_VERSION_MISMATCH", "The MCCS version in a monitor's mccs_ver capability does not match the MCCS version the monitor reports when the VCP Version (0xDF) VCP code is used"),
        [15204u] = new("ERROR_MCA_UNSUPPORTED_MCCS_VERSION", "The Monitor Configuration API only works with monitors that support the MCCS 1.0 specification, MCCS 2.0 specification or the MCCS 2.0 Revision 1 specification"),
        [15205u] = new("ERROR_MCA_INTERNAL_ERROR", "An internal Monitor Configuration API error occurred"),
        [15206u] = new("ERROR_MCA_INVALID_TECHNOLOGY_TYPE_RETURNED", "The monitor returned an invalid monitor technology type. CRT, Plasma and LCD (TFT) are examples of monitor technology types"),
        [15207u] = new("ERROR_MCA_UNSUPPORTED_COLOR_TEMPERATURE", "The caller of SetMonitorColorTemperature specified a color temperature that the current monitor did not support"),
    };

    private static readonly IReadOnlyDictionary<uint, ModernDirect3DSdkResult> ModernDirect3DSdkResults = new Dictionary<uint, ModernDirect3DSdkResult>
    {
        [0x88790001u] = new("D3D10_ERROR_TOO_MANY_UNIQUE_STATE_OBJECTS", "There are too many unique instances of a particular type of state object"),
        [0x88790002u] = new("D3D10_ERROR_FILE_NOT_FOUND", "The file was not found"),
        [0x887C0001u] = new("D3D11_ERROR_TOO_MANY_UNIQUE_STATE_OBJECTS", "There are too many unique instances of a particular type of state object"),
        [0x887C0002u] = new("D3D11_ERROR_FILE_NOT_FOUND", "The file was not found"),
        [0x887C0003u] = new("D3D11_ERROR_TOO_MANY_UNIQUE_VIEW_OBJECTS", "There are too many unique instances of a particular type of view object"),
        [0x887C0004u] = new("D3D11_ERROR_DEFERRED_CONTEXT_MAP_WITHOUT_INITIAL_DISCARD", "The first call to ID3D11DeviceContext::Map after either ID3D11Device::CreateDeferredContext or ID3D11DeviceContext::FinishCommandList per Resource was not D3D11_MAP_WRITE_DISCARD"),
        [0x887E0001u] = new("D3D12_ERROR_ADAPTER_NOT_FOUND", "The blob provided does not match the adapter that the device was created on"),
        [0x887E0002u] = new("D3D12_ERROR_DRIVER_VERSION_MISMATCH", "The blob provided was created for a different version of the driver, and must be re-created"),
        [0x88800001u] = new("DXCORE_ERROR_EVENT_NOT_UNREGISTERED", "The object was not in the correct state to process the method because an event was not unregistered"),
        [0x88810001u] = new("PRESENTATION_ERROR_LOST", "The presentation manager has been lost and can no longer be used. The application should destroy this presentation manager and create a new one"),
    };

    private static readonly IReadOnlyDictionary<uint, PlatformDeviceSdkResult> PlatformDeviceSdkResults = new Dictionary<uint, PlatformDeviceSdkResult>
    {
        [15250u] = new("ERROR_AMBIGUOUS_SYSTEM_DEVICE", "The requested system device cannot be identified due to multiple indistinguishable devices potentially matching the identification criteria"),
        [15299u] = new("ERROR_SYSTEM_DEVICE_NOT_FOUND", "The requested system device cannot be found"),
        [15300u] = new("ERROR_HASH_NOT_SUPPORTED", "Hash generation for the specified hash version and hash type is not enabled on the server"),
        [15301u] = new("ERROR_HASH_NOT_PRESENT", "The hash requested from the server is not available or no longer valid"),
        [15321u] = new("ERROR_SECONDARY_IC_PROVIDER_NOT_REGISTERED", "The secondary interrupt controller instance that manages the specified interrupt is not registered"),
        [15322u] = new("ERROR_GPIO_CLIENT_INFORMATION_INVALID", "The information supplied by the GPIO client driver is invalid"),
        [15323u] = new("ERROR_GPIO_VERSION_NOT_SUPPORTED", "The version specified by the GPIO client driver is not supported"),
        [15324u] = new("ERROR_GPIO_INVALID_REGISTRATION_PACKET", "The registration packet supplied by the GPIO client driver is not valid"),
        [15325u] = new("ERROR_GPIO_OPERATION_DENIED", "The requested operation is not supported for the specified handle"),
        [15326u] = new("ERROR_GPIO_INCOMPATIBLE_CONNECT_MODE", "The requested connect mode conflicts with an existing mode on one or more of the specified pins"),
        [15327u] = new("ERROR_GPIO_INTERRUPT_ALREADY_UNMASKED", "The interrupt requested to be unmasked is not masked"),
        [15400u] = new("ERROR_CANNOT_SWITCH_RUNLEVEL", "The requested run level switch cannot be completed successfully"),
    };

    private static readonly IReadOnlyDictionary<uint, SecurityPackageSdkResult> SecurityPackageSdkResults = new Dictionary<uint, SecurityPackageSdkResult>
    {
        [0x00090312u] = new("SEC_I_CONTINUE_NEEDED", "The function completed successfully, but must be called again to complete the context"),
        [0x00090321u] = new("SEC_I_RENEGOTIATE", "The context data must be renegotiated with the peer"),
        [0x80090300u] = new("SEC_E_INSUFFICIENT_MEMORY", "Not enough memory is available to complete this request"),
        [0x80090301u] = new("SEC_E_INVALID_HANDLE", "The handle specified is invalid"),
        [0x80090302u] = new("SEC_E_UNSUPPORTED_FUNCTION", "The function requested is not supported"),
        [0x80090303u] = new("SEC_E_TARGET_UNKNOWN", "The specified target is unknown or unreachable"),
        [0x80090304u] = new("SEC_E_INTERNAL_ERROR", "The Local Security Authority cannot be contacted"),
        [0x80090305u] = new("SEC_E_SECPKG_NOT_FOUND", "The requested security package does not exist"),
        [0x80090308u] = new("SEC_E_INVALID_TOKEN", "The token supplied to the function is invalid"),
        [0x8009030Cu] = new("SEC_E_LOGON_DENIED", "The logon attempt failed"),
        [0x8009030Du] = new("SEC_E_UNKNOWN_CREDENTIALS", "The credentials supplied to the package were not recognized"),
        [0x8009030Eu] = new("SEC_E_NO_CREDENTIALS", "No credentials are available in the security package"),
        [0x80090311u] = new("SEC_E_NO_AUTHENTICATING_AUTHORITY", "No authority could be contacted for authentication"),
        [0x80090317u] = new("SEC_E_CONTEXT_EXPIRED", "The context has expired and can no longer be used"),
        [0x80090322u] = new("SEC_E_WRONG_PRINCIPAL", "The target principal name is incorrect"),
        [0x80090324u] = new("SEC_E_TIME_SKEW", "The clocks on the client and server machines are skewed"),
        [0x80090325u] = new("SEC_E_UNTRUSTED_ROOT", "The certificate chain was issued by an authority that is not trusted"),
        [0x80090326u] = new("SEC_E_ILLEGAL_MESSAGE", "The message received was unexpected or badly formatted"),
        [0x80090328u] = new("SEC_E_CERT_EXPIRED", "The received certificate has expired"),
        [0x80090331u] = new("SEC_E_ALGORITHM_MISMATCH", "The client and server cannot communicate, because they do not possess a common algorithm"),
        [0x80090350u] = new("SEC_E_DOWNGRADE_DETECTED", "The system cannot contact a domain controller to service the authentication request. Please try again later"),
        [0x80090363u] = new("SEC_E_MUTUAL_AUTH_FAILED", "The server could not be authenticated; mutual authentication failed"),
    };

    private static readonly IReadOnlyDictionary<uint, SetupApiSdkResult> SetupApiSdkResults = new Dictionary<uint, SetupApiSdkResult>
    {
        [0x800F0000u] = new("SPAPI_E_EXPECTED_SECTION_NAME", "A non-empty line was encountered in the INF before the start of a section"),
        [0x800F0003u] = new("SPAPI_E_GENERAL_SYNTAX", "The syntax of the INF is invalid"),
        [0x800F0101u] = new("SPAPI_E_SECTION_NOT_FOUND", "The required section was not found in the INF"),
        [0x800F0200u] = new("SPAPI_E_NO_ASSOCIATED_CLASS", "The INF or the device information set or element does not have an associated install class"),
        [0x800F0203u] = new("SPAPI_E_NO_DRIVER_SELECTED", "There is no driver selected for the device information set or element"),
        [0x800F0206u] = new("SPAPI_E_INVALID_CLASS", "The install class is not present or is invalid"),
        [0x800F020Du] = new("SPAPI_E_INVALID_CLASS_INSTALLER", "The class installer registry entry is invalid"),
        [0x800F0219u] = new("SPAPI_E_NO_ASSOCIATED_SERVICE", "The installation failed because a function driver was not specified for this device instance"),
        [0x800F0227u] = new("SPAPI_E_INVALID_COINSTALLER", "The co-installer registry entry is invalid"),
        [0x800F0228u] = new("SPAPI_E_NO_COMPAT_DRIVERS", "There are no compatible drivers for this device"),
        [0x800F022Cu] = new("SPAPI_E_INVALID_FILTER_DRIVER", "The upper or lower filter driver list in the device or class registry is invalid"),
        [0x800F022Du] = new("SPAPI_E_NON_WINDOWS_NT_DRIVER", "The driver selected for this device does not support this version of Windows"),
        [0x800F022Fu] = new("SPAPI_E_NO_CATALOG_FOR_OEM_INF", "The third-party INF does not contain digital signature information"),
        [0x800F023Fu] = new("SPAPI_E_NO_AUTHENTICODE_CATALOG", "A file could not be verified because it does not have an associated catalog signed via Authenticode(tm)"),
        [0x800F0243u] = new("SPAPI_E_AUTHENTICODE_PUBLISHER_NOT_TRUSTED", "The publisher of an Authenticode(tm) signed catalog was not established as trusted"),
        [0x800F0247u] = new("SPAPI_E_DRIVER_STORE_ADD_FAILED", "A problem was encountered while attempting to add the driver to the store"),
        [0x800F0248u] = new("SPAPI_E_DEVICE_INSTALL_BLOCKED", "The installation of this device is forbidden by system policy. Contact your system administrator"),
        [0x800F0249u] = new("SPAPI_E_DRIVER_INSTALL_BLOCKED", "The installation of this driver is forbidden by system policy. Contact your system administrator"),
        [0x800F024Bu] = new("SPAPI_E_FILE_HASH_NOT_IN_CATALOG", "The hash for the file is not present in the specified catalog file. The file is likely corrupt or the victim of tampering"),
        [0x800F1000u] = new("SPAPI_E_ERROR_NOT_INSTALLED", "No installed components were detected"),
    };

    private static readonly IReadOnlyDictionary<uint, StoreSdkResult> StoreSdkResults = new Dictionary<uint, StoreSdkResult>
    {
        [15861u] = new("STORE_ERROR_UNLICENSED", "This file is currently not available for use on this computer"),
        [15862u] = new("STORE_ERROR_UNLICENSED_USER", "This file is not available for use by the current user"),
        [15863u] = new("STORE_ERROR_PENDING_COM_TRANSACTION", "The COM transaction must complete before the Store API can be used"),
        [15864u] = new("STORE_ERROR_LICENSE_REVOKED", "The license for this file has been revoked"),
    };

    private static readonly IReadOnlyDictionary<uint, TabletPcInkSdkResult> TabletPcInkSdkResults = new Dictionary<uint, TabletPcInkSdkResult>
    {
        [0x00040252u] = new("TPC_S_TRUNCATED", "The recognition result was truncated"),
        [0x00040253u] = new("TPC_S_INTERRUPTED", "The recognition operation was interrupted"),
        [0x00040254u] = new("TPC_S_NO_DATA_TO_PROCESS", "There is no ink data to process"),
        [0x80040212u] = new("TPC_E_NO_DEFAULT_TABLET", "There is no default tablet on this system"),
        [0x80040235u] = new("TPC_E_RECOGNIZER_NOT_REGISTERED", "The handwriting recognizer is not registered"),
        [0x80040236u] = new("TPC_E_INVALID_RIGHTS", "The caller does not have the rights needed for the inking operation"),
        [0x80040237u] = new("TPC_E_OUT_OF_ORDER_CALL", "The inking call was made out of the expected order"),
    };

    private static readonly IReadOnlyDictionary<uint, UiSdkResult> UiSdkResults = new Dictionary<uint, UiSdkResult>
    {
        [0x802A0001u] = new("UI_E_CREATE_FAILED", "The object could not be created"),
        [0x802A0002u] = new("UI_E_SHUTDOWN_CALLED", "Shutdown was already called on this object or the object that owns it"),
        [0x802A0003u] = new("UI_E_ILLEGAL_REENTRANCY", "This method cannot be called during this type of callback"),
        [0x802A0004u] = new("UI_E_OBJECT_SEALED", "This object has been sealed, so this change is no longer allowed"),
        [0x802A0005u] = new("UI_E_VALUE_NOT_SET", "The requested value was never set"),
        [0x802A0006u] = new("UI_E_VALUE_NOT_DETERMINED", "The requested value cannot be determined"),
        [0x802A0007u] = new("UI_E_INVALID_OUTPUT", "A callback returned an invalid output parameter"),
        [0x802A0008u] = new("UI_E_BOOLEAN_EXPECTED", "A callback returned a success code other than S_OK or S_FALSE"),
        [0x802A0009u] = new("UI_E_DIFFERENT_OWNER", "A parameter that should be owned by this object is owned by a different object"),
        [0x802A000Au] = new("UI_E_AMBIGUOUS_MATCH", "More than one item matched the search criteria"),
        [0x802A000Bu] = new("UI_E_FP_OVERFLOW", "A floating-point overflow occurred"),
        [0x802A000Cu] = new("UI_E_WRONG_THREAD", "This method can only be called from the thread that created the object"),
        [0x802A0201u] = new("UI_E_WINDOW_CLOSED", "The operation cannot be completed because the window is being closed"),
    };

    private static readonly IReadOnlyDictionary<uint, WebContentSdkResult> WebContentSdkResults = new Dictionary<uint, WebContentSdkResult>
    {
        [0x83750001u] = new("WEB_E_UNSUPPORTED_FORMAT", "The required data or value was not found"),
        [0x83750002u] = new("WEB_E_INVALID_XML", "The XML provided was not valid"),
        [0x83750003u] = new("WEB_E_MISSING_REQUIRED_ELEMENT", "The required element was not found"),
        [0x83750004u] = new("WEB_E_MISSING_REQUIRED_ATTRIBUTE", "The required attribute was not found"),
        [0x83750005u] = new("WEB_E_UNEXPECTED_CONTENT", "The content of the response was not expected"),
        [0x83750006u] = new("WEB_E_RESOURCE_TOO_LARGE", "The response was larger than the maximum allowed size"),
        [0x83750007u] = new("WEB_E_INVALID_JSON_STRING", "The JSON string provided was not valid"),
        [0x83750008u] = new("WEB_E_INVALID_JSON_NUMBER", "The JSON number provided was not valid"),
        [0x83750009u] = new("WEB_E_JSON_VALUE_NOT_FOUND", "The JSON value was not found"),
    };

    private static readonly IReadOnlyDictionary<uint, WindowsMlSdkResult> WindowsMlSdkResults = new Dictionary<uint, WindowsMlSdkResult>
    {
        [0x88900001u] = new("WINML_ERR_INVALID_DEVICE", "The device is invalid or does not support machine learning"),
        [0x88900002u] = new("WINML_ERR_INVALID_BINDING", "The binding is incomplete or does not match the input/output description"),
        [0x88900003u] = new("WINML_ERR_VALUE_NOTFOUND", "An attempt was made to bind an unknown input or output"),
        [0x88900004u] = new("WINML_ERR_SIZE_MISMATCH", "The size of the buffer provided for a bound variable is invalid"),
    };
}
