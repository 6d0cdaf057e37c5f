/*
 * Mobile number and the OTP to check against the stored one.
 */
namespace ShareModel.Common
{
    public class PL_OtpVerification
    {
        public string MobileNo { get; set; }
        public string GeneratedOTP { get; set; }
    }
}
