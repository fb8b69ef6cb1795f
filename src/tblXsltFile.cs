/*
 * Plain property holder linking a msgpurpose_id to an xsltFullPath string and a description.
 */
namespace Library
{
    public class tblXsltFile
    {
        public int Id { get; set; }
        public int msgpurpose_id { get; set; }
        public string xsltFullPath { get; set; }

        public string description { get; set; }
    }

}
