/*
 * Lists the error categories a Noah exception can carry, grouped by numeric block: file handling
 * from 0, connection from 201, manager from 401, log from 501, Noah 500 from 600, REST from 700
 * and identity manager from 800. The enum is marked Serializable and every member has an explicit
 * value, so renaming a member keeps its number, but changing a number changes which member a
 * stored or received integer maps to.
 */
namespace ModuleApiProxyLib;

[System.Serializable]
public enum NoahExceptionType
{
	// File Handling Errors
	NoAditionalInfo = 0,
	WriteLockExpected = 1,
	ModulesActive = 2,
	InstanceIDNotSet = 3,
	/// <summary>
	/// Values need not be consecutive within a block: this one jumps from 3 to 101, and connection
	/// errors continue at 301 after 201.
	/// </summary>
	LockTimeout = 101,

	//Connection Errors
	UserLoginCanceled = 201,
	ClientSwitchInProgress = 301,
	UserManagerConnectFailed = 302,
	UserMangerMissingIFImplementation = 303,
	PatientManagerConnectFailed = 304,
	PatientMangerMissingIFImplementation = 305,
	IllegalCallbackIF = 306,
	AnotherWindowsUserUsesNoah = 307,
	NoPreferredManager = 308,
	ApplicationNotPreferredManager = 309,
	AlreadyConnectedToAnotherServer = 310,
	NoahConsoleConnectFailed = 311,
	ClientServerMismatch = 312,
	ServerConnectionClosing = 313,
	ServerIsLocked = 314,
	IllegalNoahAppType = 315,
	IllegalConnection = 316,
	ServerConnectionLostReconnecting = 317,
	IsConnectedToNoahClient = 318,
	IsNotConnectedToNoahClient = 319,
	TooManyApplicationsConnected = 320,
	ConnectionStateInternalError = 321,
	CanNotConnectToServer = 322,
	ServerConnectionLost = 323,
	IllegalSettingValue = 324,

	//Manager Errors
	NoCurrentClient = 401,
	ClientIsSet = 402,
	ModulesIsConnected = 403,
	MustBeConnectedToLocalHost = 404,

	//Log Errors
	HIPAALogInterfaceNotImplemented = 501,
	IllegalTypeOrAssemplyWhenDeserialize = 502,
	IllegalFileHeader = 503,
	IllegalRecordHeader = 504,

	//Noah 500 Errors
	Noah500ActionValidationFailed = 600,
	ModuleReadyforClientInstall = 601,
	SetupFileIsNotValid = 602,
	CSVImportFieldOutOfRange = 603,

	//Noah REST Errors
	RESTMissingToken = 700,
	RESTAuthorizationFailed = 701,
	RESTEncodedTokenError = 702,
	RESTMissingConnectionGUID = 703,

	//Identity Manager Errors
	PasswordResetFailed = 800,
	ChangeEmailFailed = 801,
	ChangeUserActiveStatusFailed = 802,
	ChangeMetaDataNotAllowed = 803,
	/// <summary>
	/// The last three values use the 5000 range while still sitting after the identity manager
	/// entries.
	/// </summary>
	EntityUpdatedByAnother = 5000,
	HTTPUnauthorized = 5001,
	AnotherUserLoggedIn = 5002
}
