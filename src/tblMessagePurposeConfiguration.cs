/*
 * Plain property holder. ProcedureId and zalveria_user_id are nullable, so either can be absent,
 * while IsActive defaults to false until set.
 */
namespace Library
{
    public class tblMessagePurposeConfiguration
    {
        public int Id { get; set; }
        public int? ProcedureId { get; set; }
        public string RecipientId { get; set; }
        public string MessagePurpose { get; set; }
        public bool IsActive { get; set; }
        public string IntegrationType { get; set; }

        public string xml_recipient_id { get; set; }
        public long? zalveria_user_id { get; set; }
    }
}
