-- The payroll tables that the controllers read and write.
create table if not exists essbatch (
    essbatchsysid serial primary key,
    essbatchrefid varchar(50),
    essbatchtype varchar(50),
    essbatchstatus int not null default 0,
    essbatchmessage text,
    essbatchdate timestamp
);

create table if not exists essbatchdetails (
    essbatchdetailssysid serial primary key,
    essbdbatchsysid int not null,
    essbdtablename varchar(50),
    essbdepesysid int,
    essbdstatus int,
    essbdmessage text
);

create table if not exists subregistry (
    regid varchar(50),
    subregid varchar(50),
    regproperty1 varchar(255),
    regproperty2 varchar(255),
    regproperty3 varchar(255),
    regproperty4 varchar(255),
    primary key (regid, subregid)
);

create table if not exists codetable (
    codetype varchar(50),
    code varchar(50),
    description varchar(255)
);

create table if not exists leavereason (
    leavetype varchar(50),
    leavereasoncode varchar(50),
    leavereasondescription varchar(255)
);

create table if not exists publicholiday (
    location varchar(50),
    holidaydate date,
    description varchar(255)
);

create table if not exists calendar (
    calendarid varchar(50) primary key
);

create table if not exists leavepattern (
    calendarid varchar(50),
    daysincycle int
);

-- calendarid and calendarfrom: the employee's leave pattern and the date from which it holds;
-- essbatchsysid: the batch that sent the employee; leavebatchsysid: the batch that sent its leave balances.
create table if not exists employee (
    employeesysid int primary key,
    employeeid varchar(20),
    employeename varchar(100),
    cessationdate date,
    calendarid varchar(50),
    calendarfrom date,
    essbatchsysid int,
    leavebatchsysid int
);

-- The leave balance of an employee's leave type as at balancedate.
create table if not exists leavebalance (
    employeesysid int,
    leavecode varchar(10),
    balancedate date,
    preentdays numeric(12, 4) not null default 0,
    postentdate date,
    postentdays numeric(12, 4) not null default 0,
    postenthours numeric(12, 4) not null default 0,
    postprodate date,
    postprodays numeric(12, 4) not null default 0,
    takenhours numeric(12, 4) not null default 0,
    defpostenthours numeric(12, 4) not null default 0,
    unprocesseddays numeric(12, 4) not null default 0,
    unprocessedhours numeric(12, 4) not null default 0
);

-- A pay report: its pay period and pay date.
create table if not exists batchrpt (
    batchrptsysid serial primary key,
    periodstart date,
    periodend date,
    paydate date
);

-- The item of a pay report for an employee.
create table if not exists batchrptitem (
    batchrptitemsysid serial primary key,
    batchrptsysid int,
    employeesysid int
);

-- A file added to an item (the payslip PDF), and the result of its upload.
create table if not exists batchrptitemadd (
    batrptitemaddsysid serial primary key,
    batchrptitemsysid int,
    filename varchar(255),
    filedata bytea,
    result smallint
);

-- The payroll's leave codes.
create table if not exists leavecode (
    leavecode varchar(10) primary key
);

-- A leave application taken from the portal; lveapprefid is the portal's LeaveApplicationId and
-- lveappemployeeid the employee's employeeid. A refused application is stored with its error text and
-- processed 1.
create table if not exists ileaveapplication (
    lveapprefid varchar(20) primary key,
    lveappemployeeid varchar(20),
    lveappleavecode varchar(10),
    lveappstartdate date,
    lveappenddate date,
    lveapphours numeric(12, 4) not null default 0,
    processed int not null default 0,
    errormessage text
);
