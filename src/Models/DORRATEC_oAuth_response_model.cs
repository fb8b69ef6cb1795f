namespace Library.Models
{
    #region KGFmodel
    // Classes referenced here are for DORRATEC logix connection 
    public class DORRATEC_oAuth_response_model
    {
        public string token_type { get; set; }

        /// <summary>
        /// Lifetime of access_token in seconds, per the OAuth 2.0 token response.
        /// </summary>
        public int expires_in { get; set; }

        public int ext_expires_in { get; set; }

        public string access_token { get; set; }
    }
    #endregion
}
