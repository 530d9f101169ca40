-- schooldb: the tables and columns that the queries in data.cs read.
CREATE TABLE StudentMaster (
    studentid int PRIMARY KEY,
    studentname nvarchar(100),
    branchid int,
    status int
);

CREATE TABLE StudentMaster_promotion (
    student_id int,
    ClassStrucID int,
    session_id_fk int,
    status int
);

CREATE TABLE ClassMaster (
    classid int PRIMARY KEY,
    classnm nvarchar(50)
);

CREATE TABLE class_structure (
    clsstrucId int PRIMARY KEY,
    fk_clsid int,
    BranchIDFK int,
    Fk_sessionid int
);

CREATE TABLE PaymentReceipt (
    PayReceiptID int PRIMARY KEY,
    Branchidfk int,
    SessionID int,
    DateofPayment datetime
);

CREATE TABLE paymentreceiptdetail (
    PaymentRecptIDFK int,
    TotalAmt int
);

CREATE TABLE TransportGenMain (
    StudentID int,
    branchid int,
    sessionid int
);

CREATE TABLE School_Staff (
    Staff_PKId int PRIMARY KEY,
    Staff_Name nvarchar(100)
);

CREATE TABLE EmpMaster (
    id int PRIMARY KEY,
    staff_id_fk int,
    BranchID int,
    status int
);

CREATE TABLE Student_Attandence (
    stuRefIDFK int,
    punchdate date
);

CREATE TABLE Staff_Attandence (
    UserRefId int,
    PunchDate date,
    PunchTime time
);

CREATE TABLE FeeTermSchedule (
    FeeReceiptTermID int PRIMARY KEY,
    FeeTermName nvarchar(50),
    branchid int,
    sessionid int
);

CREATE TABLE FeeGeneration_master (
    StudentID int,
    ClassStrID int,
    FeePeriodId int,
    BranchID int,
    Scl_SessionID int,
    TotfeeAmt int
);

CREATE TABLE FeeReceipts (
    studentid int,
    Branchidfk int,
    Termid_FK int,
    TotalReceiptAmt int
);
