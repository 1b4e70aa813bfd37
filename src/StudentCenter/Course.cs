/*
 * Loads courses, edits them together with their weekly time slots, enrolls and drops students, and
 * builds course and score lists for professors. Each method opens its own DBO connection and fills
 * plain field objects from a SqlDataReader by column position, so the column order in each SQL
 * query text must match the reader indexes used here. UpdateCourse and AddNewCourse each run in a
 * transaction and pass their DBO to UpdateCourseTimesLists, so slot changes commit or roll back
 * with the course row. GetCourseTimesList instead opens its own connection, and the list methods
 * call it once per course row.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;

namespace StudentCenter
{
    /// <summary>
    /// Loads every course joined with its professor into Courses during construction; a NULL column
    /// becomes 0 or null instead of throwing.
    /// </summary>
    public class CourseList
    {
        public List<Course> Courses;
        public CourseList()
        {
            Courses = new List<Course>();

            using(DBO dbo = new DBO())
            {
                // Reader indexes 0 to 7 follow the select order of GetCourseListSQL: CourseID,
                // CourseCode, Title, Grade, Term, ProfessorID, ProfessorName, Credits.
                dbo.Command.CommandText = SQL.GetCourseListSQL;
                SqlDataReader rdr = dbo.Command.ExecuteReader();
                while(rdr.Read())
                {
                    Course c = new Course();
                    c.CourseID = rdr.IsDBNull(0) ? 0 : rdr.GetInt32(0);
                    c.CourseCode = rdr.IsDBNull(1) ? null : rdr.GetString(1);
                    c.Title = rdr.IsDBNull(2) ? null : rdr.GetString(2);
                    c.Grade = rdr.IsDBNull(3) ? 0 : rdr.GetInt32(3);
                    c.Term = rdr.IsDBNull(4) ? null : rdr.GetString(4);
                    c.ProfessorID = rdr.IsDBNull(5) ? 0 : rdr.GetInt32(5);
                    c.ProfessorName = rdr.IsDBNull(6) ? null : rdr.GetString(6);
                    c.Credits = rdr.IsDBNull(7) ? 0 : rdr.GetDouble(7);
                    Courses.Add(c);
                }
            }
        }
    }

    /// <summary>
    /// Only some queries fill ScheduleID and CourseTimesList: ScheduleID is set only by
    /// GetSelectedCourses, and CourseTimesList is set by the per-course list methods or by the
    /// caller before UpdateCourse or AddNewCourse.
    /// </summary>
    public class Course
    {
        public int CourseID;
        public string CourseCode;
        public string Title;
        public int Grade;
        public string Term;
        public int ProfessorID;
        public string ProfessorName;
        public double Credits;
        public int ScheduleID;
        public List<CourseTime> CourseTimesList;

        /// <summary>
        /// Returns true only when exactly one row is deleted, so an unknown CourseID yields false
        /// rather than an exception.
        /// </summary>
        public static bool DeleteCourse(string CourseID)
        {
            using (DBO dbo = new DBO())
            {
                dbo.Command.CommandText = SQL.DeleteCourseSQL;
                dbo.Command.Parameters.AddWithValue("@CourseID", CourseID);

                int response = dbo.Command.ExecuteNonQuery();
                return response == 1 ? true : false;                
            }
        }
        /// <summary>
        /// The command must carry the transaction, because SqlClient refuses to run a command
        /// without it on a connection that has a pending transaction. This method returns true on
        /// success and otherwise always throws, so it never returns false.
        /// </summary>
        public static bool UpdateCourse(Course c)
        {
            using (DBO dbo = new DBO())
            {
                SqlTransaction trans = dbo.Command.Connection.BeginTransaction();
                dbo.Command.Transaction = trans;
                dbo.Command.CommandText = SQL.UpdateCourseSQL;

                try
                {
                    dbo.Command.Parameters.AddWithValue("@Title", c.Title);
                    dbo.Command.Parameters.AddWithValue("@Grade", c.Grade);
                    // A null Term is sent as DBNull, because a parameter whose value is plain null
                    // counts as not supplied and the query fails.
                    dbo.Command.Parameters.AddWithValue("@Term", (object)c.Term ?? DBNull.Value);
                    dbo.Command.Parameters.AddWithValue("@ProfessorID", c.ProfessorID);
                    dbo.Command.Parameters.AddWithValue("@Credits", c.Credits);
                    dbo.Command.Parameters.AddWithValue("@CourseID", c.CourseID);
                    dbo.Command.Parameters.AddWithValue("@CourseCode", c.CourseCode);

                    // One affected row means the CourseID matched; zero rows, for an unknown ID,
                    // rolls back and throws.
                    if (dbo.Command.ExecuteNonQuery() == 1)
                    {
                        if (UpdateCourseTimesLists(c, dbo))
                        {
                            trans.Commit();
                            return true;
                        }
                        else
                        {
                            trans.Rollback();
                            throw new Exception("UpdateCourse ErrorCode = 001");
                        }
                    }
                    else
                    {
                        trans.Rollback();
                        throw new Exception("UpdateCourse ErrorCode = 001");
                    }
                }catch(Exception ex)
                {
                    // After an explicit Rollback the transaction's Connection is null, so this
                    // check skips a second rollback on the 001 paths. It still rolls back when
                    // ExecuteNonQuery or the slot sync throws. Callers therefore always see
                    // ErrorCode 002 with the inner exception text appended, including the 001
                    // cases.
                    if (trans.Connection != null)
                    {
                        trans.Rollback();
                    }
                    throw new Exception("UpdateCourse ErrorCode = 002, "+ex.ToString());
                }

            }
        }

        /// <summary>
        /// Makes the stored slots for c.CourseID match c.CourseTimesList, comparing only Weekday
        /// and StartTime. Example: stored {Mon 09:00 id 5, Wed 14:00 id 6} and list {Mon 09:00, Fri
        /// 10:00} insert Fri 10:00, delete id 6 and leave id 5. A null or empty list deletes every
        /// stored slot. It writes through the caller's dbo, so its changes belong to the caller's
        /// transaction, and it either returns true or throws.
        /// </summary>
        public static bool UpdateCourseTimesLists(Course c, DBO dbo)
        {
            //Update CourseTimes.
            List<CourseTime> CurrentTimesList = new List<CourseTime>();
            // Current slots are read through GetCourseTimesList's own connection, outside the
            // caller's transaction.
            CurrentTimesList = GetCourseTimesList(c.CourseID);
            List<CourseTime> NewTimesList = c.CourseTimesList;
            //Add new Times
            if (c.CourseTimesList != null)
            {
                for (int i = 0; i < NewTimesList.Count; i++)
                {
                    if (!CTinCTL(NewTimesList[i], CurrentTimesList)) { //not in current list, add
                        dbo.Command.CommandText = SQL.AddCourseTime;
                        // Clearing is needed because dbo.Command still holds the caller's course
                        // parameters and the previous slot's values; adding @CourseID again
                        // without clearing would duplicate the name.
                        dbo.Command.Parameters.Clear();
                        dbo.Command.Parameters.AddWithValue("@CourseID", c.CourseID);
                        dbo.Command.Parameters.AddWithValue("@Weekday", NewTimesList[i].Weekday);
                        dbo.Command.Parameters.AddWithValue("@StartTime", NewTimesList[i].StartTime);
                        // Any count other than 1 throws, and the caller's catch turns that into a
                        // rollback.
                        if (dbo.Command.ExecuteNonQuery() != 1)
                        {
                            throw new Exception("UpdateCourseTimesLists ErrorCode = 003");
                        }
                    }
                }
            }
            //remove times
            if (CurrentTimesList != null)
            {
                for (int i = 0; i < CurrentTimesList.Count; i++)
                {
                    // A null new list counts as containing nothing, so every current slot is
                    // removed.
                    if (NewTimesList == null || !CTinCTL(CurrentTimesList[i], NewTimesList))
                    { //not in new list, remove
                        dbo.Command.CommandText = SQL.DeleteCourseTime;
                        dbo.Command.Parameters.Clear();
                        dbo.Command.Parameters.AddWithValue("@CourseTimeID", CurrentTimesList[i].CourseTimeID);
                        if (dbo.Command.ExecuteNonQuery() != 1)
                        {
                            throw new Exception("UpdateCourseTimesLists ErrorCode = 004");
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Linear scan that returns true on the first slot with the same Weekday and StartTime;
        /// string == is ordinal, so "9:00" and "09:00" differ, and ctl must not be null.
        /// </summary>
        private static bool CTinCTL(CourseTime ct, List<CourseTime> ctl){
            for(int i=0; i<ctl.Count; i++){
                if(ctl[i].Weekday == ct.Weekday && ctl[i].StartTime == ct.StartTime){
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inserts the course, looks up its CourseID, then adds its time slots, all under one
        /// transaction on one connection.
        /// </summary>
        public static void AddNewCourse(Course c)
        {
            using(DBO dbo = new DBO())
            {
                //Create a command to save course
                SqlTransaction trans = dbo.Command.Connection.BeginTransaction();
                dbo.Command.Transaction = trans;
                try
                {
                    dbo.Command.CommandText = SQL.AddNewCourseSQL;
                    dbo.Command.Parameters.AddWithValue("@CourseCode", c.CourseCode);
                    dbo.Command.Parameters.AddWithValue("@Title", c.Title);
                    dbo.Command.Parameters.AddWithValue("@Grade", c.Grade);
                    dbo.Command.Parameters.AddWithValue("@Term", (object)c.Term ?? DBNull.Value);
                    dbo.Command.Parameters.AddWithValue("@ProfessorID", c.ProfessorID);
                    dbo.Command.Parameters.AddWithValue("@Credits", c.Credits);

                    // If the insert does not report exactly one row, nothing is committed, and the
                    // transaction ends uncommitted when the DBO closes its connection.
                    if (dbo.Command.ExecuteNonQuery() == 1)
                    {
                        //Get CourseID
                        dbo.Command.CommandText = SQL.GetCourseIDSQL;
                        // GetCourseIDSQL filters on @CourseCode, which is still on the command
                        // from the insert, so no parameter is added. The first matching row is
                        // taken, so this relies on CourseCode naming one course.
                        SqlDataReader rdr = dbo.Command.ExecuteReader();
                        if (rdr.Read()){
                            c.CourseID = rdr.GetInt32(0);
                        }
                        else{
                            // With no row found, CourseID stays 0, and the slots written next are
                            // keyed to 0.
                            c.CourseID = 0;
                        }
                        // The reader must close before UpdateCourseTimesLists runs more commands
                        // on this connection, because by default a connection allows only one open
                        // reader.
                        rdr.Close();
                        //Update CourseTimesList
                        if (UpdateCourseTimesLists(c, dbo))
                        {
                            trans.Commit();
                        }
                    }
                }
                catch(Exception)
                {
                    // Any failure rolls back and throws a fixed message, and the original
                    // exception is not attached.
                    trans.Rollback();
                    throw new Exception("AddNewCourse ErrorCode=00");
                }
            }
        }

        /// <summary>
        /// Lists the courses the given student is enrolled in whose Term is null or not before the
        /// current term. ScheduleID comes from the enrollment row, which is the value DropCourse
        /// expects.
        /// </summary>
        public static List<Course> GetSelectedCourses(int ID)
        {
            using (DBO dbo = new DBO())
            {
                //get course list
                List<Course> CourseList = new List<Course>();
                dbo.Command.CommandText = SQL.GetSelectedCoursesSQL;
                dbo.Command.Parameters.AddWithValue("@ID", ID);
                // Formatting the date as yyyyMM gives a six-character year-month string. The SQL
                // compares it with Term as text, which orders by time only when Term uses the same
                // format.
                dbo.Command.Parameters.AddWithValue("@CurrentTerm", DateTime.Now.ToString("yyyyMM"));
                SqlDataReader rdr = dbo.Command.ExecuteReader();
                while (rdr.Read())
                {
                    Course c = new Course();
                    // Only CourseCode is null-checked here; a NULL in any other column makes its
                    // Get call throw.
                    c.ScheduleID = rdr.GetInt32(0);
                    c.CourseID = rdr.GetInt32(1);
                    c.CourseCode = rdr.IsDBNull(2) ? null : rdr.GetString(2);
                    c.Title = rdr.GetString(3);
                    c.ProfessorID = rdr.GetInt32(4);
                    c.ProfessorName = rdr.GetString(5);
                    c.Credits = rdr.GetDouble(6);
                    // Each row queries its slots on a separate connection, because this connection
                    // cannot run another command while the reader is open.
                    c.CourseTimesList = GetCourseTimesList(c.CourseID);

                    CourseList.Add(c);
                }
                return CourseList;
            }
        }
        /// <summary>
        /// Reads the student's Grade first, defaulting to 0 when no user row matches, then runs the
        /// selectable-course query with the same command.
        /// </summary>
        public static List<Course> GetSelectableCourses(int ID)
        {
            using(DBO dbo = new DBO())
            {
                //Get student grade
                dbo.Command.CommandText = SQL.GetStudentGradeSQL;
                dbo.Command.Parameters.AddWithValue("@ID", ID);
                SqlDataReader rdr = dbo.Command.ExecuteReader();
                int Grade = 0;
                if (rdr.Read()){
                    Grade = rdr.GetInt32(0);
                }
                // The first reader must be closed before the command runs again on the same
                // connection.
                rdr.Close();


                //Get Selectable Courses
                List<Course> CourseList = new List<Course>();
                dbo.Command.CommandText = SQL.GetSelectableCoursesSQL;
                // @ID from the grade query stays on the command; the new parameters are added next
                // to it.
                dbo.Command.Parameters.AddWithValue("@CurrentTerm", DateTime.Now.ToString("yyyyMM"));
                dbo.Command.Parameters.AddWithValue("@Grade",Grade);
                rdr = dbo.Command.ExecuteReader();
                while (rdr.Read())
                {
                    Course c = new Course();
                    c.CourseID = rdr.GetInt32(0);
                    c.CourseCode = rdr.IsDBNull(1) ? null : rdr.GetString(1);
                    c.Title = rdr.GetString(2) ;
                    c.ProfessorID = rdr.GetInt32(3);
                    c.ProfessorName = rdr.GetString(4);
                    c.Credits = rdr.GetDouble(5);
                    c.CourseTimesList = GetCourseTimesList(c.CourseID);

                    CourseList.Add(c);
                }
                return CourseList;
            }
        }

        /// <summary>
        /// Returns the new ScheduleID, or 0 when the insert did not add exactly one row or the
        /// lookup found nothing.
        /// </summary>
        public static int SelectCourse(int ID, int CourseID)
        {
            using(DBO dbo = new DBO())
            {
                int ScheduleID = 0;
                dbo.Command.CommandText = SQL.SelectCourse;
                dbo.Command.Parameters.AddWithValue("@StudentID", ID);
                dbo.Command.Parameters.AddWithValue("@CourseID", CourseID);
                if (dbo.Command.ExecuteNonQuery() == 1)
                {
                    // GetScheduleID reuses the @StudentID and @CourseID already on the command; if
                    // the pair is enrolled more than once, the first row's ID is returned.
                    dbo.Command.CommandText = SQL.GetScheduleID;
                    SqlDataReader rdr = dbo.Command.ExecuteReader();
                    if (rdr.Read())
                    {
                        ScheduleID = rdr.GetInt32(0);
                    }
                }
                return ScheduleID;
            }
        }

        public static bool DropCourse(int ID, int ScheduleID)
        {
            using (DBO dbo = new DBO())
            {
                // DropCourse ends with its WHERE condition, so the appended StudentID test limits
                // the delete to this student's row. A ScheduleID belonging to someone else deletes
                // nothing and returns false.
                dbo.Command.CommandText = SQL.DropCourse + " and StudentID=@StudentID";
                dbo.Command.Parameters.AddWithValue("@ScheduleID", ScheduleID);
                dbo.Command.Parameters.AddWithValue("@StudentID", ID);
                if (dbo.Command.ExecuteNonQuery() == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Lists the current-term courses taught by professor ID, with grade, credits and time
        /// slots; the per-row slot queries use separate connections, as in GetSelectedCourses.
        /// </summary>
        public static List<Course> GetProfessorSchedule(int ID)
        {
            using (DBO dbo = new DBO())
            {
                //get course list
                List<Course> CourseList = new List<Course>();
                dbo.Command.CommandText = SQL.GetProfessorSchedule;
                dbo.Command.Parameters.AddWithValue("@ID", ID);
                dbo.Command.Parameters.AddWithValue("@CurrentTerm", DateTime.Now.ToString("yyyyMM"));
                SqlDataReader rdr = dbo.Command.ExecuteReader();
                while (rdr.Read())
                {
                    Course c = new Course();
                    c.CourseCode = rdr.IsDBNull(0) ? null : rdr.GetString(0);
                    c.Title = rdr.GetString(1);
                    c.Grade = rdr.GetInt32(2);
                    c.Credits = rdr.GetDouble(3);
                    c.CourseID = rdr.GetInt32(4);
                    c.CourseTimesList = GetCourseTimesList(c.CourseID);

                    CourseList.Add(c);
                }
                return CourseList;
            }
        }

        /// <summary>
        /// Same filter as GetProfessorSchedule, but returns only code, title and ID, with no time
        /// slots.
        /// </summary>
        public static List<Course> GetProfessorCourseList(int ID)
        {
            using (DBO dbo = new DBO())
            {
                //get course list
                List<Course> CourseList = new List<Course>();
                dbo.Command.CommandText = SQL.GetProfessorCourseList;
                dbo.Command.Parameters.AddWithValue("@ID", ID);
                dbo.Command.Parameters.AddWithValue("@CurrentTerm", DateTime.Now.ToString("yyyyMM"));
                SqlDataReader rdr = dbo.Command.ExecuteReader();
                while (rdr.Read())
                {
                    Course c = new Course();
                    c.CourseCode = rdr.IsDBNull(0) ? null : rdr.GetString(0);
                    c.Title = rdr.GetString(1);
                    c.CourseID = rdr.GetInt32(2);

                    CourseList.Add(c);
                }
                return CourseList;
            }
        }

        public static List<StudentScore> GetProfessorGradingList(int CourseID)
        {
            using (DBO dbo = new DBO())
            {

                List<StudentScore> StudentScoreList = new List<StudentScore>();
                dbo.Command.CommandText = SQL.GetProfessorGradingList;
                dbo.Command.Parameters.AddWithValue("@CourseID", CourseID);

                SqlDataReader rdr = dbo.Command.ExecuteReader();
                while (rdr.Read())
                {
                    StudentScore ss = new StudentScore();
                    ss.ScheduleID = rdr.GetInt32(0);
                    ss.StudentID = rdr.GetInt32(1);
                    ss.StudentName = rdr.GetString(2);
                    ss.Score = rdr.IsDBNull(3) ? 0 : Convert.ToDouble(rdr.GetValue(3));

                    StudentScoreList.Add(ss);
                }
                return StudentScoreList;
            }
        }

        /// <summary>
        /// Runs on a fresh connection, so it can be called while a caller's reader is still open on
        /// another DBO. A NULL Weekday or StartTime makes GetString throw.
        /// </summary>
        public static List<CourseTime> GetCourseTimesList(int CourseID)
        {
            using (DBO dbo = new DBO())
            {
                List<CourseTime> CourseTimesList = new List<CourseTime>();
                dbo.Command.CommandText = SQL.GetCourseTimes;
                dbo.Command.Parameters.AddWithValue("@CourseID", CourseID);
                SqlDataReader rdr = dbo.Command.ExecuteReader();
                while (rdr.Read())
                {
                    CourseTime c = new CourseTime(rdr.GetInt32(0),rdr.GetString(1),rdr.GetString(2));
                    CourseTimesList.Add(c);
                }
                return CourseTimesList;
            }
        }

    }

    /// <summary>
    /// One row of a course's grading list; a Score of 0 also stands for no score.
    /// </summary>
    public class StudentScore
    {
        public int ScheduleID;
        public int StudentID;
        public string StudentName;
        public double Score;
    }

    /// <summary>
    /// A slot built with the two-argument constructor has CourseTimeID 0. UpdateCourseTimesLists
    /// matches slots on Weekday and StartTime and deletes only by the IDs of stored slots, so it
    /// does not need an ID on new ones.
    /// </summary>
    public class CourseTime
    {
        public int CourseTimeID;
        public string Weekday;
        public string StartTime;
        public CourseTime() { }
        public CourseTime(string Weekday, string StartTime)
        {
            this.Weekday = Weekday;
            this.StartTime = StartTime;
        }
        public CourseTime(int CourseTimeID, string Weekday, string StartTime)
        {
            this.CourseTimeID = CourseTimeID;
            this.Weekday = Weekday;
            this.StartTime = StartTime;
        }
    }
}
