/*
 * Handles sign-in and the per-person pages. LoginCGI, on the plain CGIPage, checks the name and
 * password and on success sets an ID cookie holding an encrypted forms-authentication ticket for
 * the person's ID; the other pages build on PersonCGIPage or StudentCGIPage and read p or s.
 * ProfilePicCGI writes raw bytes with its own error handling instead of going through answer.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;

namespace StudentCenter
{
    public class LoginCGI : CGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() =>
            {
                base.OnLoad(e);
                Person person = new Person(Request["Username"]);
                if (!person.Login(Request["LoginPass"]))
                {
                    // A wrong password answers false and sets no cookie, so later pages find no
                    // one signed in.
                    return false;
                }
                // The ticket is not persistent and times out after 30 minutes; because it is
                // encrypted, a hand-written ID cookie is refused, as the tests check.
                Response.Cookies.Add(new HttpCookie("ID", FormsAuthentication.Encrypt(new FormsAuthenticationTicket(person.ID.ToString(), false, 30))));
                return person;
            });
        }
    }

    public class DisplayNameCGI : PersonCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return p.DisplayName(); });
        }
    }

    public class ProfileCGI : PersonCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return p.GetProfile(); });
        }
    }

    public class UpdateProfileCGI : PersonCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() =>
            {
                base.OnLoad(e);
                HttpPostedFile file = Request.Files["ProfilePic"];
                byte[] pic = null;
                // Without an uploaded file, or with an empty one, pic stays null and is passed on
                // as null; a text field left out of the request arrives as null too.
                if (file != null && file.ContentLength > 0)
                {
                    pic = new BinaryReader(file.InputStream).ReadBytes(file.ContentLength);
                }
                return p.UpdateProfile(Request["PreferredName"], Request["EmailAddress"], Request["AboutMe"], pic);
            });
        }
    }

    public class ProfilePicCGI : PersonCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                base.OnLoad(e);
                byte[] pic = p.GetProfilePic();
                // Nothing is written when there is no picture, so the reply body is then empty.
                if (pic != null)
                {
                    Response.BinaryWrite(pic);
                }
            }
            catch (Exception ex)
            {
                Response.Write(logError(ex));
            }
        }
    }

    public class GradeCGI : StudentCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return s.GetGrade(); });
        }
    }
}
