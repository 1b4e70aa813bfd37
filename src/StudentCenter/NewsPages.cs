/*
 * Answers the news requests: any person on PersonCGIPage can page through and count news, while
 * UploadNewsCGI, on AdminCGIPage, posts an item from its title and content fields.
 */
using System;

namespace StudentCenter
{
    public class NewsPagingCGI : PersonCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return new NewsPaging(int.Parse(Request["PageSize"])); });
        }
    }

    public class NewsPageCGI : PersonCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() =>
            {
                base.OnLoad(e);
                // All four fields must be present and parse, or the reply is an error; the tests
                // ask for older items by passing the lowest id shown as BottomNewsID, and for
                // newer ones by passing the highest shown as TopNewsID.
                return new NewsPage(Boolean.Parse(Request["Next"]), int.Parse(Request["PageSize"]),
                    int.Parse(Request["BottomNewsID"]), int.Parse(Request["TopNewsID"])).NewsList;
            });
        }
    }

    public class UnreadNewsCGI : PersonCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return new UnreadNews(Request["LastReadNewsID"]); });
        }
    }

    public class UploadNewsCGI : AdminCGIPage
    {
        protected override void OnLoad(EventArgs e)
        {
            answer(() => { base.OnLoad(e); return new News(Request["NewsTitle"], Request["NewsContent"]).UploadNews(); });
        }
    }
}
