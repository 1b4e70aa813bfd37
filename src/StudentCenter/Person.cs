/*
 * Identifies a user and reads their personal data. Login checks username and password against
 * Users and fills Role and ID, and ID is then the key for DisplayName, profile and picture calls.
 * Student, Professor and Admin copy only the ID from a Person, so they need one whose ID is
 * already known. The static SQL class holds the query texts used across these classes: callers add
 * parameters whose names match the @ names and read columns in the order each text selects them.
 * Teacher wraps the rows of GetProfessorListSQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;

namespace StudentCenter
{
    public class Person
    {
        public int ID;
        public string Username;
        public int Role;

        public Person()
        {

        }

        public Person(int ID)
        {
            this.ID = ID;
        }

        public Person(string Username)
        {
            this.Username = Username;
        }

        /// <summary>
        /// Needs Username set. The password is compared in SQL as given. A match sets Role and ID
        /// from the first row and returns true; no match returns false and leaves both unchanged.
        /// </summary>
        public Boolean Login(string LoginPass)
        {
            using (DBO dbo = new DBO())
            {
                dbo.Command.CommandText = SQL.LoginSQL;
                dbo.Command.Parameters.AddWithValue("@Username", this.Username);
                dbo.Command.Parameters.AddWithValue("@LoginPass", LoginPass);
                SqlDataReader rdr = dbo.Command.ExecuteReader();
                if (rdr.Read())
                {
                    this.Role = rdr.GetInt32(0);
                    this.ID = rdr.GetInt32(1);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Each call runs a Names query. It falls back to Name when PreferredName is null or empty,
        /// and Name itself is null when no user row matches.
        /// </summary>
        public string DisplayName()
        {
            Names n = new Names(this);
            if (string.IsNullOrEmpty(n.PreferredName))
            {
                return n.Name;
            }
            else
            {
                return n.PreferredName;
            }
        }

        public Profile GetProfile()
        {
            return new Profile(this);
        }

        //update profile and return a bool to indicate if it succeeds
        public bool UpdateProfile(string PreferredName, string EmailAddress, string AboutMe, byte[] pic)
        {
            // Only the three text fields are set here; pic is passed separately, and a null pic
            // skips the picture upload.
            Profile pp = new Profile();
            pp.PreferredName = PreferredName;
            pp.EmailAddress = EmailAddress;
            pp.AboutMe = AboutMe;
            return Profile.Update(this, pp,pic);
        }
        

        //get the byte stream of profile pic from db
        public byte[] GetProfilePic()
        {
            using (DBO dbo = new DBO())
            {
                dbo.Command.CommandText = SQL.GetProfilePicSQL;

                dbo.Command.Parameters.AddWithValue("@ID", this.ID);
               SqlDataReader rdr;
                rdr = dbo.Command.ExecuteReader();

                byte[] buffer = null;
                if (rdr.Read())
                {
                    // The length comes first so the buffer can be sized before the bytes are read.
                    // A NULL picture gives length 0, and the method returns null rather than an
                    // empty array.
                    int length = rdr.IsDBNull(0) ? 0 : rdr.GetInt32(0);
                    if (length != 0)
                    {
                        buffer = new byte[length];
                        // Copies length bytes, from offset 0 of column 1, into the buffer in one
                        // call.
                        rdr.GetBytes(1, 0, buffer, 0, length);
                    }
                }

                return buffer;
            }
        }

    }

    /// <summary>
    /// Only ID is copied from p; Username and Role keep their defaults.
    /// </summary>
    public class Student : Person
    {
        public Student(Person p)
        {
            this.ID = p.ID;
        }

        public double GetGrade()
        {
            double grade;
            grade = 0;
            using (DBO dbo = new DBO())
            {
                dbo.Command.CommandText = SQL.GetGradeSQL;
                dbo.Command.Parameters.AddWithValue("@StudentID", this.ID);


                SqlDataReader rdr;
                rdr = dbo.Command.ExecuteReader();
                if (rdr.Read())
                {
                    grade = rdr.IsDBNull(0) ? 0 : Convert.ToDouble(rdr.GetValue(0));
                }
                

                return grade;
            }
        }

    }

    public class Professor : Person
    {
        public Professor(Person p)
        {
            this.ID = p.ID;
        }
    }

    public class Admin : Person
    {
        public Admin(Person p)
        {
            this.ID = p.ID;
        }
    }

    /// <summary>
    /// Loads the full name (first, space, last) and the preferred name for p.ID; both stay null if
    /// no row matches.
    /// </summary>
    public class Names
    {
        public string Name;
        public string PreferredName;
        public Names(Person p)
        {
            using (DBO dbo = new DBO())
            {
                dbo.Command.CommandText = SQL.GetNamesSQL;
                dbo.Command.Parameters.AddWithValue("@ID", p.ID);

                SqlDataReader rdr;
                rdr = dbo.Command.ExecuteReader();

                if (rdr.Read())
                {
                    Name = rdr.IsDBNull(0) ? null : rdr.GetString(0);
                    PreferredName = rdr.IsDBNull(1) ? null : rdr.GetString(1);
                }
            }
        }

    }

    public static class SQL
    {
        public static string LoginSQL = "Select Role, ID from Users where Username=@Username and LoginPass=@LoginPass";
        /// <summary>
        /// Under SQL Server's default setting, + yields NULL when either name part is NULL, and
        /// Names then reads Name as null.
        /// </summary>
        public static string GetNamesSQL = "Select FirstName+' '+LastName as Name,PreferredName from Users where ID=@ID";
        /// <summary>
        /// The third column is the picture's byte length, which Profile stores as ProfilePicLen
        /// without loading the picture.
        /// </summary>
        public static string GetProfileSQL = "Select EmailAddress, AboutMe, DATALENGTH(ProfilePic) from Users where ID=@ID";
        public static string GetProfilePicSQL = "Select DATALENGTH(ProfilePic), ProfilePic from Users where ID=@ID";
        /// <summary>
        /// The picture is not part of this update; UploadPicSQL writes it separately.
        /// </summary>
        public static string UpdateProfileSQL = "update Users set PreferredName=@PreferredName, EmailAddress=@EmailAddress, AboutMe=@AboutMe where ID=@ID";
        public static string UploadPicSQL = "update Users set ProfilePic=@ProfilePic where ID = @ID";
        public static string GetGradeSQL = "select AVG(Score) from Schedules where StudentID = @StudentID and Score is not NULL group by StudentID";
        public static string InitializePageSQL = "select MAX(NewsID), MIN(NewsID), COUNT(*) from News";
        /// <summary>
        /// string.Format fills {0} with the page size before execution, and style 120 renders
        /// PostDateTime as text, read with GetString.
        /// </summary>
        public static string NewsListNextSQL = "select top {0} NewsID, NewsTitle, NewsContent, CONVERT(varchar, PostDateTime, 120) from News where NewsID < @BottomNewsID order by NewsID Desc";
        public static string NewsListPrevSQL = "select top {0} NewsID, NewsTitle, NewsContent, CONVERT(varchar, PostDateTime, 120) from News where NewsID > @TopNewsID order by NewsID Asc";
        public static string NewsCountSQL = "select COUNT(*) from News where NewsID > @LastReadNewsID";
        public static string NewsUploadSQL = "insert into News values(@NewsTitle,CURRENT_TIMESTAMP,@NewsContent)";
        public static string GetCourseListSQL = "select CourseID, CourseCode, Title, Courses.Grade, Term, Courses.ProfessorID, 'Professor '+Users.LastName as ProfessorName, Credits from Courses, Users where Courses.ProfessorID = Users.ID order by Title";
        public static string DeleteCourseSQL = "delete from Courses where CourseID=@CourseID";
        public static string UpdateCourseSQL = "update Courses set CourseCode=@CourseCode, Title=@Title, Grade=@Grade, Term=@Term, ProfessorID=@ProfessorID, Credits=@Credits where CourseID=@CourseID";
        /// <summary>
        /// The column list leaves CourseID out, so its value comes from the database, and
        /// GetCourseIDSQL reads it back.
        /// </summary>
        public static string AddNewCourseSQL = "insert into Courses (CourseCode,Title,Grade,Term,ProfessorID,Credits)  " +
                                                "values(@CourseCode,@Title,@Grade,@Term,@ProfessorID,@Credits)";
        public static string GetCourseIDSQL = "select CourseID from Courses where CourseCode=@CourseCode";
        public static string GetProfessorListSQL = "select ID, FirstName+\' \'+LastName as ProfessorName from Users where Role=2";
        /// <summary>
        /// ScheduleID is selected first so GetSelectedCourses can read it at index 0.
        /// </summary>
        public static string GetSelectedCoursesSQL = "select Schedules.ScheduleID,Schedules.CourseID,Courses.CourseCode,Courses.Title,Courses.ProfessorID,'Professor '+Users.LastName as ProfessorName,Courses.Credits "
                                                         + "from Schedules, Users, Courses "
                                                         + "where Schedules.CourseID=Courses.CourseID and Users.Grade<=Courses.Grade and Courses.ProfessorID = Users.ID "
                                                         + "and (Courses.Term is NULL or Courses.Term>=@CurrentTerm) "
                                                         + "and Schedules.StudentID=@ID "
                                                         + "order by Courses.Title";
        public static string GetSelectableCoursesSQL = "select Courses.CourseID,Courses.CourseCode,Courses.Title,Users.ID,'Professor '+Users.LastName as ProfessorName,Courses.Credits "
                                                        + "from Courses, Users where Courses.Grade=1 "
                                                        + "and Courses.ProfessorID=Users.ID and (Courses.Term is NULL or Courses.Term>='201609')";
        public static string GetStudentGradeSQL = "select Grade from Users where ID=@ID";
        public static string SelectCourse = "insert into Schedules (CourseID, StudentID) values(@CourseID, @StudentID)";
        public static string GetScheduleID = "select ScheduleID from Schedules where CourseID=@CourseID and StudentID=@StudentID";
        public static string DropCourse = "delete from Schedules where ScheduleID=@ScheduleID";
        public static string GetCourseTimes = "select CourseTimeID, Weekday, StartTime from CourseTimes where CourseTimes.CourseID=@CourseID";
        public static string AddCourseTime = "insert into CourseTimes (CourseID, Weekday, StartTime) values(@CourseID, @Weekday, @StartTime)";
        public static string DeleteCourseTime = "delete from CourseTimes where CourseTimeID=@CourseTimeID";
        public static string GetProfessorSchedule = "select CourseCode, Title, Grade, Credits, CourseID from Courses where (Term is null or Term >= @CurrentTerm) "
                                                     + "and ProfessorID = @ID order by Title";
        public static string GetProfessorCourseList = "select CourseCode, Title, CourseID from Courses where (Term is null or Term >= @CurrentTerm) "
                                                     + "and ProfessorID = @ID order by Title";
        public static string GetProfessorGradingList = "select Schedules.ScheduleID, Schedules.StudentID, Users.FirstName+' '+Users.LastName as StudentName, Schedules.Score from Schedules, Users "
                                                    + "where Schedules.CourseID = @CourseID and Schedules.StudentID = Users.ID";

    }

    /// <summary>
    /// ID and name pair. GetProfessorList returns one per row of GetProfessorListSQL, in the order
    /// the database returns them, since that query has no ORDER BY.
    /// </summary>
    public class Teacher
    {
        public int ProfessorID;
        public string ProfessorName;

        public Teacher(int ProfessorID, string ProfessorName)
        {
            this.ProfessorID = ProfessorID;
            this.ProfessorName = ProfessorName;
        }

        public static List<Teacher> GetProfessorList()
        {
            List<Teacher> TList = new List<Teacher>();

            using (DBO dbo = new DBO())
            {
                dbo.Command.CommandText = SQL.GetProfessorListSQL;
                SqlDataReader rdr = dbo.Command.ExecuteReader();
                while (rdr.Read())
                {
                    int ProfessorID = rdr.GetInt32(0);
                    string ProfessorName = rdr.GetString(1);
                    Teacher t = new Teacher(ProfessorID, ProfessorName);
                    TList.Add(t);
                }

                return TList;
            }
        }
    }

}
