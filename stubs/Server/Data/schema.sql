-- Replacement server: the database the server keeps (its own tables, then the forms' data).
CREATE TABLE Users (
    ID INTEGER PRIMARY KEY,
    UserName TEXT NOT NULL UNIQUE COLLATE NOCASE,
    PasswordHash TEXT NOT NULL,
    EmployeeID INTEGER NOT NULL,
    LanguageName TEXT NOT NULL DEFAULT 'English',
    TimezoneID INTEGER NOT NULL DEFAULT 0,
    SchedulingServiceCenterID INTEGER NOT NULL DEFAULT 0,
    RentalServiceCenterID INTEGER NOT NULL DEFAULT 0,
    ServiceShopID INTEGER NOT NULL DEFAULT 0,
    Email TEXT,
    MustChangePassword INTEGER NOT NULL DEFAULT 0,
    Disabled INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE Sessions (
    SessionID TEXT PRIMARY KEY,
    UserSessionID INTEGER NOT NULL,
    UserName TEXT NOT NULL COLLATE NOCASE,
    DeviceID TEXT,
    PushNotificationDestination TEXT,
    Created TEXT NOT NULL,
    LastSeen TEXT NOT NULL,
    Ended INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE Pins (
    UserName TEXT PRIMARY KEY COLLATE NOCASE,
    Pin TEXT NOT NULL,
    Expires TEXT NOT NULL
);
CREATE TABLE Settings (
    Key TEXT PRIMARY KEY COLLATE NOCASE,
    Value TEXT
);
CREATE TABLE EDocuments (
    ID INTEGER PRIMARY KEY,
    Category TEXT,
    FileName TEXT NOT NULL,
    Path TEXT NOT NULL,
    UserName TEXT,
    Uploaded TEXT NOT NULL
);
CREATE TABLE Uploads (
    Key TEXT PRIMARY KEY,
    Category TEXT,
    FileName TEXT NOT NULL,
    Size INTEGER NOT NULL,
    Path TEXT NOT NULL
);

CREATE TABLE Cities (
    ID INTEGER PRIMARY KEY,
    Name TEXT NOT NULL
);
CREATE TABLE Customers (
    ID INTEGER PRIMARY KEY,
    Name TEXT NOT NULL,
    CityID INTEGER REFERENCES Cities(ID),
    Phone TEXT,
    CreditLimit REAL,
    Active INTEGER NOT NULL DEFAULT 1,
    CustomerSince TEXT,
    Notes TEXT,
    Photo BLOB
);
CREATE TABLE Orders (
    ID INTEGER PRIMARY KEY,
    CustomerID INTEGER NOT NULL REFERENCES Customers(ID),
    OrderNo TEXT NOT NULL,
    Qty INTEGER NOT NULL,
    Status TEXT NOT NULL DEFAULT 'Open',
    Region TEXT NOT NULL DEFAULT 'North',
    DeliveryTime TEXT
);
CREATE TABLE Folders (
    ID INTEGER PRIMARY KEY,
    ParentID INTEGER REFERENCES Folders(ID),
    Name TEXT NOT NULL
);
CREATE TABLE Tags (
    ID INTEGER PRIMARY KEY,
    EPC TEXT NOT NULL UNIQUE,
    RSSI REAL,
    ScannedBy TEXT,
    Scanned TEXT NOT NULL
);
CREATE TABLE Scans (
    ID INTEGER PRIMARY KEY,
    Code TEXT NOT NULL,
    Scanned TEXT NOT NULL
);
CREATE TABLE Push_Notification_Destinations (
    ID INTEGER PRIMARY KEY,
    UserName TEXT NOT NULL COLLATE NOCASE,
    Title TEXT NOT NULL,
    Body TEXT,
    IsRead INTEGER NOT NULL DEFAULT 0
);
