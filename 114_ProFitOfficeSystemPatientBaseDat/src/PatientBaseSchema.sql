-- The PatientBase database: its tables and the stored procedures the SQL data provider (114) and the
-- imports (002) call. PatientBaseSqlServer runs it (batches split on
-- GO lines) when it creates a database and when it brings one to the latest schema: tables are made
-- only when missing, procedures are dropped and made again.
-- Errors the program reads: 65004 wrong password, 65008 deactivated user, 65012 session expired.

IF OBJECT_ID(N'dbo.DatabaseSettings') IS NULL
CREATE TABLE dbo.DatabaseSettings (
    SettingName varchar(100) NOT NULL PRIMARY KEY,
    StringValue nvarchar(max) NULL,
    IntValue int NULL,
    Description nvarchar(500) NULL);

IF OBJECT_ID(N'dbo.Company') IS NULL
CREATE TABLE dbo.Company (
    CompanyId uniqueidentifier NOT NULL PRIMARY KEY,
    EncryptionKey nvarchar(max) NOT NULL);

IF OBJECT_ID(N'dbo.Machine') IS NULL
CREATE TABLE dbo.Machine (
    MachineID uniqueidentifier NOT NULL PRIMARY KEY,
    FriendlyName nvarchar(200) NULL,
    Authorized bit NOT NULL DEFAULT 1);

IF OBJECT_ID(N'dbo.Users') IS NULL
CREATE TABLE dbo.Users (
    ID uniqueidentifier NOT NULL PRIMARY KEY DEFAULT NEWID(),
    Username nvarchar(100) NOT NULL UNIQUE,
    Password nvarchar(256) NOT NULL,
    FirstName nvarchar(100) NULL,
    LastName nvarchar(100) NULL,
    Role smallint NOT NULL,
    Active bit NOT NULL DEFAULT 1,
    EULASigned bit NOT NULL DEFAULT 0,
    LastModifiedBy uniqueidentifier NULL,
    LastModifiedDate datetime NOT NULL DEFAULT GETUTCDATE());

IF OBJECT_ID(N'dbo.Sessions') IS NULL
CREATE TABLE dbo.Sessions (
    SessionToken uniqueidentifier NOT NULL PRIMARY KEY,
    UserId uniqueidentifier NOT NULL REFERENCES dbo.Users(ID),
    LoginDate datetime NOT NULL DEFAULT GETUTCDATE());

IF OBJECT_ID(N'dbo.Clients') IS NULL
CREATE TABLE dbo.Clients (
    ID uniqueidentifier NOT NULL PRIMARY KEY DEFAULT NEWID(),
    ParentID uniqueidentifier NULL,
    CompanyID uniqueidentifier NULL,
    MachineID uniqueidentifier NULL,
    OriginalMachineID uniqueidentifier NULL,
    FirstName nvarchar(100) NULL,
    LastName nvarchar(100) NOT NULL,
    MiddleName nvarchar(100) NULL,
    Gender smallint NOT NULL DEFAULT 0,
    SocialSecurityNumber varbinary(max) NULL,
    Occupation nvarchar(200) NULL,
    Birthdate varbinary(max) NULL,
    HomePhone varbinary(max) NULL,
    MobilePhone varbinary(max) NULL,
    WorkPhone varbinary(max) NULL,
    AddressLine1 varbinary(max) NULL,
    AddressLine2 varbinary(max) NULL,
    City varbinary(max) NULL,
    State nvarchar(100) NULL,
    PostalCode varbinary(max) NULL,
    Country nvarchar(100) NULL,
    EmailAddress varbinary(max) NULL,
    Comments nvarchar(max) NULL,
    Active bit NOT NULL DEFAULT 1,
    Unlinked bit NOT NULL DEFAULT 0,
    MergedWithParent bit NOT NULL DEFAULT 0,
    ImportedFromPH bit NOT NULL DEFAULT 0,
    MostRecentActionDate datetime NULL,
    LastModifiedBy uniqueidentifier NULL,
    LastModifiedDate datetime NOT NULL DEFAULT GETUTCDATE());

IF OBJECT_ID(N'dbo.Actions') IS NULL
CREATE TABLE dbo.Actions (
    ID uniqueidentifier NOT NULL PRIMARY KEY DEFAULT NEWID(),
    Client uniqueidentifier NOT NULL REFERENCES dbo.Clients(ID),
    OriginalClient uniqueidentifier NULL,
    OriginalID uniqueidentifier NULL,
    Description nvarchar(max) NULL,
    ActionGroup datetime NOT NULL,
    ModuleID int NOT NULL,
    SerialNumber nvarchar(100) NULL,
    DataType_Code int NOT NULL,
    DataType_Format int NOT NULL,
    DataType_FormatExt int NOT NULL,
    PublicData nvarchar(max) NULL,
    PrivateData nvarchar(max) NULL,
    MachineID uniqueidentifier NULL,
    LastModifiedBy uniqueidentifier NULL,
    LastModifiedDate datetime NOT NULL DEFAULT GETUTCDATE());

IF OBJECT_ID(N'dbo.ClientsRecent') IS NULL
CREATE TABLE dbo.ClientsRecent (
    ID uniqueidentifier NOT NULL PRIMARY KEY DEFAULT NEWID(),
    Client uniqueidentifier NOT NULL REFERENCES dbo.Clients(ID),
    UserID uniqueidentifier NOT NULL REFERENCES dbo.Users(ID),
    UseDate datetime NOT NULL);

IF OBJECT_ID(N'dbo.FittingPreferences') IS NULL
CREATE TABLE dbo.FittingPreferences (
    ID uniqueidentifier NOT NULL PRIMARY KEY DEFAULT NEWID(),
    ModuleID nvarchar(100) NOT NULL,
    UserID uniqueidentifier NOT NULL REFERENCES dbo.Users(ID),
    BlobData nvarchar(max) NULL);

IF OBJECT_ID(N'dbo.SyncResults') IS NULL
CREATE TABLE dbo.SyncResults (
    ID int IDENTITY PRIMARY KEY,
    Status smallint NOT NULL,
    StartTime datetime NOT NULL,
    EndTime datetime NOT NULL,
    DownloadChangesApplied int NOT NULL,
    DownloadChangesFailed int NOT NULL,
    UploadChangesApplied int NOT NULL,
    UploadChangesFailed int NOT NULL,
    Message nvarchar(max) NULL);
GO

-- Procedures, functions and views are made again on every run.
DECLARE @name sysname, @type char(2);
DECLARE objects CURSOR LOCAL FOR
    SELECT name, type FROM sys.objects WHERE (type = 'P' AND name LIKE 'usp[_]%') OR name IN ('fn_SessionUser', 'ClientList');
OPEN objects;
FETCH NEXT FROM objects INTO @name, @type;
WHILE @@FETCH_STATUS = 0
BEGIN
    EXEC (N'DROP ' + CASE @type WHEN 'P' THEN N'PROCEDURE' WHEN 'V' THEN N'VIEW' ELSE N'FUNCTION' END + N' dbo.' + @name);
    FETCH NEXT FROM objects INTO @name, @type;
END
CLOSE objects;
DEALLOCATE objects;
GO

CREATE FUNCTION dbo.fn_SessionUser(@sessionToken uniqueidentifier) RETURNS uniqueidentifier AS
BEGIN
    RETURN (SELECT s.UserId FROM dbo.Sessions s JOIN dbo.Users u ON u.ID = s.UserId WHERE s.SessionToken = @sessionToken AND u.Active = 1);
END
GO

CREATE VIEW dbo.ClientList AS
SELECT c.ID AS Id, c.ParentID AS ParentId, c.CompanyID AS CompanyId, c.FirstName, c.LastName, c.Birthdate AS BirthDate, c.Gender, c.Active,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.Clients k WHERE k.ParentID = c.ID) THEN 1 ELSE 0 END AS bit) AS HasChildren,
    CAST(CASE WHEN c.MachineID IS NULL OR c.MachineID = (SELECT TRY_CAST(StringValue AS uniqueidentifier) FROM dbo.DatabaseSettings WHERE SettingName = 'MachineId') THEN 1 ELSE 0 END AS bit) AS IsLocal,
    c.ImportedFromPH,
    (SELECT COUNT(DISTINCT a.ActionGroup) FROM dbo.Actions a WHERE a.Client = c.ID) AS SessionCount,
    c.MergedWithParent
FROM dbo.Clients c;
GO

CREATE PROCEDURE dbo.usp_GetDatabaseSetting @settingName varchar(100) AS
    SELECT ISNULL(StringValue, CAST(IntValue AS nvarchar(20))) FROM dbo.DatabaseSettings WHERE SettingName = @settingName;
GO

CREATE PROCEDURE dbo.usp_UpdateDatabaseSettingString @settingName varchar(100), @settingValue nvarchar(max), @settingDescription nvarchar(500) = NULL AS
    UPDATE dbo.DatabaseSettings SET StringValue = @settingValue, Description = ISNULL(@settingDescription, Description) WHERE SettingName = @settingName;
    IF @@ROWCOUNT = 0 INSERT dbo.DatabaseSettings (SettingName, StringValue, Description) VALUES (@settingName, @settingValue, @settingDescription);
GO

CREATE PROCEDURE dbo.usp_UpdateDatabaseSettingInt @settingName varchar(100), @settingValue int, @settingDescription nvarchar(500) = NULL AS
    UPDATE dbo.DatabaseSettings SET IntValue = @settingValue, Description = ISNULL(@settingDescription, Description) WHERE SettingName = @settingName;
    IF @@ROWCOUNT = 0 INSERT dbo.DatabaseSettings (SettingName, IntValue, Description) VALUES (@settingName, @settingValue, @settingDescription);
GO

CREATE PROCEDURE dbo.usp_pbExportDatabaseSettings AS
    SELECT SettingName, StringValue, IntValue, Description FROM dbo.DatabaseSettings;
GO

CREATE PROCEDURE dbo.usp_PbImportDatabaseSetting @settingName varchar(100), @StringValue nvarchar(max) = NULL, @IntValue int = NULL, @Description nvarchar(500) = NULL AS
    DELETE dbo.DatabaseSettings WHERE SettingName = @settingName;
    INSERT dbo.DatabaseSettings (SettingName, StringValue, IntValue, Description) VALUES (@settingName, @StringValue, @IntValue, @Description);
GO

CREATE PROCEDURE dbo.usp_MarkDatabaseCloudEnabled AS
    EXEC dbo.usp_UpdateDatabaseSettingString 'SyncWithCloud', N'1';
GO

CREATE PROCEDURE dbo.usp_MarkDatabaseCloudDisabled AS
    EXEC dbo.usp_UpdateDatabaseSettingString 'SyncWithCloud', N'0';
GO

CREATE PROCEDURE dbo.usp_IsMachineAuthorized AS
    SELECT CAST(CASE
        WHEN ISNULL((SELECT StringValue FROM dbo.DatabaseSettings WHERE SettingName = 'SyncWithCloud'), N'0') = N'0' THEN 1
        WHEN EXISTS (SELECT 1 FROM dbo.Machine m JOIN dbo.DatabaseSettings s ON s.SettingName = 'MachineId' AND TRY_CAST(s.StringValue AS uniqueidentifier) = m.MachineID WHERE m.Authorized = 1) THEN 1
        ELSE 0 END AS bit);
GO

CREATE PROCEDURE dbo.usp_LoadCompanyData AS
    SELECT TOP (1) CompanyId, EncryptionKey, DB_NAME() AS [Database] FROM dbo.Company;
GO

CREATE PROCEDURE dbo.usp_PrepareForImport @companyId uniqueidentifier, @encryptionKey nvarchar(max) AS
    DELETE dbo.ClientsRecent; DELETE dbo.FittingPreferences; DELETE dbo.Actions; DELETE dbo.Clients; DELETE dbo.Sessions; DELETE dbo.Users;
    DELETE dbo.Company;
    INSERT dbo.Company (CompanyId, EncryptionKey) VALUES (@companyId, @encryptionKey);
GO

CREATE PROCEDURE dbo.usp_PrepareForInitialSync @companyId uniqueidentifier, @machineId uniqueidentifier, @encryptionKey nvarchar(max) AS
    EXEC dbo.usp_PrepareForImport @companyId, @encryptionKey;
    DELETE dbo.Machine;
    INSERT dbo.Machine (MachineID, FriendlyName, Authorized) VALUES (@machineId, HOST_NAME(), 1);
    DECLARE @machine nvarchar(36) = CAST(@machineId AS nvarchar(36));
    EXEC dbo.usp_UpdateDatabaseSettingString 'MachineId', @machine;
GO

CREATE PROCEDURE dbo.usp_OptimizeDatabase AS
    EXEC sp_updatestats;
GO

CREATE PROCEDURE dbo.usp_GetLastModifiedDate AS
    SELECT MAX(d) FROM (SELECT MAX(LastModifiedDate) FROM dbo.Clients UNION ALL SELECT MAX(LastModifiedDate) FROM dbo.Actions
        UNION ALL SELECT MAX(LastModifiedDate) FROM dbo.Users) AS x(d);
GO

CREATE PROCEDURE dbo.usp_GetLastSyncResult AS
    SELECT TOP (1) Status, StartTime, EndTime, DownloadChangesApplied, DownloadChangesFailed, UploadChangesApplied, UploadChangesFailed, Message
    FROM dbo.SyncResults ORDER BY EndTime DESC;
GO

-- Users and sessions

CREATE PROCEDURE dbo.usp_Login @username varchar(100), @password varchar(256) AS
    DECLARE @userId uniqueidentifier, @active bit;
    SELECT @userId = ID, @active = Active FROM dbo.Users WHERE Username = @username AND Password = @password;
    IF @userId IS NULL RETURN;
    IF @active = 0 THROW 65008, N'The user account is deactivated.', 1;
    DECLARE @sessionToken uniqueidentifier = NEWID();
    INSERT dbo.Sessions (SessionToken, UserId) VALUES (@sessionToken, @userId);
    EXEC dbo.usp_UpdateDatabaseSettingString 'MostRecentUsername', @username;
    SELECT u.ID AS UserId, @sessionToken AS SessionToken, u.Role, u.EULASigned,
        CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.Clients) THEN 1 ELSE 0 END AS bit) AS PatientsExist
    FROM dbo.Users u WHERE u.ID = @userId;
GO

CREATE PROCEDURE dbo.usp_Logout @sessionToken uniqueidentifier AS
    DELETE dbo.Sessions WHERE SessionToken = @sessionToken;
GO

CREATE PROCEDURE dbo.usp_GetMostRecentUsername AS
    SELECT StringValue FROM dbo.DatabaseSettings WHERE SettingName = 'MostRecentUsername';
GO

CREATE PROCEDURE dbo.usp_GetUserCountInfo AS
    SELECT COUNT(*) AS UserCount, SUM(CASE WHEN Role = 2 THEN 0 ELSE 1 END) AS NonAdminCount FROM dbo.Users WHERE Active = 1;
GO

CREATE PROCEDURE dbo.usp_AddUser @username nvarchar(100), @password nvarchar(256), @firstName nvarchar(100), @lastName nvarchar(100), @role smallint,
    @eulaSigned bit, @sessionToken uniqueidentifier AS
    DECLARE @by uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @by IS NULL THROW 65012, N'The session has expired.', 1;
    DECLARE @id uniqueidentifier = NEWID();
    INSERT dbo.Users (ID, Username, Password, FirstName, LastName, Role, EULASigned, LastModifiedBy) VALUES (@id, @username, @password, @firstName, @lastName, @role, @eulaSigned, @by);
    SELECT ID, Username, FirstName, LastName, Role, Active, EULASigned FROM dbo.Users WHERE ID = @id;
GO

CREATE PROCEDURE dbo.usp_UpdateUser @id uniqueidentifier, @username nvarchar(100), @firstName nvarchar(100), @lastName nvarchar(100), @role smallint,
    @active bit, @sessionToken uniqueidentifier AS
    DECLARE @by uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @by IS NULL THROW 65012, N'The session has expired.', 1;
    UPDATE dbo.Users SET Username = @username, FirstName = @firstName, LastName = @lastName, Role = @role, Active = @active,
        LastModifiedBy = @by, LastModifiedDate = GETUTCDATE() WHERE ID = @id;
    SELECT ID, Username, FirstName, LastName, Role, Active, EULASigned FROM dbo.Users WHERE ID = @id;
GO

CREATE PROCEDURE dbo.usp_IsUsernameAvailable @username nvarchar(100), @sessionToken uniqueidentifier AS
    IF dbo.fn_SessionUser(@sessionToken) IS NULL THROW 65012, N'The session has expired.', 1;
    SELECT CASE WHEN EXISTS (SELECT 1 FROM dbo.Users WHERE Username = @username) THEN 0 ELSE 1 END;
GO

CREATE PROCEDURE dbo.usp_GetUserList @sessionToken uniqueidentifier AS
    IF dbo.fn_SessionUser(@sessionToken) IS NULL THROW 65012, N'The session has expired.', 1;
    SELECT ID, Username, FirstName, LastName, Role, Active, EULASigned FROM dbo.Users ORDER BY Username;
GO

CREATE PROCEDURE dbo.usp_TechSupportGetUserList AS
    SELECT ID, Username, FirstName, LastName, Role, Active, EULASigned FROM dbo.Users ORDER BY Username;
GO

CREATE PROCEDURE dbo.usp_GetUserData @id uniqueidentifier, @sessionToken uniqueidentifier AS
    IF dbo.fn_SessionUser(@sessionToken) IS NULL THROW 65012, N'The session has expired.', 1;
    SELECT ID, Username, FirstName, LastName, Role, Active, EULASigned FROM dbo.Users WHERE ID = @id;
GO

CREATE PROCEDURE dbo.usp_UpdateUserPassword @id uniqueidentifier, @existingPassword nvarchar(256), @newPassword nvarchar(256), @sessionToken uniqueidentifier AS
    IF dbo.fn_SessionUser(@sessionToken) IS NULL THROW 65012, N'The session has expired.', 1;
    IF NOT EXISTS (SELECT 1 FROM dbo.Users WHERE ID = @id AND Password = @existingPassword) THROW 65004, N'The password is not correct.', 1;
    UPDATE dbo.Users SET Password = @newPassword, LastModifiedDate = GETUTCDATE() WHERE ID = @id;
GO

CREATE PROCEDURE dbo.usp_UpdateUserPasswordByUsername @username nvarchar(100), @existingPassword nvarchar(256), @newPassword nvarchar(256) AS
    IF NOT EXISTS (SELECT 1 FROM dbo.Users WHERE Username = @username AND Password = @existingPassword) THROW 65004, N'The password is not correct.', 1;
    IF EXISTS (SELECT 1 FROM dbo.Users WHERE Username = @username AND Active = 0) THROW 65008, N'The user account is deactivated.', 1;
    UPDATE dbo.Users SET Password = @newPassword, LastModifiedDate = GETUTCDATE() WHERE Username = @username;
GO

CREATE PROCEDURE dbo.usp_TechSupportUpdateUserPassword @userId uniqueidentifier, @username nvarchar(100), @newPassword nvarchar(256) AS
    UPDATE dbo.Users SET Password = @newPassword, LastModifiedDate = GETUTCDATE() WHERE ID = @userId AND Username = @username;
GO

CREATE PROCEDURE dbo.usp_ResetUserPassword @id uniqueidentifier, @newPassword nvarchar(256), @sessionToken uniqueidentifier AS
    DECLARE @by uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @by IS NULL THROW 65012, N'The session has expired.', 1;
    UPDATE dbo.Users SET Password = @newPassword, LastModifiedBy = @by, LastModifiedDate = GETUTCDATE() WHERE ID = @id;
GO

CREATE PROCEDURE dbo.usp_IsPasswordValidForUser @id uniqueidentifier, @password nvarchar(256), @sessionToken uniqueidentifier AS
    IF dbo.fn_SessionUser(@sessionToken) IS NULL THROW 65012, N'The session has expired.', 1;
    SELECT COUNT(*) FROM dbo.Users WHERE ID = @id AND Password = @password;
GO

CREATE PROCEDURE dbo.usp_AcceptEulaForUser @userId uniqueidentifier, @sessionToken uniqueidentifier AS
    IF dbo.fn_SessionUser(@sessionToken) IS NULL THROW 65012, N'The session has expired.', 1;
    UPDATE dbo.Users SET EULASigned = 1 WHERE ID = @userId;
GO

CREATE PROCEDURE dbo.usp_GetUserPreferences @moduleId nvarchar(100), @sessionToken uniqueidentifier AS
    DECLARE @userId uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @userId IS NULL THROW 65012, N'The session has expired.', 1;
    SELECT ID, ModuleID, UserId, BlobData FROM dbo.FittingPreferences WHERE ModuleID = @moduleId AND UserID = @userId;
GO

CREATE PROCEDURE dbo.usp_SaveUserPreferences @moduleId nvarchar(100), @blobData nvarchar(max), @sessionToken uniqueidentifier AS
    DECLARE @userId uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @userId IS NULL THROW 65012, N'The session has expired.', 1;
    UPDATE dbo.FittingPreferences SET BlobData = @blobData WHERE ModuleID = @moduleId AND UserID = @userId;
    IF @@ROWCOUNT = 0 INSERT dbo.FittingPreferences (ModuleID, UserID, BlobData) VALUES (@moduleId, @userId, @blobData);
GO

-- Clients

CREATE PROCEDURE dbo.usp_SearchClientList @searchValue nvarchar(200) = NULL, @birthdate varbinary(max) = NULL, @startingRecord int,
    @maxRecordsToReturn int, @sessionToken uniqueidentifier AS
    IF dbo.fn_SessionUser(@sessionToken) IS NULL THROW 65012, N'The session has expired.', 1;
    EXEC dbo.usp_PerformClientListSearch @searchValue, @startingRecord, @maxRecordsToReturn, @birthdate;
GO

CREATE PROCEDURE dbo.usp_PerformClientListSearch @searchValue nvarchar(200) = NULL, @startingRecord int, @maxRecordsToReturn int, @birthdate varbinary(max) = NULL AS
    SELECT *, ROW_NUMBER() OVER (ORDER BY LastName, FirstName) AS RowNumber INTO #found FROM dbo.ClientList
    WHERE ParentId IS NULL AND MergedWithParent = 0
        AND (@birthdate IS NULL OR BirthDate = @birthdate)
        AND (ISNULL(@searchValue, N'') = N'' OR FirstName LIKE @searchValue + N'%' OR LastName LIKE @searchValue + N'%'
             OR FirstName + N' ' + LastName LIKE @searchValue + N'%' OR LastName + N', ' + FirstName LIKE @searchValue + N'%');
    SELECT Id, ParentId, CompanyId, FirstName, LastName, BirthDate, Gender, Active, HasChildren, IsLocal, ImportedFromPH, SessionCount
    FROM #found WHERE RowNumber BETWEEN @startingRecord AND @startingRecord + @maxRecordsToReturn - 1 ORDER BY RowNumber;
    SELECT COUNT(*) AS TotalRows, ISNULL(SUM(CAST(IsLocal AS int)), 0) AS LocalRows FROM #found;
GO

CREATE PROCEDURE dbo.usp_GetRecentClients @startingRecord int, @maxRecordsToReturn int, @sessionToken uniqueidentifier AS
    DECLARE @userId uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @userId IS NULL THROW 65012, N'The session has expired.', 1;
    SELECT l.*, ROW_NUMBER() OVER (ORDER BY r.UseDate DESC) AS RowNumber INTO #found
    FROM dbo.ClientList l JOIN dbo.ClientsRecent r ON r.Client = l.Id AND r.UserID = @userId WHERE l.MergedWithParent = 0;
    SELECT Id, ParentId, CompanyId, FirstName, LastName, BirthDate, Gender, Active, HasChildren, IsLocal, ImportedFromPH, SessionCount
    FROM #found WHERE RowNumber BETWEEN @startingRecord AND @startingRecord + @maxRecordsToReturn - 1 ORDER BY RowNumber;
    SELECT COUNT(*) AS TotalRows, ISNULL(SUM(CAST(IsLocal AS int)), 0) AS LocalRows FROM #found;
GO

CREATE PROCEDURE dbo.usp_GetClientDetails @id uniqueidentifier, @sessionToken uniqueidentifier AS
    IF dbo.fn_SessionUser(@sessionToken) IS NULL THROW 65012, N'The session has expired.', 1;
    SELECT c.ID, c.ParentID, c.CompanyID AS CompanyId, c.FirstName, c.LastName, c.Birthdate AS BirthDate, c.HomePhone, c.MobilePhone, c.WorkPhone,
        c.MiddleName, c.Gender, c.SocialSecurityNumber, c.Occupation, c.AddressLine1, c.AddressLine2, c.City, c.State, c.PostalCode, c.Country,
        c.EmailAddress, c.Comments, c.Active, l.HasChildren, c.Unlinked, c.LastModifiedDate, ISNULL(c.LastModifiedBy, CAST(0x0 AS uniqueidentifier)) AS LastModifiedBy,
        u.FirstName AS LastModifiedByFirstName, u.LastName AS LastModifiedByLastName
    FROM dbo.Clients c JOIN dbo.ClientList l ON l.Id = c.ID LEFT JOIN dbo.Users u ON u.ID = c.LastModifiedBy
    WHERE c.ID = @id;
GO

CREATE PROCEDURE dbo.usp_AddClient @firstName nvarchar(100) = NULL, @lastName nvarchar(100), @middleName nvarchar(100) = NULL, @gender smallint = 0,
    @socialSecurityNumber varbinary(max) = NULL, @occupation nvarchar(200) = NULL, @birthdate varbinary(max) = NULL, @homePhone varbinary(max) = NULL,
    @mobilePhone varbinary(max) = NULL, @workPhone varbinary(max) = NULL, @addressLine1 varbinary(max) = NULL, @addressLine2 varbinary(max) = NULL,
    @city varbinary(max) = NULL, @state nvarchar(100) = NULL, @postalCode varbinary(max) = NULL, @country nvarchar(100) = NULL,
    @emailAddress varbinary(max) = NULL, @comments nvarchar(max) = NULL, @sessionToken uniqueidentifier AS
    DECLARE @by uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @by IS NULL THROW 65012, N'The session has expired.', 1;
    DECLARE @id uniqueidentifier = NEWID();
    INSERT dbo.Clients (ID, CompanyID, MachineID, FirstName, LastName, MiddleName, Gender, SocialSecurityNumber, Occupation, Birthdate, HomePhone, MobilePhone,
        WorkPhone, AddressLine1, AddressLine2, City, State, PostalCode, Country, EmailAddress, Comments, LastModifiedBy)
    VALUES (@id, (SELECT TOP (1) CompanyId FROM dbo.Company), (SELECT TRY_CAST(StringValue AS uniqueidentifier) FROM dbo.DatabaseSettings WHERE SettingName = 'MachineId'),
        @firstName, @lastName, @middleName, @gender, @socialSecurityNumber, @occupation, @birthdate, @homePhone, @mobilePhone,
        @workPhone, @addressLine1, @addressLine2, @city, @state, @postalCode, @country, @emailAddress, @comments, @by);
    SELECT @id;
GO

CREATE PROCEDURE dbo.usp_UpdateClient @id uniqueidentifier, @firstName nvarchar(100) = NULL, @lastName nvarchar(100), @middleName nvarchar(100) = NULL,
    @gender smallint = 0, @socialSecurityNumber varbinary(max) = NULL, @occupation nvarchar(200) = NULL, @birthdate varbinary(max) = NULL,
    @homePhone varbinary(max) = NULL, @mobilePhone varbinary(max) = NULL, @workPhone varbinary(max) = NULL, @addressLine1 varbinary(max) = NULL,
    @addressLine2 varbinary(max) = NULL, @city varbinary(max) = NULL, @state nvarchar(100) = NULL, @postalCode varbinary(max) = NULL,
    @country nvarchar(100) = NULL, @emailAddress varbinary(max) = NULL, @comments nvarchar(max) = NULL, @sessionToken uniqueidentifier AS
    DECLARE @by uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @by IS NULL THROW 65012, N'The session has expired.', 1;
    UPDATE dbo.Clients SET FirstName = @firstName, LastName = @lastName, MiddleName = @middleName, Gender = @gender, SocialSecurityNumber = @socialSecurityNumber,
        Occupation = @occupation, Birthdate = @birthdate, HomePhone = @homePhone, MobilePhone = @mobilePhone, WorkPhone = @workPhone,
        AddressLine1 = @addressLine1, AddressLine2 = @addressLine2, City = @city, State = @state, PostalCode = @postalCode, Country = @country,
        EmailAddress = @emailAddress, Comments = @comments, LastModifiedBy = @by, LastModifiedDate = GETUTCDATE()
    WHERE ID = @id;
GO

CREATE PROCEDURE dbo.usp_ActivateClient @id uniqueidentifier, @sessionToken uniqueidentifier AS
    DECLARE @by uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @by IS NULL THROW 65012, N'The session has expired.', 1;
    UPDATE dbo.Clients SET Active = 1, LastModifiedBy = @by, LastModifiedDate = GETUTCDATE() WHERE ID = @id;
GO

CREATE PROCEDURE dbo.usp_DeactivateClient @id uniqueidentifier, @sessionToken uniqueidentifier AS
    DECLARE @by uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @by IS NULL THROW 65012, N'The session has expired.', 1;
    UPDATE dbo.Clients SET Active = 0, LastModifiedBy = @by, LastModifiedDate = GETUTCDATE() WHERE ID = @id;
GO

CREATE PROCEDURE dbo.usp_SelectClient @id uniqueidentifier, @sessionToken uniqueidentifier AS
    DECLARE @userId uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @userId IS NULL THROW 65012, N'The session has expired.', 1;
    UPDATE dbo.ClientsRecent SET UseDate = GETUTCDATE() WHERE Client = @id AND UserID = @userId;
    IF @@ROWCOUNT = 0 INSERT dbo.ClientsRecent (Client, UserID, UseDate) VALUES (@id, @userId, GETUTCDATE());
GO

CREATE PROCEDURE dbo.usp_LinkClients @parentId uniqueidentifier, @childId uniqueidentifier, @sessionToken uniqueidentifier AS
    DECLARE @by uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @by IS NULL THROW 65012, N'The session has expired.', 1;
    UPDATE dbo.Clients SET ParentID = @parentId, Unlinked = 0, LastModifiedBy = @by, LastModifiedDate = GETUTCDATE() WHERE ID = @childId;
GO

CREATE PROCEDURE dbo.usp_UnlinkChildFromParent @childId uniqueidentifier, @sessionToken uniqueidentifier AS
    DECLARE @by uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @by IS NULL THROW 65012, N'The session has expired.', 1;
    UPDATE dbo.Clients SET ParentID = NULL, Unlinked = 1, MergedWithParent = 0, LastModifiedBy = @by, LastModifiedDate = GETUTCDATE() WHERE ID = @childId;
GO

CREATE PROCEDURE dbo.usp_MergeChildWithParent @parentId uniqueidentifier, @childId uniqueidentifier, @sessionToken uniqueidentifier AS
    DECLARE @by uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @by IS NULL THROW 65012, N'The session has expired.', 1;
    UPDATE dbo.Actions SET OriginalClient = Client, Client = @parentId, LastModifiedBy = @by, LastModifiedDate = GETUTCDATE() WHERE Client = @childId;
    UPDATE dbo.Clients SET ParentID = @parentId, MergedWithParent = 1, Active = 0, LastModifiedBy = @by, LastModifiedDate = GETUTCDATE() WHERE ID = @childId;
GO

CREATE PROCEDURE dbo.usp_GetChildrenOfClient @parentId uniqueidentifier, @sessionToken uniqueidentifier AS
    IF dbo.fn_SessionUser(@sessionToken) IS NULL THROW 65012, N'The session has expired.', 1;
    EXEC dbo.usp_GetChildrenOfClientForPreview @parentId;
GO

CREATE PROCEDURE dbo.usp_GetChildrenOfClientForPreview @parentId uniqueidentifier AS
    SELECT Id, ParentId, CompanyId, FirstName, LastName, BirthDate, Gender, Active, IsLocal, ImportedFromPH
    FROM dbo.ClientList WHERE ParentId = @parentId ORDER BY LastName, FirstName;
GO

CREATE PROCEDURE dbo.usp_GetClientListStatistics AS
    SELECT COUNT(*) AS TotalClientsCount, ISNULL(SUM(CAST(Active AS int)), 0) AS TotalActiveClientsCount,
        ISNULL(SUM(CASE WHEN Active = 1 AND ImportedFromPH = 1 THEN 1 ELSE 0 END), 0) AS ActiveClientsImportedFromPH
    FROM dbo.Clients;
GO

CREATE PROCEDURE dbo.usp_GetClientsForExport AS
    SELECT FirstName, LastName, Birthdate AS BirthDate, HomePhone, MobilePhone, WorkPhone, Gender, SocialSecurityNumber, Occupation,
        AddressLine1, AddressLine2, City, State, PostalCode, Country, EmailAddress, Comments
    FROM dbo.Clients WHERE MergedWithParent = 0 ORDER BY LastName, FirstName;
GO

-- Actions

CREATE PROCEDURE dbo.usp_WriteAction @clientId uniqueidentifier, @originalId uniqueidentifier = NULL, @description nvarchar(max) = NULL, @actionGroup datetime,
    @moduleId int, @serialNumber nvarchar(100) = NULL, @dataTypeCode int, @dataTypeFormat int, @dataTypeFormatExt int, @publicData nvarchar(max) = NULL,
    @privateData nvarchar(max) = NULL, @sessionToken uniqueidentifier AS
    DECLARE @by uniqueidentifier = dbo.fn_SessionUser(@sessionToken);
    IF @by IS NULL THROW 65012, N'The session has expired.', 1;
    DECLARE @id uniqueidentifier = NEWID();
    INSERT dbo.Actions (ID, Client, OriginalID, Description, ActionGroup, ModuleID, SerialNumber, DataType_Code, DataType_Format, DataType_FormatExt,
        PublicData, PrivateData, MachineID, LastModifiedBy)
    VALUES (@id, @clientId, @originalId, @description, @actionGroup, @moduleId, @serialNumber, @dataTypeCode, @dataTypeFormat, @dataTypeFormatExt,
        @publicData, @privateData, (SELECT TRY_CAST(StringValue AS uniqueidentifier) FROM dbo.DatabaseSettings WHERE SettingName = 'MachineId'), @by);
    UPDATE dbo.Clients SET MostRecentActionDate = GETUTCDATE() WHERE ID = @clientId;
    SELECT @id;
GO

CREATE PROCEDURE dbo.usp_GetActionListByActionGroup @clientId uniqueidentifier, @startDate datetime = NULL, @endDate datetime = NULL,
    @includePublicPrivateBlobs bit = 1, @sessionToken uniqueidentifier AS
    IF dbo.fn_SessionUser(@sessionToken) IS NULL THROW 65012, N'The session has expired.', 1;
    SELECT a.ID, a.Client, a.OriginalID, a.LastModifiedDate, a.ActionGroup, a.Description, a.ModuleID, a.SerialNumber, a.DataType_Code, a.DataType_Format,
        a.DataType_FormatExt, CASE WHEN @includePublicPrivateBlobs = 1 THEN a.PublicData END AS PublicData,
        CASE WHEN @includePublicPrivateBlobs = 1 THEN a.PrivateData END AS PrivateData,
        ISNULL(a.LastModifiedBy, CAST(0x0 AS uniqueidentifier)) AS LastModifiedBy, u.FirstName, u.LastName
    FROM dbo.Actions a LEFT JOIN dbo.Users u ON u.ID = a.LastModifiedBy
    WHERE a.Client = @clientId AND (@startDate IS NULL OR a.ActionGroup >= @startDate) AND (@endDate IS NULL OR a.ActionGroup <= @endDate)
    ORDER BY a.ActionGroup, a.LastModifiedDate;
GO

-- Export from one PatientBase database and import into another (the local and cloud imports)

CREATE PROCEDURE dbo.usp_PbExportUsers AS
    SELECT ID, Username, Password, FirstName, LastName, Role, Active, EULASigned, LastModifiedBy, LastModifiedDate FROM dbo.Users;
GO

CREATE PROCEDURE dbo.usp_PbExportClientList AS
    SELECT ID FROM dbo.Clients ORDER BY CASE WHEN ParentID IS NULL THEN 0 ELSE 1 END;
GO

CREATE PROCEDURE dbo.usp_PbExportClientData @clientId uniqueidentifier AS
    SELECT ID, ParentID, CompanyID, MachineID, OriginalMachineID, FirstName, LastName, MiddleName, Gender, SocialSecurityNumber, Occupation, Birthdate,
        HomePhone, MobilePhone, WorkPhone, AddressLine1, AddressLine2, City, State, PostalCode, Country, EmailAddress, Comments, Active, Unlinked,
        MergedWithParent, ImportedFromPH, MostRecentActionDate, LastModifiedBy, LastModifiedDate
    FROM dbo.Clients WHERE ID = @clientId;
GO

CREATE PROCEDURE dbo.usp_PbExportFittingActions @clientId uniqueidentifier AS
    SELECT ID, Client, OriginalClient, OriginalID, Description, ActionGroup, ModuleID, SerialNumber, DataType_Code, DataType_Format, DataType_FormatExt,
        PublicData, PrivateData, MachineID, LastModifiedBy, LastModifiedDate
    FROM dbo.Actions WHERE Client = @clientId;
GO

CREATE PROCEDURE dbo.usp_PbExportClientsRecent AS
    SELECT ID, Client, UserID, UseDate FROM dbo.ClientsRecent;
GO

CREATE PROCEDURE dbo.usp_PbExportFittingPreferences AS
    SELECT ID, ModuleID, UserID, BlobData FROM dbo.FittingPreferences;
GO

CREATE PROCEDURE dbo.usp_PbImportUser @id uniqueidentifier, @username nvarchar(100), @password nvarchar(256), @firstName nvarchar(100) = NULL,
    @lastName nvarchar(100) = NULL, @role smallint, @eulaSigned bit = 0, @active bit = 1, @lastModifiedBy uniqueidentifier = NULL,
    @lastModifiedDate datetime = NULL AS
    DELETE dbo.Users WHERE ID = @id;
    INSERT dbo.Users (ID, Username, Password, FirstName, LastName, Role, EULASigned, Active, LastModifiedBy, LastModifiedDate)
    VALUES (@id, @username, @password, @firstName, @lastName, @role, @eulaSigned, @active, @lastModifiedBy, ISNULL(@lastModifiedDate, GETUTCDATE()));
GO

CREATE PROCEDURE dbo.usp_PbImportClient @id uniqueidentifier, @parentId uniqueidentifier = NULL, @firstName nvarchar(100) = NULL, @lastName nvarchar(100),
    @middleName nvarchar(100) = NULL, @gender smallint = 0, @socialSecurityNumber varbinary(max) = NULL, @occupation nvarchar(200) = NULL,
    @birthdate varbinary(max) = NULL, @noBirthdateSet bit = 0, @dateTimeMinBirthdate varbinary(max) = NULL, @homePhone varbinary(max) = NULL,
    @mobilePhone varbinary(max) = NULL, @workPhone varbinary(max) = NULL, @addressLine1 varbinary(max) = NULL, @addressLine2 varbinary(max) = NULL,
    @city varbinary(max) = NULL, @state nvarchar(100) = NULL, @postalCode varbinary(max) = NULL, @country nvarchar(100) = NULL,
    @emailAddress varbinary(max) = NULL, @comments nvarchar(max) = NULL, @active bit = 1, @unlinked bit = 0, @mergedWithParent bit = 0,
    @lastModifiedBy uniqueidentifier = NULL, @lastModifiedDate datetime = NULL, @originalMachineId uniqueidentifier = NULL,
    @recentActivityDate datetime = NULL, @importedFromPH bit = 0 AS
    DELETE dbo.Clients WHERE ID = @id AND NOT EXISTS (SELECT 1 FROM dbo.Actions WHERE Client = @id);
    IF EXISTS (SELECT 1 FROM dbo.Clients WHERE ID = @id) RETURN;
    INSERT dbo.Clients (ID, ParentID, CompanyID, MachineID, OriginalMachineID, FirstName, LastName, MiddleName, Gender, SocialSecurityNumber, Occupation,
        Birthdate, HomePhone, MobilePhone, WorkPhone, AddressLine1, AddressLine2, City, State, PostalCode, Country, EmailAddress, Comments, Active,
        Unlinked, MergedWithParent, ImportedFromPH, MostRecentActionDate, LastModifiedBy, LastModifiedDate)
    VALUES (@id, @parentId, (SELECT TOP (1) CompanyId FROM dbo.Company), (SELECT TRY_CAST(StringValue AS uniqueidentifier) FROM dbo.DatabaseSettings WHERE SettingName = 'MachineId'),
        @originalMachineId, @firstName, @lastName, @middleName, @gender, @socialSecurityNumber, @occupation,
        CASE WHEN @noBirthdateSet = 1 THEN @dateTimeMinBirthdate ELSE @birthdate END, @homePhone, @mobilePhone, @workPhone, @addressLine1, @addressLine2,
        @city, @state, @postalCode, @country, @emailAddress, @comments, @active, @unlinked, @mergedWithParent, @importedFromPH, @recentActivityDate,
        @lastModifiedBy, ISNULL(@lastModifiedDate, GETUTCDATE()));
GO

CREATE PROCEDURE dbo.usp_PbImportFittingAction @id uniqueidentifier, @clientId uniqueidentifier, @originalId uniqueidentifier = NULL,
    @description nvarchar(max) = NULL, @actionGroup datetime, @moduleId int, @serialNumber nvarchar(100) = NULL, @dataTypeCode int, @dataTypeFormat int,
    @dataTypeFormatExt int, @publicData nvarchar(max) = NULL, @privateData nvarchar(max) = NULL, @lastModifiedBy uniqueidentifier = NULL,
    @lastModifiedDate datetime = NULL, @originalClient uniqueidentifier = NULL AS
    DELETE dbo.Actions WHERE ID = @id;
    INSERT dbo.Actions (ID, Client, OriginalClient, OriginalID, Description, ActionGroup, ModuleID, SerialNumber, DataType_Code, DataType_Format,
        DataType_FormatExt, PublicData, PrivateData, MachineID, LastModifiedBy, LastModifiedDate)
    VALUES (@id, @clientId, @originalClient, @originalId, @description, @actionGroup, @moduleId, @serialNumber, @dataTypeCode, @dataTypeFormat,
        @dataTypeFormatExt, @publicData, @privateData, (SELECT TRY_CAST(StringValue AS uniqueidentifier) FROM dbo.DatabaseSettings WHERE SettingName = 'MachineId'),
        @lastModifiedBy, ISNULL(@lastModifiedDate, GETUTCDATE()));
GO

CREATE PROCEDURE dbo.usp_PbImportClientsRecent @id uniqueidentifier, @clientId uniqueidentifier, @userId uniqueidentifier, @useDate datetime AS
    DELETE dbo.ClientsRecent WHERE ID = @id;
    INSERT dbo.ClientsRecent (ID, Client, UserID, UseDate) VALUES (@id, @clientId, @userId, @useDate);
GO

CREATE PROCEDURE dbo.usp_PbImportFittingPreference @id uniqueidentifier, @moduleId nvarchar(100), @userId uniqueidentifier, @blobData nvarchar(max) AS
    DELETE dbo.FittingPreferences WHERE ID = @id;
    INSERT dbo.FittingPreferences (ID, ModuleID, UserID, BlobData) VALUES (@id, @moduleId, @userId, @blobData);
GO

-- The accounts the program connects with (their logins are made by PatientBaseSqlServer.HardenAllSqlInstanceLogins).
IF SUSER_ID(N'PatientBaseUser') IS NOT NULL AND USER_ID(N'PatientBaseUser') IS NULL
    CREATE USER PatientBaseUser FOR LOGIN PatientBaseUser WITH DEFAULT_SCHEMA = dbo;
IF USER_ID(N'PatientBaseUser') IS NOT NULL
    GRANT EXECUTE TO PatientBaseUser;
IF SUSER_ID(N'PatientBaseSyncUser') IS NOT NULL AND USER_ID(N'PatientBaseSyncUser') IS NULL
    CREATE USER PatientBaseSyncUser FOR LOGIN PatientBaseSyncUser WITH DEFAULT_SCHEMA = dbo;
IF USER_ID(N'PatientBaseSyncUser') IS NOT NULL
    EXEC sp_addrolemember N'db_owner', N'PatientBaseSyncUser';
IF NOT EXISTS (SELECT 1 FROM dbo.DatabaseSettings WHERE SettingName = 'DatabaseId')
    INSERT dbo.DatabaseSettings (SettingName, StringValue) VALUES ('DatabaseId', CAST(NEWID() AS nvarchar(36)));
EXEC dbo.usp_UpdateDatabaseSettingString 'DatabaseVersion', N'1';
-- A new database is not joined to the cloud; the database list reads each database's state through this row.
IF NOT EXISTS (SELECT 1 FROM dbo.DatabaseSettings WHERE SettingName = 'SyncWithCloud')
    INSERT dbo.DatabaseSettings (SettingName, StringValue) VALUES ('SyncWithCloud', N'0');
GO
