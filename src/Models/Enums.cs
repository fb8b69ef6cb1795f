/*
 * Internal enums listing integration kinds and the HTTP methods GET, POST and PUT.
 */
namespace Library.Models
{

    internal enum IntegrationType
    {
        LOGIXBOARD,
        LOCAL,
        OUTBOUND,
        SFTP,
        FTP
    }

    internal enum httpMethod
    {
        GET,
        POST,
        PUT
    }

}
