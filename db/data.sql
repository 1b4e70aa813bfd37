-- The sample data of StudentCenter; the login passwords are in README.md.
-- The professors have a Grade: SQL.GetSelectedCoursesSQL compares it with the Grade of the course.
insert into Users (Username, LoginPass, Role, FirstName, LastName, PreferredName, EmailAddress, AboutMe, Grade) values
    ('admin', 'adminpass', 3, 'Ada', 'Admin', NULL, 'admin@studentcenter.example', NULL, NULL),
    ('jsmith', 'smithpass', 2, 'John', 'Smith', NULL, 'jsmith@studentcenter.example', 'Mathematics and physics.', 1),
    ('mjones', 'jonespass', 2, 'Mary', 'Jones', NULL, 'mjones@studentcenter.example', 'Chemistry and history.', 1),
    ('abrown', 'brownpass', 1, 'Alice', 'Brown', NULL, 'abrown@studentcenter.example', 'First year.', 1),
    ('bgreen', 'greenpass', 1, 'Bob', 'Green', NULL, 'bgreen@studentcenter.example', 'Second year.', 2);

insert into News (NewsTitle, PostDateTime, NewsContent) values
    ('Welcome', '2026-09-01 09:00:00', 'The term begins on Monday.'),
    ('Library hours', '2026-09-08 10:30:00', 'The library opens at 8 on weekdays.'),
    ('Course selection', '2026-09-15 12:00:00', 'Choose your courses before Friday.'),
    ('Sports day', '2026-10-02 08:00:00', 'No classes on Friday afternoon.'),
    ('Exams', '2026-11-20 16:45:00', 'The exam timetable is out.');

insert into Courses (CourseCode, Title, Grade, Term, ProfessorID, Credits) values
    ('MATH101', 'Calculus I', 1, NULL, 2, 3),
    ('PHYS101', 'Physics I', 1, '209909', 2, 4),
    ('CHEM201', 'Chemistry II', 2, NULL, 3, 3.5),
    ('HIST100', 'History of Science', 1, '201501', 3, 2);

insert into CourseTimes (CourseID, Weekday, StartTime) values
    (1, 'Monday', '09:00'),
    (1, 'Wednesday', '09:00'),
    (2, 'Tuesday', '13:00'),
    (3, 'Thursday', '10:00'),
    (4, 'Friday', '14:00');

insert into Schedules (CourseID, StudentID, Score) values
    (1, 4, 85),
    (4, 4, 90),
    (3, 5, 70),
    (1, 5, NULL);
