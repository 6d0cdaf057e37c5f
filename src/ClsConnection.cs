/*
 * Reads the connection string stored under the "Conn" configuration entry.
 */
using System.Configuration;

namespace DataAccess
{
    public class ClsConnection
    {
        public string SqlConnection()
        {
            return ConfigurationManager.ConnectionStrings["Conn"].ConnectionString;
        }
    }
}
