/*
 * Login ID and password that the login job checks.
 */
namespace ShareModel.Common
{
    public class ClsUserMaster
    {
        public string LoginID { get; set; }
        public string UserPassword { get; set; }
    }
}
