CREATE TABLE AnnouncemetDatas (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    StudentId INT,
    ClassroomId INT,
    ClassroomName NVARCHAR(200),
    StudentImageUrl NVARCHAR(200),
    StudentSoundUrl NVARCHAR(200),
    AnnouncementClass BIT,
    StudentNameSurname NVARCHAR(200),
    StudentParentId INT,
    ParentId INT,
    ParentNameSurname NVARCHAR(200),
    ParentMobilePhone NVARCHAR(200),
    ParentImageUrl NVARCHAR(200),
    ParentIsActive BIT,
    ParentType NVARCHAR(200),
    SendSms BIT,
    IsParent BIT,
    CardNumber NVARCHAR(200),
    Password NVARCHAR(200)
)
GO
CREATE TABLE AppReports (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ReportName NVARCHAR(200),
    ReportValue NVARCHAR(MAX),
    UpdateTime DATETIME
)
GO
CREATE TABLE AppSettings (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    SetKey NVARCHAR(200),
    SetValue NVARCHAR(MAX),
    IsActive BIT
)
GO
CREATE TABLE Classrooms (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(200),
    StudentCount INT
)
GO
CREATE TABLE ClassroomAnnouncementTimeIntervals (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    DayName NVARCHAR(200),
    StartTime TIME,
    EndTime TIME,
    ClassroomId INT,
    EndDate DATETIME,
    IsActive BIT,
    GroupName NVARCHAR(200)
)
GO
CREATE TABLE Clients (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ClientType NVARCHAR(200),
    ClassroomIds NVARCHAR(200),
    LocationDescription NVARCHAR(200),
    DisplayName NVARCHAR(200),
    SettingJson NVARCHAR(MAX),
    UserName NVARCHAR(200),
    Password NVARCHAR(200),
    IsMapped BIT,
    IsPasswordRequired BIT,
    IsBanned BIT
)
GO
CREATE TABLE Personnels (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(200),
    Surname NVARCHAR(200),
    MobilePhone NVARCHAR(200),
    ImageUrl NVARCHAR(200),
    IsActive BIT,
    AccessNumber NVARCHAR(200)
)
GO
CREATE TABLE ReaderDevices (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ClientId INT,
    CihazTanimi NVARCHAR(200),
    KapiCalismaSekli NVARCHAR(200),
    CihazModel NVARCHAR(200),
    CihazVersion NVARCHAR(200),
    CihazId NVARCHAR(200),
    BaglantiSekli NVARCHAR(200),
    BaglantiPort NVARCHAR(200),
    Baudrate INT,
    BaglantiIp NVARCHAR(200),
    BaglantiIpPort INT,
    BaglantiTimeOut INT,
    Aktif BIT,
    Silinmis BIT,
    AnonsAktif BIT,
    KapiAcmaAktif BIT,
    RoleTimeMs INT,
    ZamanKontrolAktif BIT,
    TetikCihazId INT,
    GecisYetkiTuru NVARCHAR(200),
    OkuyucuTipi NVARCHAR(200),
    RoleVarMi BIT,
    BaglantiSifresi NVARCHAR(200),
    OkuyucuUzerindeRoleSuresiniBeklet BIT,
    OpenDoorAsync BIT,
    DetaultWindowsPrinter BIT,
    KayitTarihi DATETIME,
    GuncellemeTarihi DATETIME,
    BipActive BIT,
    GuidId UNIQUEIDENTIFIER
)
GO
CREATE TABLE StaffMovements (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    PersonnelId INT,
    MovementType NVARCHAR(200),
    MovementTime DATETIME,
    CardNumber NVARCHAR(200)
)
GO
CREATE TABLE StudentAnnouncementClasses (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    StudentId INT,
    ClassroomId INT,
    ClassroomName NVARCHAR(200),
    StudentImageUrl NVARCHAR(200),
    StudentSoundUrl NVARCHAR(200),
    AnnouncementClass BIT,
    StudentNameSurname NVARCHAR(200),
    ParentId INT,
    ParentNameSurname NVARCHAR(200),
    ParentMobilePhone NVARCHAR(200),
    ParentImageUrl NVARCHAR(200),
    ParentIsActive BIT,
    ParentType NVARCHAR(200),
    SendSms BIT,
    IsParent BIT,
    CardNumber NVARCHAR(200),
    Password NVARCHAR(200)
)
GO
CREATE TABLE StudentAnnouncementClass (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    StudentId INT,
    ClassroomId INT,
    StartTime TIME,
    EndTime TIME
)
GO
CREATE TABLE StudentMovements (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    StudentId INT,
    ParentId INT,
    ParentType NVARCHAR(200),
    ClassroomId INT,
    StudentImageUrl NVARCHAR(200),
    StudentSoundUrl NVARCHAR(200),
    ParentImageUrl NVARCHAR(200),
    CreateDate DATETIME,
    MovementType NVARCHAR(200),
    MovementSelect BIT,
    ParentFullName NVARCHAR(200),
    StudentFullName NVARCHAR(200),
    ClassroomName NVARCHAR(200),
    ReaderType NVARCHAR(200),
    AccessNumber NVARCHAR(200),
    GuidId UNIQUEIDENTIFIER,
    WebcamImageUrl NVARCHAR(200),
    Transferred BIT
)
GO
CREATE TABLE StudentMovementResponses (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ProcessDate DATETIME DEFAULT GETDATE(),
    ForverdedDate DATETIME,
    AnnouncementDate DATETIME,
    ClientId INT,
    StudentMovementId INT,
    Transferred BIT DEFAULT 0,
    GuidId UNIQUEIDENTIFIER
)
GO
