/*
 * Answers the course requests, one small page per request: each overrides OnLoad and hands answer
 * a delegate that first runs the base page's OnLoad and then makes one Course, CourseList or
 * Teacher call whose result is the reply. Because the base OnLoad runs inside the delegate, an
 * exception it throws reaches answer the same way as one from the call. Pages on StudentCGIPage
 * pass s.ID and those on ProfessorCGIPage pass prof.ID, so the base OnLoad must set those members
 * before they are read.
 */
using System;
using System.Web.Script.Serialization;

namespace StudentCenter
{
    public class CourseListCGI : AdminCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return new CourseList().Courses; });
        }
    }

    public class CourseTimesCGI : AdminCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            // A missing or non-numeric CourseID makes int.Parse throw, so the reply is an error
            // rather than an empty list.
            answer(() => { base.OnLoad(e); return Course.GetCourseTimesList(int.Parse(Request["CourseID"])); });
        }
    }

    public class AddNewCourseCGI : AdminCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() =>
            {
                base.OnLoad(e);
                // The Course field holds the whole course as JSON, its times included; text that
                // is not valid JSON throws here, before anything is stored.
                Course c = new JavaScriptSerializer().Deserialize<Course>(Request["Course"]);
                Course.AddNewCourse(c);
                // The reply is read from c after AddNewCourse returns, so it is whatever id that
                // call leaves in the object; the tests use it as the new course's id.
                return c.CourseID;
            });
        }
    }

    public class UpdateCourseCGI : AdminCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return Course.UpdateCourse(new JavaScriptSerializer().Deserialize<Course>(Request["Course"])); });
        }
    }

    public class DeleteCourseCGI : AdminCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            // CourseID goes on as raw text, unlike the pages that parse it.
            answer(() => { base.OnLoad(e); return Course.DeleteCourse(Request["CourseID"]); });
        }
    }

    public class ProfessorListCGI : AdminCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return Teacher.GetProfessorList(); });
        }
    }

    public class SelectedCoursesCGI : StudentCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return Course.GetSelectedCourses(s.ID); });
        }
    }

    public class SelectableCoursesCGI : StudentCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return Course.GetSelectableCourses(s.ID); });
        }
    }

    public class SelectCourseCGI : StudentCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return Course.SelectCourse(s.ID, int.Parse(Request["CourseID"])); });
        }
    }

    public class DropCourseCGI : StudentCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return Course.DropCourse(s.ID, int.Parse(Request["ScheduleID"])); });
        }
    }

    public class ProfessorScheduleCGI : ProfessorCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return Course.GetProfessorSchedule(prof.ID); });
        }
    }

    public class ProfessorCourseListCGI : ProfessorCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return Course.GetProfessorCourseList(prof.ID); });
        }
    }

    public class GradingListCGI : ProfessorCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return Course.GetProfessorGradingList(int.Parse(Request["CourseID"])); });
        }
    }
}
