/*
 * Checks and resends OTPs for mobile users, with stored procedure SP_MobileUserRegistration
 * choosing the action by @Ind. GetOtpMatches sends the number and the entered OTP with @Ind 2 and
 * maps the first row's res column to a code: "1" matched, "2" not matched. ResentOTP uses @Ind 4
 * to fetch the OTP stored for a number, removes it from the result table, and texts it through
 * DL_ClsCommon.CallSMSGetApi before reporting success. Each method fills the shared fields afresh,
 * so one instance should not serve overlapping calls.
 */
using ShareModel.Common;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using DataAccess.Common;

namespace DataAccess.Common
{
    public class DL_OtpVerification
    {
        SqlDataAdapter da;
        DataTable dt;
        DataSet ds;
        APIResponse res;
        ClsConnection clsConn;

        public APIResponse GetOtpMatches(PL_OtpVerification SaveModel)
        {
            res = new APIResponse();
            clsConn = new ClsConnection();
            try
            {
                using (SqlConnection conn = new SqlConnection(clsConn.SqlConnection()))
                {

                    da = new SqlDataAdapter("SP_MobileUserRegistration", conn);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;
                    da.SelectCommand.Parameters.AddWithValue("@Ind", 2);
                    da.SelectCommand.Parameters.AddWithValue("@MobileNo", SaveModel.MobileNo);
                    da.SelectCommand.Parameters.AddWithValue("@GeneratedOTP", SaveModel.GeneratedOTP);
                    da.SelectCommand.CommandTimeout = 0;
                    dt = new DataTable();
                    da.Fill(dt);
                    da.Dispose();
                    // The first row's res column decides the outcome. An empty result is reported
                    // as code 0, "Record not found".
                    if (dt != null && dt.Rows.Count>0)
                    {
                        if (dt.Rows[0]["res"].ToString()=="1")
                        {
                            res.successcode = "1";
                            res.data = dt;
                            res.msg = "success";
                        }
                        else if(dt.Rows[0]["res"].ToString()=="2")
                        {
                            // Code "2" still returns the table, so the caller can see what the
                            // procedure reported.
                            res.successcode = "2";
                            res.data = dt;
                            res.msg = "OTP not matched";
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

        public APIResponse ResentOTP(string MobileNo)
        {
            res = new APIResponse();
            clsConn = new ClsConnection();
            try
            {
                using (SqlConnection conn = new SqlConnection(clsConn.SqlConnection()))
                {

                    da = new SqlDataAdapter("SP_MobileUserRegistration", conn);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;
                    da.SelectCommand.Parameters.AddWithValue("@Ind", 4);
                    da.SelectCommand.Parameters.AddWithValue("@MobileNo", MobileNo);
                    da.SelectCommand.CommandTimeout = 0;
                    dt = new DataTable();
                    da.Fill(dt);
                    da.Dispose();
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        if (dt.Rows[0]["res"].ToString() == "1")
                        {
                            string mobileNo = dt.Rows[0]["MobileNo"].ToString();
                            // The OTP is read before its column is removed, so the table returned
                            // to the caller does not carry the code.
                            string otp = dt.Rows[0]["GeneratedOTP"].ToString();
                            dt.Columns.Remove("GeneratedOTP");
                            // The SMS goes to the number the caller passed in, using a fixed
                            // content template whose var_1 placeholder is filled with the OTP.
                            if (MobileNo != "")
                            {
                                DL_ClsCommon objClsCommon = new DL_ClsCommon();
                                ComplainReg templateValues = new ComplainReg();
                                templateValues.var_1 = otp;
                                APIResponse smsResult = objClsCommon.CallSMSGetApi(MobileNo, "1407161769114350582", templateValues);
                                // If the SMS fails, the gateway's response is returned instead of
                                // the table, so the caller sees code 0 even though the procedure
                                // has already run.
                                if (smsResult.successcode != "1")
                                {
                                    return smsResult;
                                }
                            }
                            res.successcode = "1";
                            res.data = dt;
                            res.msg = "success";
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
                // Exceptions from the database, a missing result column or the SMS step all end
                // here as code 0.
                res.successcode = "0";
                res.data = null;
                res.msg = ex.Message;
            }
            return res;
        }
    }
}
