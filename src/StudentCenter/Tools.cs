/*
 * Base pages for request handlers that reply with JSON. CGIPage logs each request and wraps
 * handler work in answer. PersonCGIPage builds the current Person from the auth cookie, and the
 * Student, Professor and Admin variants call base.OnLoad first so p exists before they wrap it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Web.Script.Serialization;
using StudentCenter;

namespace StudentCenter
{
    public class CGIPage : Page
    {
        public void log(params object[] message)
        {
            Tools.Debug.add_log(@"c:\log\ASPXCGILog.txt", message);
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            log("------------New {0} Request------------", Request.RawUrl);
        }
        protected string logError(Exception ex)
        {
            log(ex.ToString());
            // Doubled braces produce literal braces, giving {Error: "..."} around the exception
            // text passed through EncodeStringForJavaScript.
            return String.Format("{{Error: \"{0}\"}}",
                Tools.Web.EncodeStringForJavaScript(ex.ToString()));
        }
        //write what the job returns as JSON, or the error when it throws
        protected void answer(Func<object> job)
        {
            try
            {
                Response.Write(new JavaScriptSerializer().Serialize(job()));
            }
            catch (Exception ex)
            {
                Response.Write(logError(ex));
            }
        }
    }

    public class PersonCGIPage : CGIPage
    {
        public Person p;
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The ID cookie holds a forms-authentication ticket whose Name is the user ID. A
            // missing cookie, a ticket that fails to decrypt or a non-numeric name throws here.
            p = new Person(int.Parse(FormsAuthentication.Decrypt(Request.Cookies["ID"].Value).Name));
        }
    }

    public class StudentCGIPage : PersonCGIPage
    {
        public Student s;
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            s = new Student(p);
        }
    }

    public class ProfessorCGIPage : PersonCGIPage
    {
        public Professor prof;
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            prof = new Professor(p);
        }
    }

    public class AdminCGIPage : PersonCGIPage
    {
        public Admin a;
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            a = new Admin(p);
        }
    }
}
