-- Delivery settings (SQL Server). The service reads them per file; the Procedures.4.cs API writes them.
CREATE TABLE [dbo].[tblProcedure] (
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [procedureName] NVARCHAR(200) NULL,
    [dllFile] NVARCHAR(500) NULL,
    [className] NVARCHAR(200) NULL,
    [outputFolder] NVARCHAR(500) NULL
);

CREATE TABLE [dbo].[tblMessagePurposeConfiguration] (
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProcedureId] INT NULL,
    [RecipientId] NVARCHAR(200) NULL,
    [MessagePurpose] NVARCHAR(200) NULL,
    [IsActive] BIT NOT NULL DEFAULT 0,
    [IntegrationType] NVARCHAR(50) NULL,
    [xml_recipient_id] NVARCHAR(200) NULL,
    [zalveria_user_id] BIGINT NULL
);

CREATE TABLE [dbo].[tblSend] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [msgpurpose_id] INT NOT NULL,
    [uri] NVARCHAR(1000) NULL,
    [username] NVARCHAR(200) NULL,
    [password] NVARCHAR(200) NULL,
    [type] NVARCHAR(50) NULL,
    [enterprise_id] NVARCHAR(200) NULL,
    [company_code] NVARCHAR(200) NULL,
    [server_id] NVARCHAR(200) NULL
);

CREATE TABLE [dbo].[tblLogs] (
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [logfile] NVARCHAR(1000) NULL,
    [msgpurpose_id] INT NOT NULL,
    [datestamp] DATETIME NULL
);
