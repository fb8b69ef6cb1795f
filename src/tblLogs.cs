/*
 * Plain data holder: a 64-bit Id, a logfile string, msgpurpose_id and datestamp.
 */
using System;

namespace Library
{
    public class tblLogs
    {
        public long Id { get; set; }
        public string logfile { get; set; }
        public int msgpurpose_id { get; set; }
        public DateTime datestamp { get; set; }
    }
}
