/*
 * Plain property holders for a send target: uri, credentials, type and context strings linked by
 * msgpurpose_id. tblSendV1 inherits all of them and adds a contentType string.
 */
namespace Library
{
    public class tblSend
    {
        public int id { get; set; }
        public int msgpurpose_id { get; set; }
        public string uri { get; set; }
        public string username { get; set; }
        public string password { get; set; }

        public string type { get; set; }
        public string enterprise_id { get; set; }
        public string company_code { get; set; }
        public string server_id { get; set; }
    }
    public class tblSendV1 : tblSend
    {
        public string contentType { get; set; }
    }
}
