/*
 * Sign-up details for a new mobile user: name, mobile number, login ID and password.
 */
namespace ShareModel.MobileUserReg
{
    public class PL_MobileUserReg
    {
        public string Name { get; set; }
        public string MobileNo { get; set; }
        public string LoginId { get; set; }
        public string Password { get; set; }
    }
}
