/*
 * Holds the string fields of an OAuth token request, namely endpoint, client id, scope, secret and
 * grant type, with public setters.
 */
namespace Library.Models
{
    /// <summary>
    /// DORRATEC_oAuth
    /// </summary>
    public class DORRATEC_oAuth
    {
        public string uri { get; set; }
        public string client_id { get; set; }
        public string scope { get; set; }
        public string client_secret { get; set; }
        public string grant_type { get; set; }
        public DORRATEC_oAuth()
        {

        }
    }
}
