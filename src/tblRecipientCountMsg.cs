/*
 * Plain holder of integer counters for one msgpurposeid, with procedures_name_collection kept as a
 * single string. Nothing here keeps the counts consistent with each other.
 */
namespace Library
{
    public class tblRecipientCountMsg
    {
        public int Id { get; set; }
        public int msgpurposeid { get; set; }
        public int totalmsgcount { get; set; }
        public int sendfail_msgcount { get; set; }
        public int sendsuccess_msgcount { get; set; }
        public int total_procedures { get; set; }
        public string procedures_name_collection { get; set; }
    }
}
