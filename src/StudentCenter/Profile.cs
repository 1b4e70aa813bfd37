/*
 * Reads and saves a user's profile text fields and picture, keyed by Person.ID. Update writes the
 * text fields first and uploads the picture only after that succeeds, each on its own connection.
 * A failed picture upload therefore keeps the text change and reports false.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Data;

namespace StudentCenter
{
    public class Profile
    {
        public string EmailAddress;
        public string AboutMe;
        public int ProfilePicLen;
        public string PreferredName;

        public Profile() { }

        /// <summary>
        /// A missing user row leaves every field at its default, null or 0.
        /// </summary>
        public Profile(Person p)
        {
            using (DBO dbo = new DBO())
            {        
                dbo.Command.CommandText = SQL.GetProfileSQL;
                dbo.Command.Parameters.AddWithValue("@ID", p.ID);

                SqlDataReader rdr;
                rdr = dbo.Command.ExecuteReader();
                if (rdr.Read())
                {
                    EmailAddress = rdr.IsDBNull(0) ? null : rdr.GetString(0);
                    AboutMe = rdr.IsDBNull(1) ? null : rdr.GetString(1);
                    ProfilePicLen = rdr.IsDBNull(2) ? 0 : rdr.GetInt32(2);
                }
            }
        }

        //save the updated profile, will succeed even if fields are empty
        public static Boolean Update(Person p, Profile sp, byte[] pic)
        {
            using (DBO dbo = new DBO())
            {

                dbo.Command.CommandText = SQL.UpdateProfileSQL;

                // Null fields are stored as NULL; empty strings are stored as empty strings.
                dbo.Command.Parameters.AddWithValue("@PreferredName", (object)sp.PreferredName ?? DBNull.Value);
                dbo.Command.Parameters.AddWithValue("@EmailAddress", (object)sp.EmailAddress ?? DBNull.Value);
                dbo.Command.Parameters.AddWithValue("@AboutMe", (object)sp.AboutMe ?? DBNull.Value);

                dbo.Command.Parameters.AddWithValue("@ID", p.ID);

                int response = dbo.Command.ExecuteNonQuery();
                if (response == 1)
                {
                    // The upload runs only when the profile update hit exactly one row; a null pic
                    // counts as success without touching the stored picture.
                    if (pic == null || UploadPic(p, pic))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        //upload profile picture
        private static Boolean UploadPic(Person p, byte[] pic)
        {
            using (DBO dbo = new DBO())
            {
                dbo.Command.CommandText = SQL.UploadPicSQL;

                // AddWithValue with a byte array sends a varbinary parameter.
                dbo.Command.Parameters.AddWithValue("@ProfilePic", pic);
                dbo.Command.Parameters.AddWithValue("@ID", p.ID);

                int response = dbo.Command.ExecuteNonQuery();
                if (response == 1)
                {
                    return true;
                }
                return false;
            }

        }
    }

}
