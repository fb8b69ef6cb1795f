/*
 * Plain property holder in which sendid, status and datecreated are nullable, so each may be
 * absent.
 */
using System;

namespace Library
{
    public class tblReprocessMessage
    {
        public int id { get; set; }
        public int? sendid { get; set; }
        public string filename { get; set; }
        public bool? status { get; set; }
        public DateTime? datecreated { get; set; }
    }
}
