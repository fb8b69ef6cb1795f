/*
 * Plain data-holder classes that carry API results, integration settings, connection keys and
 * request identifiers, with no logic of their own. The "Recipient" models pair one message-purpose
 * configuration with lists of related rows, while the "Integration" models hold every part as a
 * sequence. Only a few members get initial values: the flags start false and some strings start
 * empty. Every other member stays null until a caller sets it.
 */
using System.Collections.Generic;


namespace Library.Models
{
    /// <summary>
    /// Modelling for the Api data returns. Status will show if it has any errors or not
    /// </summary>
    public class ApiReturnModel
    {
        /// <summary>
        /// The payload is kept as plain text, so any structured result has to be serialized into
        /// this string by whoever fills it.
        /// </summary>
        public string data { get; set; }
        /// <summary>
        /// status and message have no initializer, so both read as null until assigned.
        /// </summary>
        public string status { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// errormsg starts as an empty string rather than null, so callers can test or append to it
    /// without a null check, and isImport starts false.
    /// </summary>
    public class RecipientIntegrationModel
    {
        public tblMessagePurposeConfiguration msgpurpose { get; set; }
        public List<tblProcedure> procedures { get; set; }
        public List<tblSend> sends { get; set; }
        public List<tblXsltFile> xsltFiles { get; set; }
        public bool isImport { get; set; } = false;
        public string errormsg { get; set; } = string.Empty;
        public tblRecipientCountMsg recipientcountmsg { get; set; }
        public string targeturl { get; set; }
    }

    /// <summary>
    /// Keeps the same configuration, procedure and send members as RecipientIntegrationModel, but
    /// carries a list of log rows in place of the XSLT files, count message and target URL.
    /// </summary>
    public class APIRecipientIntegrationModel
    {
        public tblMessagePurposeConfiguration msgpurpose { get; set; }
        public List<tblProcedure> procedures { get; set; }
        public List<tblSend> sends { get; set; }
        public List<tblLogs> logs { get; set; }
    }

    /// <summary>
    /// Members are typed as IEnumerable, so a list, an array or a query can be assigned, and none
    /// is initialized.
    /// </summary>
    public class IntegrationModel
    {
        public IEnumerable<tblMessagePurposeConfiguration> msgpurpose { get; set; }
        public IEnumerable<tblProcedure> procedures { get; set; }

        public IEnumerable<tblRecipientCountMsg> recipientcountmsg { get; set; }
        public IEnumerable<tblSend> send { get; set; }

        public IEnumerable<tblMsgFilter> msgFilters { get; set; }
        public IEnumerable<tblXsltFile> xsltFiles { get; set; }

        public IEnumerable<tblReprocessMessage> ReprocessMessage { get; set; }

    }

    public class APIIntegrationModel
    {
        public IEnumerable<tblMessagePurposeConfiguration> msgpurpose { get; set; }
        public IEnumerable<tblProcedure> procedures { get; set; }
        public IEnumerable<tblSend> send { get; set; }
        public IEnumerable<tblLogs> logs { get; set; }
    }

    /// <summary>
    /// Every string here is null until set, and only isLogixBoard has a default (false).
    /// </summary>
    public class KeyFiles
    {
        public string recipientid { get; set; }
        public string companycode { get; set; }
        
        /// <summary>
        /// Enterprise ID
        /// </summary>
        public string entrerpriseid { get; set; }
        public string serverid { get; set; }
        public bool isLogixBoard { get; set; } = false;

        /// <summary>
        /// Data Provider
        /// </summary>
        public string DataProvider { get; set; }
        /// <summary>
        /// Data Source
        /// </summary>
        public string DataSource { get; set; }
    }

    /// <summary>
    /// ReceiveOrdersRequest API Model
    /// </summary>
    public class APIUserRequestModel
    {
        /// <summary>
        /// list_id has no initializer and stays null, unlike the three strings below, which start
        /// empty.
        /// </summary>
        public List<string> list_id { get; set; }

        public string id { get; set; } = string.Empty;

        public string user_ID { get; set; } = string.Empty;

        public string account_ID { get; set; } = string.Empty;
    }

}
