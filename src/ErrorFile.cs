/*
 * Pairs a filename with its model; Helper.getBody renders each pair as one row of the email table.
 */
using Library.Models;

namespace Library
{
    public class ErrorFile
    {
        public string filename { get; set; }
        public RecipientIntegrationModel model { get; set; }
    }
}
