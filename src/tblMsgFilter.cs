/*
 * Plain property holder; msgpurpose_id is nullable, so a filter may lack it.
 */
namespace Library
{
    public class tblMsgFilter
    {
        public int id { get; set; }
        public int? msgpurpose_id { get; set; }
        public string recipient_id { get; set; }
        public bool status { get; set; }
    }
}
