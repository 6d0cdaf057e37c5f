/*
 * Registers a mobile user through SP_MobileUserRegistration with @Ind 1 and, on a new
 * registration, texts the generated OTP to the user. The procedure's first table carries a res
 * flag. A value of "1" means created and comes with MobileNo and GeneratedOTP columns; "2" means
 * the mobile number already exists. The OTP column is removed before any result leaves this
 * method, and an SMS failure replaces the whole response with the gateway's.
 */
using ShareModel.MobileUserReg;
using ShareModel.Common;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using DataAccess.Common;

namespace DataAccess.MobileUserReg
{
    public class DL_MobileUserReg
    {
        SqlDataAdapter da;
        DataTable dt;
        DataSet ds;
        APIResponse res;
        ClsConnection clsConn;
        public APIResponse SaveMobileUserData(PL_MobileUserReg SaveModel)
        {
            res = new APIResponse();
            clsConn = new ClsConnection();
            try
            {
                using (SqlConnection conn = new SqlConnection(clsConn.SqlConnection()))
                {

                    da = new SqlDataAdapter("SP_MobileUserRegistration", conn);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;
                    da.SelectCommand.Parameters.AddWithValue("@Ind", 1);
                    da.SelectCommand.Parameters.AddWithValue("@Name", SaveModel.Name);
                    da.SelectCommand.Parameters.AddWithValue("@MobileNo", SaveModel.MobileNo);
                    da.SelectCommand.Parameters.AddWithValue("@LoginId", SaveModel.LoginId);
                    da.SelectCommand.Parameters.AddWithValue("@Password", SaveModel.Password);
                    da.SelectCommand.CommandTimeout = 0;
                    // A DataSet is filled rather than a DataTable, and only its first table is
                    // read.
                    ds = new DataSet();

                    da.Fill(ds);
                    da.Dispose();
                    if (ds != null && ds.Tables.Count>0)
                    {
                        // The first table must hold at least one row with a res column. Reading
                        // Rows[0] of an empty table throws, and the catch reports it as code 0.
                        if(ds.Tables[0].Rows[0]["res"].ToString()=="1")
                        {
                            string mobileNo = ds.Tables[0].Rows[0]["MobileNo"].ToString();
                            string otp = ds.Tables[0].Rows[0]["GeneratedOTP"].ToString();
                            ds.Tables[0].Columns.Remove("GeneratedOTP");
                            // The SMS goes to the number returned by the procedure, not the one
                            // submitted, using the same fixed template as a resend with var_1 set
                            // to the OTP.
                            if (mobileNo != "")
                            {
                                DL_ClsCommon objClsCommon = new DL_ClsCommon();
                                ComplainReg templateValues = new ComplainReg();
                                templateValues.var_1 = otp;
                                APIResponse smsResult = objClsCommon.CallSMSGetApi(mobileNo, "1407161769114350582", templateValues);
                                if (smsResult.successcode != "1")
                                {
                                    return smsResult;
                                }
                            }
                            res.successcode = "1";
                            res.data = ds.Tables[0];
                            res.msg = "success";
                        }
                        else if(ds.Tables[0].Rows[0]["res"].ToString()=="2")
                        {
                            // The column may be absent in this case, so it is removed only if
                            // present. The whole DataSet, not just its first table, becomes the
                            // data.
                            if (ds.Tables[0].Columns.Contains("GeneratedOTP"))
                            {
                                ds.Tables[0].Columns.Remove("GeneratedOTP");
                            }
                            res.successcode = "2";
                            res.data = ds;
                            res.msg = "Mobile No. already Exists";
                        }
                       
                    }
                    else
                    {
                        res.successcode = "0";
                        res.data = null;
                        res.msg = "Record not found";
                    }
                }
            }
            catch (Exception ex)
            {
                res.successcode = "0";
                res.data = null;
                res.msg = ex.Message;
            }
            return res;
        }
    }
}
