/*
 * Runs each site page end to end with xUnit through a Site client that signs in with the sample
 * users' names and passwords. PageTests follows the normal path of each page and checks replies
 * against known sample rows, such as course 1 (MATH101) and Alice's schedule; RuleTests covers
 * wrong passwords, error replies and the log, and the pages' error codes. Tests that add courses
 * or news change the shared database, so they first read current values such as MaxNewsID and
 * compare relative to them, not to fixed counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace StudentCenter.Tests
{
    // One test a job of ../shared/jobs.md, through its page on the started site and the sample data (db/data.sql).
    public class PageTests
    {
        /// <summary>
        /// Each helper calls Site.LogIn anew; in the sample data Smith and Jones are professors 2
        /// and 3, and Alice and Bob are students 4 and 5.
        /// </summary>
        static Site Admin() { return Site.LogIn("admin", "adminpass"); }
        static Site Smith() { return Site.LogIn("jsmith", "smithpass"); }
        static Site Jones() { return Site.LogIn("mjones", "jonespass"); }
        static Site Alice() { return Site.LogIn("abrown", "brownpass"); }
        static Site Bob() { return Site.LogIn("bgreen", "greenpass"); }

        // a course of a past term, so that it is in no professor's or student's list
        static Course NewCourse(string code, params CourseTime[] times)
        {
            return new Course { CourseCode = code, Title = "Test " + code, Grade = 3, Term = "201001", ProfessorID = 2, Credits = 2.5, CourseTimesList = times.ToList() };
        }

        static Dictionary<string, int> Paging(Site site)
        {
            // PageSize 2 sets how TotalPage is counted; MinNewsID, MaxNewsID and TotalPage are
            // then read by key.
            return site.Get<Dictionary<string, int>>("NewsPaging.aspx?PageSize=2");
        }

        [Fact]
        public void LogInAnswersThePersonAndSetsTheCookie()
        {
            Site site = new Site();
            Person p = Site.Json.Deserialize<Person>(site.Get("Login.aspx?Username=abrown&LoginPass=brownpass"));
            // Role 1 is the role the sample data gives Alice; the same Site then reaches
            // DisplayName, which needs the cookie Login set.
            Assert.Equal(new object[] { 4, "abrown", 1 }, new object[] { p.ID, p.Username, p.Role });
            Assert.Equal("Alice Brown", site.Get<string>("DisplayName.aspx"));
            // a cookie that Login did not set signs no one in
            var forged = new System.Net.WebClient();
            forged.Headers.Add("Cookie", "ID=4");
            // ID=4 is Alice's plain ID, yet it signs no one in because the page expects an
            // encrypted ticket.
            Assert.StartsWith("{Error: \"", forged.DownloadString(new Uri(Site.Root, "DisplayName.aspx")));
        }

        [Fact]
        public void DisplayNameIsTheFullName()
        {
            Assert.Equal("John Smith", Smith().Get<string>("DisplayName.aspx"));
        }

        [Fact]
        public void ProfileIsTheSignedInPersons()
        {
            Profile profile = Alice().Get<Profile>("Profile.aspx");
            Assert.Equal("abrown@studentcenter.example", profile.EmailAddress);
            Assert.Equal("First year.", profile.AboutMe);
            // ProfilePicLen 0 means no picture is stored, and ProfilePic then answers an empty
            // body.
            Assert.Equal(0, profile.ProfilePicLen);
            Assert.Empty(Alice().GetBytes("ProfilePic.aspx"));
        }

        [Fact]
        public void UpdatedProfileAndPictureComeBack()
        {
            Site bob = Bob();
            // 20000 random bytes from a fixed seed exceed the 4096-byte packet size that
            // stubs/SqlServer/Program.cs agrees on, so the picture has to cross several packets.
            byte[] pic = new byte[20000];
            new Random(7).NextBytes(pic);
            var form = new MultipartFormDataContent();
            form.Add(new StringContent("Bobby"), "PreferredName");
            form.Add(new StringContent("bob@example.org"), "EmailAddress");
            // The quotes check that AboutMe survives JSON encoding on the way in and out.
            form.Add(new StringContent("Likes \"chess\"."), "AboutMe");
            form.Add(new ByteArrayContent(pic), "ProfilePic", "me.png");
            Assert.Equal("true", bob.Post("UpdateProfile.aspx", form));

            Profile profile = bob.Get<Profile>("Profile.aspx");
            Assert.Equal(new object[] { "bob@example.org", "Likes \"chess\".", pic.Length },
                new object[] { profile.EmailAddress, profile.AboutMe, profile.ProfilePicLen });
            // DisplayName now gives the preferred name instead of the full name Bob Green.
            Assert.Equal("Bobby", bob.Get<string>("DisplayName.aspx"));
            Assert.Equal(pic, bob.GetBytes("ProfilePic.aspx"));
            // a field left out is saved empty
            Assert.Equal("true", bob.Get("UpdateProfile.aspx?PreferredName=Bobby&EmailAddress=bob@example.org"));
            Assert.Null(bob.Get<Profile>("Profile.aspx").AboutMe);
        }

        [Fact]
        public void NewsPagingCountsThePages()
        {
            var paging = Paging(Alice());
            Assert.Equal(1, paging["MinNewsID"]);
            // With PageSize 2 and ids 1 to MaxNewsID, TotalPage rounds up: for MaxNewsID 5, (5 +
            // 1) / 2 = 3 pages.
            Assert.Equal((paging["MaxNewsID"] + 1) / 2, paging["TotalPage"]);
        }

        [Fact]
        public void NewsPagesGoBothWaysOverTheSameItems()
        {
            Site alice = Alice();
            int max = Paging(alice)["MaxNewsID"];
            // BottomNewsID max + 1 starts above the newest item, so the first page holds the two
            // highest ids, newest first: for max 6, ids 6 and 5.
            List<News> first = alice.Get<List<News>>("NewsPage.aspx?Next=true&PageSize=2&TopNewsID=0&BottomNewsID=" + (max + 1));
            Assert.Equal(new[] { max, max - 1 }, first.Select(n => n.NewsID));
            // Passing the lowest id shown, max - 1, as BottomNewsID gives the next two older
            // items: for max 6, ids 4 and 3.
            List<News> second = alice.Get<List<News>>("NewsPage.aspx?Next=true&PageSize=2&TopNewsID=0&BottomNewsID=" + (max - 1));
            Assert.Equal(new[] { max - 2, max - 3 }, second.Select(n => n.NewsID));
            // Going back with TopNewsID max - 2 gives the two items above it in ascending order,
            // hence the reversed comparison: for max 6, TopNewsID 4 gives 5 then 6.
            List<News> back = alice.Get<List<News>>("NewsPage.aspx?Next=false&PageSize=2&BottomNewsID=0&TopNewsID=" + (max - 2));
            Assert.Equal(first.Select(n => n.NewsTitle).Reverse(), back.Select(n => n.NewsTitle));
        }

        [Fact]
        public void UnreadNewsCountsWhatCameAfter()
        {
            Site alice = Alice();
            int max = Paging(alice)["MaxNewsID"];
            // Last read at max - 2 leaves max - 1 and max unread, so the count is 2.
            Assert.Equal(2, alice.Get<Dictionary<string, int>>("UnreadNews.aspx?LastReadNewsID=" + (max - 2))["UnreadNewsCount"]);
        }

        [Fact]
        public void PostedNewsIsUnreadAndOnTheFirstPage()
        {
            Site admin = Admin();
            int max = Paging(admin)["MaxNewsID"];
            // The + signs in the query decode as spaces, so the title is Open day.
            Assert.Equal("true", admin.Get("UploadNews.aspx?NewsTitle=Open+day&NewsContent=Saturday"));
            Assert.Equal(1, admin.Get<Dictionary<string, int>>("UnreadNews.aspx?LastReadNewsID=" + max)["UnreadNewsCount"]);
            // BottomNewsID max + 2 starts above the new item, whose id is max + 1, so it comes
            // first on the page.
            News top = admin.Get<List<News>>("NewsPage.aspx?Next=true&PageSize=3&TopNewsID=0&BottomNewsID=" + (max + 2))[0];
            Assert.Equal(new object[] { max + 1, "Open day", "Saturday" }, new object[] { top.NewsID, top.NewsTitle, top.NewsContent });
        }

        [Fact]
        public void CourseListHasEveryCourseWithItsProfessor()
        {
            List<Course> courses = Admin().Get<List<Course>>("CourseList.aspx");
            Course calculus = courses.Single(c => c.CourseCode == "MATH101");
            // Calculus has a null Term, and its ProfessorName reads Professor Smith, not the
            // display name John Smith.
            Assert.Equal(new object[] { 1, "Calculus I", 1, null, 2, "Professor Smith", 3.0 }, new object[] {
                calculus.CourseID, calculus.Title, calculus.Grade, calculus.Term, calculus.ProfessorID, calculus.ProfessorName, calculus.Credits });
            Assert.Equal("201501", courses.Single(c => c.CourseCode == "HIST100").Term);
        }

        [Fact]
        public void CourseTimesAreTheCoursesWeeklyTimes()
        {
            List<CourseTime> times = Admin().Get<List<CourseTime>>("CourseTimes.aspx?CourseID=1");
            Assert.Equal(new[] { "Monday 09:00", "Wednesday 09:00" }, times.Select(t => t.Weekday + " " + t.StartTime));
        }

        [Fact]
        public void AddedCourseIsListedWithItsTimes()
        {
            Site admin = Admin();
            // The reply to AddNewCourse is the new id as text, parsed here for the later lookups.
            int id = int.Parse(admin.PostCourse("AddNewCourse.aspx", NewCourse("ART100", new CourseTime("Monday", "15:00"), new CourseTime("Friday", "08:00"))));
            Assert.Equal("Test ART100", admin.Get<List<Course>>("CourseList.aspx").Single(c => c.CourseID == id).Title);
            Assert.Equal(new[] { "Monday 15:00", "Friday 08:00" },
                admin.Get<List<CourseTime>>("CourseTimes.aspx?CourseID=" + id).Select(t => t.Weekday + " " + t.StartTime));
        }

        [Fact]
        public void UpdatedCourseHasItsNewTitleAndTimes()
        {
            Site admin = Admin();
            Course c = NewCourse("ART200", new CourseTime("Monday", "15:00"), new CourseTime("Friday", "08:00"));
            c.CourseID = int.Parse(admin.PostCourse("AddNewCourse.aspx", c));
            // The Monday time's id is kept to show that a time sent again unchanged keeps its id
            // instead of being replaced.
            int monday = admin.Get<List<CourseTime>>("CourseTimes.aspx?CourseID=" + c.CourseID)[0].CourseTimeID;
            c.Title = "Sculpture";
            // Friday is left out and Sunday added, so the update must drop one time, keep one and
            // add one.
            c.CourseTimesList = new List<CourseTime> { new CourseTime("Monday", "15:00"), new CourseTime("Sunday", "10:00") };
            Assert.Equal("true", admin.PostCourse("UpdateCourse.aspx", c));

            Assert.Equal("Sculpture", admin.Get<List<Course>>("CourseList.aspx").Single(x => x.CourseID == c.CourseID).Title);
            List<CourseTime> times = admin.Get<List<CourseTime>>("CourseTimes.aspx?CourseID=" + c.CourseID);
            Assert.Equal(new[] { "Monday 15:00", "Sunday 10:00" }, times.Select(t => t.Weekday + " " + t.StartTime));
            Assert.Equal(monday, times[0].CourseTimeID);
            // a course of every term (Term NULL) updates too
            Course calculus = admin.Get<List<Course>>("CourseList.aspx").Single(x => x.CourseID == 1);
            calculus.CourseTimesList = admin.Get<List<CourseTime>>("CourseTimes.aspx?CourseID=1");
            Assert.Equal("true", admin.PostCourse("UpdateCourse.aspx", calculus));
        }

        [Fact]
        public void DeletedCourseIsGone()
        {
            Site admin = Admin();
            string id = admin.PostCourse("AddNewCourse.aspx", NewCourse("ART300", new CourseTime("Monday", "15:00")));
            Assert.Equal("true", admin.Get("DeleteCourse.aspx?CourseID=" + id));
            Assert.DoesNotContain(admin.Get<List<Course>>("CourseList.aspx"), c => c.CourseID.ToString() == id);
            Assert.Empty(admin.Get<List<CourseTime>>("CourseTimes.aspx?CourseID=" + id));
            // Deleting the same id a second time answers false.
            Assert.Equal("false", admin.Get("DeleteCourse.aspx?CourseID=" + id));
        }

        [Fact]
        public void ProfessorListHasTheProfessors()
        {
            var professors = Admin().Get<List<Dictionary<string, object>>>("ProfessorList.aspx");
            // ProfessorList items are read as dictionaries keyed by ProfessorID and ProfessorName.
            Assert.Equal(new[] { "2 John Smith", "3 Mary Jones" }, professors.Select(t => t["ProfessorID"] + " " + t["ProfessorName"]));
        }

        [Fact]
        public void GradeIsTheAverageScore()
        {
            // 87.5 is the average of Alice's scores in the sample data.
            Assert.Equal(87.5, Alice().Get<double>("Grade.aspx"));
        }

        [Fact]
        public void SelectedCoursesAreTheCurrentOnesWithTimes()
        {
            Course calculus = Alice().Get<List<Course>>("SelectedCourses.aspx").Single();
            // ScheduleID 1 is the sample row enrolling Alice in course 1; the 2 counts its weekly
            // times, Monday and Wednesday.
            Assert.Equal(new object[] { 1, 1, "MATH101", "Professor Smith", 3.0, 2 }, new object[] {
                calculus.ScheduleID, calculus.CourseID, calculus.CourseCode, calculus.ProfessorName, calculus.Credits, calculus.CourseTimesList.Count });
        }

        [Fact]
        public void SelectableCoursesAreTheCurrentFirstGradeOnes()
        {
            List<Course> courses = Alice().Get<List<Course>>("SelectableCourses.aspx");
            // The codes are sorted before comparing so the page's order does not matter; each
            // number is that course's count of times.
            Assert.Equal(new[] { "MATH101 2", "PHYS101 1" }, courses.Select(c => c.CourseCode + " " + c.CourseTimesList.Count).OrderBy(s => s));
        }

        [Fact]
        public void ChosenCourseIsSelectedUntilDropped()
        {
            Site alice = Alice();
            // SelectCourse answers the ScheduleID of the new enrolment.
            int schedule = alice.Get<int>("SelectCourse.aspx?CourseID=2");
            Assert.Equal(schedule, alice.Get<List<Course>>("SelectedCourses.aspx").Single(c => c.CourseID == 2).ScheduleID);
            // Bob's drop of Alice's schedule answers false and leaves the schedule in place, since
            // Alice's own drop afterwards still answers true.
            Assert.Equal("false", Bob().Get("DropCourse.aspx?ScheduleID=" + schedule));
            Assert.Equal("true", alice.Get("DropCourse.aspx?ScheduleID=" + schedule));
            Assert.DoesNotContain(alice.Get<List<Course>>("SelectedCourses.aspx"), c => c.CourseID == 2);
            Assert.Equal("false", alice.Get("DropCourse.aspx?ScheduleID=" + schedule));
        }

        [Fact]
        public void ProfessorScheduleHasTheCurrentCoursesWithTimes()
        {
            List<Course> courses = Smith().Get<List<Course>>("ProfessorSchedule.aspx");
            Assert.Equal(new[] { "Calculus I 1 2", "Physics I 1 1" }, courses.Select(c => c.Title + " " + c.Grade + " " + c.CourseTimesList.Count));
        }

        [Fact]
        public void ProfessorCourseListHasTheCurrentCourses()
        {
            Assert.Equal(new[] { "CHEM201" }, Jones().Get<List<Course>>("ProfessorCourseList.aspx").Select(c => c.CourseCode));
        }

        [Fact]
        public void GradingListHasTheStudentsAndScores()
        {
            var list = Jones().Get<List<StudentScore>>("GradingList.aspx?CourseID=1");
            // Bob has no score yet and is listed with 0.
            Assert.Equal(new[] { "4 Alice Brown 85", "5 Bob Green 0" }, list.Select(s => s.StudentID + " " + s.StudentName + " " + s.Score));
        }
    }

    // The rules and error paths that the jobs rest on.
    public class RuleTests
    {
        [Fact]
        public void WrongPasswordAnswersFalseAndSetsNoCookie()
        {
            Site site = new Site();
            Assert.Equal("false", site.Get("Login.aspx?Username=abrown&LoginPass=wrong"));
            Assert.Null(site.ID);
            // With no cookie, DisplayName fails with a NullReferenceException, which comes back as
            // an error reply.
            Assert.StartsWith("{Error: \"System.NullReferenceException", site.Get("DisplayName.aspx"));
        }

        [Fact]
        public void ErrorsAreAnsweredAndLogged()
        {
            Site admin = Site.LogIn("admin", "adminpass");
            // An empty PageSize makes int.Parse throw FormatException, and the error reply must
            // hold no raw line break.
            string answer = admin.Get("NewsPaging.aspx?PageSize=");
            Assert.StartsWith("{Error: \"System.FormatException", answer);
            Assert.DoesNotContain("\n", answer);
            // %7BCourseCode decodes to {CourseCode, a cut-off JSON text, so deserializing the
            // course throws.
            Assert.StartsWith("{Error: \"", admin.Get("AddNewCourse.aspx?Course=%7BCourseCode"));

            string log = Environment.GetEnvironmentVariable("STUDENTCENTER_LOG");
            // The log is opened for reading with ReadWrite sharing, so a writer that still has the
            // file open does not block it.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string text = reader.ReadToEnd();
                // Each request is logged under a header line naming its path and query.
                Assert.Contains("------------New /NewsPaging.aspx?PageSize= Request------------", text);
                Assert.Contains("System.FormatException", text);
            }
        }

        [Fact]
        public void UpdatingAMissingCourseAnswersErrorCode002()
        {
            // CourseID 9999 is not in the sample data, so UpdateCourse answers with its error code
            // 002 text.
            Course missing = new Course { CourseID = 9999, CourseCode = "NONE", Title = "None", Term = "201001", ProfessorID = 2 };
            Assert.Contains("UpdateCourse ErrorCode = 002", Site.LogIn("admin", "adminpass").PostCourse("UpdateCourse.aspx", missing));
        }

        [Fact]
        public void CourseWithATimeWithoutWeekdayIsNotAdded()
        {
            Site admin = Site.LogIn("admin", "adminpass");
            Course c = new Course { CourseCode = "BAD100", Title = "Bad", Term = "201001", ProfessorID = 2,
                CourseTimesList = new List<CourseTime> { new CourseTime(null, "10:00") } };
            // A time with a null Weekday makes AddNewCourse answer an error code starting 00, and
            // the next check shows that no part of the course was kept.
            Assert.Contains("AddNewCourse ErrorCode=00", admin.PostCourse("AddNewCourse.aspx", c));
            Assert.DoesNotContain(admin.Get<List<Course>>("CourseList.aspx"), x => x.CourseCode == "BAD100");
        }
    }
}
