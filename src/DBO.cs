using System;
using System.Data.SqlClient;
using System.Configuration;
// You must have a reference of the System.Configuration namespace to use ConfigurationManager. 

/// <summary>
/// Create a database object, connect to database and manage 
/// Please always add "using" clause when instantiate DBO class
/// </summary>
public class DBO : IDisposable
{
    private SqlConnection Connection;
    public SqlCommand Command;

    /// <summary>
    /// Opens the connection immediately, so each instance holds one live connection until disposed;
    /// every caller wraps it in using.
    /// </summary>
    public DBO()
    {
        string connection_string =
            ConfigurationManager.AppSettings["connection_string"];
        Connection = new SqlConnection(connection_string);
        Connection.Open();

        Command = new SqlCommand();
        Command.Connection = Connection;
    }
    
    public void Dispose()
    {
        if (Command != null)
        {
            Command.Dispose();
        }
        if (Connection != null)
        {
            // Closing here also rolls back any transaction still open on this connection.
            Connection.Close();
            Connection.Dispose();
        }
    }
}
