-- Tables the SQL Server (IMSMSSQL) and DB2-over-ODBC (IMSODBCDB2) backends read and write.
-- Written for SQL Server; on DB2 use the same tables and columns with its identity syntax.
-- Ids are identity columns that the backends read back after each insert.

CREATE TABLE Device (
    DeviceID nvarchar(255) NOT NULL PRIMARY KEY,
    DeviceType nvarchar(50),
    displaytype nvarchar(50),
    Lastbatch bigint,
    SignedOnDate datetime,
    SignedOffDate datetime
);

CREATE TABLE Batch (
    BatchID bigint IDENTITY(1,1) PRIMARY KEY,
    DeviceID nvarchar(255),
    BatchNumber nvarchar(50),
    StartTime nvarchar(50),
    endtime nvarchar(50),
    LastUpdate datetime,
    SubBatchCount int,
    TextFieldA nvarchar(255), TextFieldB nvarchar(255), TextFieldC nvarchar(255),
    TextFieldD nvarchar(255), TextFieldE nvarchar(255), TextFieldF nvarchar(255)
);

CREATE TABLE SubBatch (
    SubBatchID bigint IDENTITY(1,1) PRIMARY KEY,
    BatchID bigint,
    DeviceID nvarchar(255),
    SubBatchNumber nvarchar(50),
    StartTime nvarchar(50),
    endtime nvarchar(50),
    LastUpdate datetime,
    DocumentCount int,
    TextFieldA nvarchar(255), TextFieldB nvarchar(255), TextFieldC nvarchar(255),
    TextFieldD nvarchar(255), TextFieldE nvarchar(255), TextFieldF nvarchar(255)
);

CREATE TABLE Images (
    ImageID bigint IDENTITY(1,1) PRIMARY KEY,
    ImageHeight int,
    ImageWidth int,
    ImageFilePath nvarchar(255),
    ImageFileUrl nvarchar(255)
);

CREATE TABLE Notes (
    NoteID bigint IDENTITY(1,1) PRIMARY KEY,
    Denomination nchar(10),
    SerialNumber nvarchar(255),
    OrgSerialNumber nvarchar(255),
    OrgSerialNumWeb nvarchar(255),
    ImageID bigint,
    BackImageID bigint,
    SubBatchID bigint,
    CurrencyCode nvarchar(5),
    DocumentNumber int,
    Series int,
    Valid bit DEFAULT 0,
    SDCode nvarchar(50),
    UserAction bit
);

CREATE TABLE Checks (
    CheckID bigint IDENTITY(1,1) PRIMARY KEY,
    [Micr#] nvarchar(255),
    [orgMicr#] nvarchar(255),
    [OrgWebMicr#] nvarchar(255),
    FrontImageID bigint,
    BackImageID bigint,
    SubBatchID bigint,
    CurrencyCode nvarchar(5),
    DocumentNumber int,
    value float,
    modified bit,
    Valid bit DEFAULT 0
);

CREATE TABLE Tickets (
    TicketID bigint IDENTITY(1,1) PRIMARY KEY,
    TicketNumber nvarchar(255),
    orgTicketNumber nvarchar(255),
    OrgWebTicketNumber nvarchar(255),
    ImageID bigint,
    BackImageID bigint,
    SubBatchID bigint,
    CurrencyCode nvarchar(5),
    DocumentNumber int,
    Valid bit DEFAULT 0
);

CREATE TABLE UnknownDocs (
    UnknownDocsID bigint IDENTITY(1,1) PRIMARY KEY,
    ImageID bigint,
    BackImageID bigint,
    SubBatchID bigint,
    DocumentNumber int
);

CREATE TABLE Documents (
    SubBatchID bigint,
    DocumentNumber int,
    Valid bit DEFAULT 0
);

CREATE TABLE MissingDocuments (
    SubBatchID bigint,
    DocumentNumber int,
    SerialNumber nvarchar(255)
);

CREATE TABLE Denominations (
    CurrencyCode nvarchar(5),
    Denomination nchar(10),
    Enumeration int
);

CREATE TABLE Configuration (
    Parameter nvarchar(255) NOT NULL PRIMARY KEY,
    Value nvarchar(max)
);
