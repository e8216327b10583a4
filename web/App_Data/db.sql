CREATE TABLE Users (
    UserID INTEGER PRIMARY KEY AUTOINCREMENT,
    UserIdent TEXT NOT NULL,
    Username TEXT NOT NULL COLLATE NOCASE,
    Password TEXT NOT NULL,
    EmailAddress TEXT NOT NULL COLLATE NOCASE,
    MobileNumber TEXT,
    TimeZone REAL NOT NULL DEFAULT 0,
    EnableReset INTEGER NOT NULL DEFAULT 1,
    IsActive INTEGER NOT NULL DEFAULT 1,
    IsAdmin INTEGER NOT NULL DEFAULT 0,
    SMSCredits INTEGER NOT NULL DEFAULT 0,
    AlertsSent INTEGER NOT NULL DEFAULT 0,
    Data TEXT,
    UseSSL INTEGER NOT NULL DEFAULT 0,
    Newsletter INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Accesses (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    UserID INTEGER,
    FromUserID INTEGER NOT NULL,
    EmailAddress TEXT NOT NULL,
    Ident TEXT NOT NULL,
    AccessMask TEXT,
    ReadOnly INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ObjectLists (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    UserID INTEGER NOT NULL,
    Port INTEGER NOT NULL,
    IPAddress TEXT,
    Internal_IPAddress TEXT,
    Internal_Port INTEGER NOT NULL DEFAULT 0,
    ComputerName TEXT,
    Loopback INTEGER NOT NULL DEFAULT 0,
    AuthenticationCode TEXT NOT NULL,
    IsConnected INTEGER NOT NULL DEFAULT 0,
    LastConnected TEXT NOT NULL,
    OverrideURL TEXT,
    ObjectList TEXT
);

CREATE TABLE Contents (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    Content TEXT,
    Help TEXT
);

CREATE TABLE APIAccess (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserID INTEGER NOT NULL,
    AccessKey TEXT NOT NULL,
    CreatedDate TEXT NOT NULL,
    Active INTEGER NOT NULL DEFAULT 1,
    Name TEXT NOT NULL
);

CREATE TABLE APIPermissions (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    APIAccessID INTEGER NOT NULL,
    UserID INTEGER NOT NULL,
    Token TEXT NOT NULL,
    CreatedDate TEXT NOT NULL
);

INSERT INTO Contents (Name, Content, Help) VALUES
    ('EncryptKey', '', 'Key that encrypts password reset links and sign-up tokens (made at first start)'),
    ('License', '', 'Licence key of this site'),
    ('URL', 'http://localhost:8080', 'Address of this site, used in the links that mails carry'),
    ('SMTPServer', 'not set', 'SMTP server that sends mail'),
    ('SMTPPort', '25', 'Port of the SMTP server'),
    ('SMTPUsername', '', 'User name for the SMTP server (empty for none)'),
    ('SMTPPassword', '', 'Password for the SMTP server'),
    ('SMTPSSL', 'False', 'True to talk to the SMTP server over SSL'),
    ('Noreply', 'noreply@localhost', 'Sender address of the mails this site sends'),
    ('useoldversion', 'False', 'True to use the old watch pages instead of /monitor'),
    ('ConsumerKey', '', 'Twitter consumer key'),
    ('ConsumerSecret', '', 'Twitter consumer secret'),
    ('TwitterGreeting', 'iSpy Central will send your alerts here.', 'Message sent to a Twitter account when it is linked');
