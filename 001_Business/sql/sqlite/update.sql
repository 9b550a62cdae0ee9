CREATE TABLE IF NOT EXISTS AnnouncemetDatas (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    StudentId INTEGER,
    ClassroomId INTEGER,
    ClassroomName TEXT,
    StudentImageUrl TEXT,
    StudentSoundUrl TEXT,
    AnnouncementClass INTEGER,
    StudentNameSurname TEXT,
    StudentParentId INTEGER,
    ParentId INTEGER,
    ParentNameSurname TEXT,
    ParentMobilePhone TEXT,
    ParentImageUrl TEXT,
    ParentIsActive INTEGER,
    ParentType TEXT,
    SendSms INTEGER,
    IsParent INTEGER,
    CardNumber TEXT,
    Password TEXT
);

CREATE TABLE IF NOT EXISTS AppReports (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ReportName TEXT,
    ReportValue TEXT,
    UpdateTime TEXT
);

CREATE TABLE IF NOT EXISTS AppSettings (
    Id INTEGER PRIMARY KEY,
    SetKey TEXT,
    SetValue TEXT,
    IsActive INTEGER
);

CREATE TABLE IF NOT EXISTS Classrooms (
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    StudentCount INTEGER
);

CREATE TABLE IF NOT EXISTS ClassroomAnnouncementTimeIntervals (
    Id INTEGER PRIMARY KEY,
    DayName TEXT,
    StartTime TEXT,
    EndTime TEXT,
    ClassroomId INTEGER,
    EndDate TEXT,
    IsActive INTEGER,
    GroupName TEXT
);

CREATE TABLE IF NOT EXISTS Clients (
    Id INTEGER PRIMARY KEY,
    ClientType TEXT,
    ClassroomIds TEXT,
    LocationDescription TEXT,
    DisplayName TEXT,
    SettingJson TEXT,
    UserName TEXT,
    Password TEXT,
    IsMapped INTEGER,
    IsPasswordRequired INTEGER,
    IsBanned INTEGER
);

CREATE TABLE IF NOT EXISTS Personnels (
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    Surname TEXT,
    MobilePhone TEXT,
    ImageUrl TEXT,
    IsActive INTEGER,
    AccessNumber TEXT
);

CREATE TABLE IF NOT EXISTS ReaderDevices (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ClientId INTEGER,
    CihazTanimi TEXT,
    KapiCalismaSekli TEXT,
    CihazModel TEXT,
    CihazVersion TEXT,
    CihazId TEXT,
    BaglantiSekli TEXT,
    BaglantiPort TEXT,
    Baudrate INTEGER,
    BaglantiIp TEXT,
    BaglantiIpPort INTEGER,
    BaglantiTimeOut INTEGER,
    Aktif INTEGER,
    Silinmis INTEGER,
    AnonsAktif INTEGER,
    KapiAcmaAktif INTEGER,
    RoleTimeMs INTEGER,
    ZamanKontrolAktif INTEGER,
    TetikCihazId INTEGER,
    GecisYetkiTuru TEXT,
    OkuyucuTipi TEXT,
    RoleVarMi INTEGER,
    BaglantiSifresi TEXT,
    OkuyucuUzerindeRoleSuresiniBeklet INTEGER,
    OpenDoorAsync INTEGER,
    DetaultWindowsPrinter INTEGER,
    KayitTarihi TEXT,
    GuncellemeTarihi TEXT,
    BipActive INTEGER,
    GuidId TEXT COLLATE NOCASE
);

CREATE TABLE IF NOT EXISTS StaffMovements (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PersonnelId INTEGER,
    MovementType TEXT,
    MovementTime TEXT,
    CardNumber TEXT
);

CREATE TABLE IF NOT EXISTS StudentAnnouncementClasses (
    Id INTEGER PRIMARY KEY,
    StudentId INTEGER,
    ClassroomId INTEGER,
    ClassroomName TEXT,
    StudentImageUrl TEXT,
    StudentSoundUrl TEXT,
    AnnouncementClass INTEGER,
    StudentNameSurname TEXT,
    ParentId INTEGER,
    ParentNameSurname TEXT,
    ParentMobilePhone TEXT,
    ParentImageUrl TEXT,
    ParentIsActive INTEGER,
    ParentType TEXT,
    SendSms INTEGER,
    IsParent INTEGER,
    CardNumber TEXT,
    Password TEXT
);

CREATE TABLE IF NOT EXISTS StudentAnnouncementClass (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    StudentId INTEGER,
    ClassroomId INTEGER,
    StartTime TEXT,
    EndTime TEXT
);

CREATE TABLE IF NOT EXISTS StudentMovements (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    StudentId INTEGER,
    ParentId INTEGER,
    ParentType TEXT,
    ClassroomId INTEGER,
    StudentImageUrl TEXT,
    StudentSoundUrl TEXT,
    ParentImageUrl TEXT,
    CreateDate TEXT,
    MovementType TEXT,
    MovementSelect INTEGER,
    ParentFullName TEXT,
    StudentFullName TEXT,
    ClassroomName TEXT,
    ReaderType TEXT,
    AccessNumber TEXT,
    GuidId TEXT COLLATE NOCASE,
    WebcamImageUrl TEXT,
    Transferred INTEGER
);

CREATE TABLE IF NOT EXISTS StudentMovementResponses (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ProcessDate TEXT DEFAULT (datetime('now', 'localtime')),
    ForverdedDate TEXT,
    AnnouncementDate TEXT,
    ClientId INTEGER,
    StudentMovementId INTEGER,
    Transferred INTEGER DEFAULT 0,
    GuidId TEXT COLLATE NOCASE
);
