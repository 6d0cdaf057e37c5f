/*
 * Records one uploaded complaint document through stored procedure SPComplainDocUPloadMobApp with
 * @Ind 1. It passes the complaint numbers, the entering user, the document type, and the stored
 * path and format of the file. The call reports code "1" with the procedure's result table
 * serialized as a JSON string, or code "0" with the exception message if anything fails.
 */
using ShareModel.MobileUserReg;
using ShareModel.Common;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess.MobileUserReg
{
    public class DL_MobileUserDocUpload
    {
        SqlDataAdapter da;
        DataTable dt;
        DataSet ds;
        APIResponse res;
        ClsConnection clsConn;
        public APIResponse SaveComplainDocUploadMobile(PL_MobileUserDocUpload SaveModel)
        {
            res = new APIResponse();
            clsConn = new ClsConnection();
            try
            {
                using (SqlConnection conn = new SqlConnection(clsConn.SqlConnection()))
                {

                    da = new SqlDataAdapter("SPComplainDocUPloadMobApp", conn);
                    da.SelectCommand.CommandType = CommandType.StoredProcedure;
                    da.SelectCommand.Parameters.AddWithValue("@Ind", 1);
                    da.SelectCommand.Parameters.AddWithValue("@ComplainCode", SaveModel.ComplainNo);
                    da.SelectCommand.Parameters.AddWithValue("@ComplainCodeOdp", SaveModel.ComplainNoOdp);
                    da.SelectCommand.Parameters.AddWithValue("@EntrUserCode", SaveModel.EntryUserCode);
                    da.SelectCommand.Parameters.AddWithValue("@DocTypeCode", SaveModel.DocTypeCode);
                    da.SelectCommand.Parameters.AddWithValue("@DocTypeDesc", SaveModel.DocTypeDesc);
                    da.SelectCommand.Parameters.AddWithValue("@DocPath", SaveModel.DocPath);
                    da.SelectCommand.Parameters.AddWithValue("@DocFormat", SaveModel.DocFormat);
                    da.SelectCommand.CommandTimeout = 0;
                    dt = new DataTable();
                    
                        // Fill succeeds even when the procedure returns no rows, so an empty
                        // result still reports success, with an empty JSON array as data.
                        da.Fill(dt);
                        da.Dispose();
                        if (dt != null)
                        {
                            res.successcode = "1";
                            // Unlike the other data methods here, data is a JSON string and not
                            // the DataTable itself, so the caller must parse it.
                            res.data = JsonConvert.SerializeObject(dt);
                        res.msg = "Success";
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
