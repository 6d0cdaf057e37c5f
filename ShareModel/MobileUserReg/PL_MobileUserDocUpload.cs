/*
 * One document record to store against a complaint: complaint numbers, entering user's code,
 * document type, path and format.
 */
namespace ShareModel.MobileUserReg
{
    public class PL_MobileUserDocUpload
    {
        public string ComplainNo { get; set; }
        public string ComplainNoOdp { get; set; }
        public string EntryUserCode { get; set; }
        public string DocTypeCode { get; set; }
        public string DocTypeDesc { get; set; }
        public string DocPath { get; set; }
        public string DocFormat { get; set; }
    }
}
