using System;
using System.Net;
using System.Net.Http;
using System.Web.Script.Serialization;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace StudentCenter.Tests
{
    // The started site (start.sh) as one browser: its own cookies, the pages called over HTTP.
    public class Site
    {
        public static readonly Uri Root = new Uri("http://127.0.0.1:8080/");
        public static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        readonly CookieContainer cookies = new CookieContainer();
        readonly HttpClient http;

        public Site()
        {
            http = new HttpClient(new HttpClientHandler { CookieContainer = cookies }) { BaseAddress = Root };
        }

        public static Site LogIn(string username, string password)
        {
            Site site = new Site();
            // Logs in with a GET. The page text is dropped; only the cookies it sets stay in this
            // site's container.
            site.Get("Login.aspx?Username=" + username + "&LoginPass=" + password);
            return site;
        }

        /// <summary>
        /// Null until the site has set an ID cookie for Root.
        /// </summary>
        public Cookie ID { get { return cookies.GetCookies(Root)["ID"]; } }

        public string Get(string page)
        {
            return http.GetStringAsync(page).Result;
        }

        public T Get<T>(string page)
        {
            return Json.Deserialize<T>(Get(page));
        }

        public byte[] GetBytes(string page)
        {
            return http.GetByteArrayAsync(page).Result;
        }

        public string Post(string page, HttpContent form)
        {
            return http.PostAsync(page, form).Result.Content.ReadAsStringAsync().Result;
        }

        public string PostCourse(string page, Course c)
        {
            // Sends the course as one form field, Course, holding its JSON text.
            return Post(page, new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("Course", Json.Serialize(c)) }));
        }
    }
}
