/*
 * Public enums for source kinds, content formats, send targets, and a three-state True, False or
 * Null result.
 */
namespace Library
{
    public enum SourceType
    {
        API,
        FTP,
        SFTP,
        FOLDER
    }

    public enum contentType
    {
        xml,
        json,
        text,
        html,
        javascript
    }

    public enum sendType
    {
        API,
        FTP,
        SFTP,
        EMAIL,
        FOLDER,
        EADAPTOR
    }

    public enum InvokeMethodReturn
    {
        True,
        False,
        Null
    }
}
