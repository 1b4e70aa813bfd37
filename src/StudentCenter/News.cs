/*
 * Reads and writes the News table. NewsPaging counts pages and finds the ID range once, NewsPage
 * fetches one page next to a boundary ID, UploadNews inserts a post, and UnreadNews counts posts
 * newer than a given ID. Paging is by key: the caller passes the lowest or highest NewsID it is
 * showing, not a page number.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;

namespace StudentCenter
{
    public class NewsPaging
    {
        public int MaxNewsID;
        public int MinNewsID;
        public int TotalPage;

        public NewsPaging(int PageSize)
        {
            using (DBO dbo = new DBO())
            {
                dbo.Command.CommandText = SQL.InitializePageSQL;
                SqlDataReader rdr;
                rdr = dbo.Command.ExecuteReader();
                int TotalNews = 0;
                if (rdr.Read())
                {
                    MaxNewsID = rdr.IsDBNull(0) ? 0 : rdr.GetInt32(0);
                    MinNewsID = rdr.IsDBNull(1) ? 0 : rdr.GetInt32(1);
                    TotalNews = rdr.IsDBNull(2) ? 0 : rdr.GetInt32(2);
                }
                // Ceiling division: 25 news with PageSize 10 gives 25/10 = 2, and since 2*10 < 25
                // one page is added, for 3. PageSize 0 throws DivideByZeroException, and an empty
                // table gives 0 for both IDs and 0 pages.
                TotalPage = TotalNews / PageSize;
                if (TotalPage * PageSize < TotalNews)
                {
                    TotalPage++;
                }
            }
        }
    }

    public class NewsPage
    {
        public List<News> NewsList;
        public NewsPage(Boolean Next, int PageSize, int BottomNewsID, int TopNewsID)
        {
            using (DBO dbo = new DBO())
            {
                // Next takes the PageSize rows below BottomNewsID, newest first. Otherwise it
                // takes the rows above TopNewsID in ascending order, so a previous page comes back
                // oldest first. PageSize enters the SQL text through string.Format.
                if (Next)
                {
                    dbo.Command.CommandText = string.Format(SQL.NewsListNextSQL, PageSize);
                    dbo.Command.Parameters.AddWithValue("@BottomNewsID", BottomNewsID);
                }
                else
                {
                    dbo.Command.CommandText = string.Format(SQL.NewsListPrevSQL, PageSize);
                    dbo.Command.Parameters.AddWithValue("@TopNewsID", TopNewsID);
                }
                SqlDataReader rdr;
                rdr = dbo.Command.ExecuteReader();

                NewsList = new List<News>();
                while (rdr.Read())
                {
                    News n = new News();
                    n.NewsID = rdr.IsDBNull(0) ? 0 : rdr.GetInt32(0);
                    n.NewsTitle = rdr.IsDBNull(1) ? null : rdr.GetString(1);
                    n.NewsContent = rdr.IsDBNull(2) ? null : rdr.GetString(2);
                    // PostDateTime is read as a string because the query converts it to text with
                    // style 120.
                    n.PostDateTime = rdr.IsDBNull(3) ? null : rdr.GetString(3);
                    NewsList.Add(n);
                }
            }
        }

    }

    public class News
    {
        public int NewsID;
        public string NewsTitle;
        public string PostDateTime;
        public string NewsContent;

        public News() { }

        public News(string NewsTitle, string NewsContent)
        {
            this.NewsTitle = NewsTitle;
            this.NewsContent = NewsContent;
        }

        public bool UploadNews()
        {
            using (DBO dbo = new DBO())
            {
                // The insert lists values by position (title, CURRENT_TIMESTAMP, content), so it
                // relies on the News table's column order. The method returns true only when one
                // row is inserted.
                dbo.Command.CommandText = SQL.NewsUploadSQL;
                dbo.Command.Parameters.AddWithValue("@NewsTitle", NewsTitle);
                dbo.Command.Parameters.AddWithValue("@NewsContent", NewsContent);
                  
                int response = dbo.Command.ExecuteNonQuery();
                if (response == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

    }

    public class UnreadNews
    {
        public int UnreadNewsCount;
        public UnreadNews(string LastReadNewsID)
        {
            using (DBO dbo = new DBO())
            {
                dbo.Command.CommandText = SQL.NewsCountSQL;
                // The ID is sent as a string, and SQL Server converts it when comparing with
                // NewsID; the result counts posts with a higher ID.
                dbo.Command.Parameters.AddWithValue("@LastReadNewsID", LastReadNewsID);

                SqlDataReader rdr = dbo.Command.ExecuteReader();
                if (rdr.Read())
                {
                    UnreadNewsCount = rdr.IsDBNull(0) ? 0 : rdr.GetInt32(0);
                }
                else
                {
                    UnreadNewsCount = 0;
                }
            }
        }
    }

}
