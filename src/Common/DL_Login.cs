/*
 * Checks a login ID and password through stored procedure SP_MobileUserRegistration with @Ind 3.
 * The result is wrapped in an APIResponse: code "1" with the returned rows as data when any row
 * comes back, and code "0" with a message when none does or an exception is raised.
 */
using ShareModel.Common;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess.Common
{
    public class DL_Login
    {
        SqlDataAdapter da;
        DataTable dt;
        APIResponse res;
        ClsConnection clsConn;

        public APIResponse GetLogin(ClsUserMaster objUser)
        {
            res = new APIResponse();
            clsConn = new ClsConnection();
            try
            {
                using (SqlConnection conn = new SqlConnection(clsConn.SqlConnection()))
                {

                    da = new SqlDataAdapter("SP_MobileUserRegistration", conn);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;
                    da.SelectCommand.Parameters.AddWithValue("@Ind", 3);
                    da.SelectCommand.Parameters.AddWithValue("@LoginId", objUser.LoginID);
                    da.SelectCommand.Parameters.AddWithValue("@Password", objUser.UserPassword);
                    // A CommandTimeout of 0 lets the procedure run with no time limit.
                    da.SelectCommand.CommandTimeout = 0;
                    dt = new DataTable();
                    da.Fill(dt);
                    da.Dispose();
                    if (dt != null)
                    {
                        // Any returned row counts as a successful login, and the procedure's
                        // result columns reach the caller unchanged.
                        if (dt.Rows.Count > 0)
                        {
                            res.data = dt;
                            res.successcode = "1";
                            res.msg = "success";
                            dt.Dispose();
                        }
                        else
                        {
                            res.successcode = "0";
                            res.msg = "Login-ID and Password not approved.";
                        }
                    }
                    else
                    {
                        res.successcode = "0";
                        res.msg = "Login-ID and Password not found in database.";
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors such as a missing "Conn" connection string or a database failure are
                // reported as code 0 with the exception text.
                res.successcode = "0";
                res.data = null;
                res.msg = ex.Message;
            }
            return res;
        }
    }
}
