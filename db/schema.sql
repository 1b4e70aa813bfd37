-- The tables of StudentCenter, in T-SQL as SQL Server takes them.
create table Users (
    ID int identity(1,1) primary key,
    Username nvarchar(50) not null unique,
    LoginPass nvarchar(50) not null,
    Role int not null, -- 1 student, 2 professor, 3 administrator
    FirstName nvarchar(50),
    LastName nvarchar(50),
    PreferredName nvarchar(50),
    EmailAddress nvarchar(100),
    AboutMe nvarchar(4000),
    ProfilePic image,
    Grade int
);

create table News (
    NewsID int identity(1,1) primary key,
    NewsTitle nvarchar(200),
    PostDateTime datetime not null,
    NewsContent nvarchar(4000)
);

create table Courses (
    CourseID int identity(1,1) primary key,
    CourseCode nvarchar(20),
    Title nvarchar(100) not null,
    Grade int,
    Term nvarchar(6), -- yyyyMM; NULL: every term
    ProfessorID int not null references Users(ID),
    Credits float not null
);

create table CourseTimes (
    CourseTimeID int identity(1,1) primary key,
    CourseID int not null references Courses(CourseID) on delete cascade,
    Weekday nvarchar(10) not null,
    StartTime nvarchar(5) not null
);

create table Schedules (
    ScheduleID int identity(1,1) primary key,
    CourseID int not null references Courses(CourseID) on delete cascade,
    StudentID int not null references Users(ID),
    Score float
);
