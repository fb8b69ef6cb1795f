/*
 * Declares two enums naming message routes and integration methods. Each member's underlying int
 * is its position counted from zero, so inserting or reordering members changes the stored values.
 */
using CargoWise.eHub.Adapter;

namespace Library.Models
{
    public enum messagePurpose
    {
        /// <summary>
        /// Differs from e_Adapter_To_INBOUND_eadapter only by letter case; C# keeps them as two
        /// distinct members.
        /// </summary>
        e_Adapter_To_Inbound_eAdapter,
        e_Adapter_To_Outbound_eAdapter,
        e_Adapter_To_XML_Event,
        e_Adapter_To_INBOUND_eadapter,
        e_Adapter_To_XmlEventAPI,
    }

    public enum integrationMethod
    {
        e_Adapter_To_Outbound_eadapter,
        e_Adapter_To_Inbound_eadapter,
        e_Adapter_To_XmlEventAPI,
        Export_To_Cargowise,
        Export_To_eAdapter,
        e_Adapter_To_API,
        e_Adapter_To_FTP,
        e_Adapter_To_SFTP,
        e_Adapter_To_Email,
        e_Adapter_To_local,
        e_Adapter_To_Soap,
        e_Adapter_To_Inbound_eadapter2,
        Folder_To_SFTP,
        SFTP_To_Zalveria,
        SFTP_To_FTP,
        eAdaptor_To_SoapEnvelop,
        e_Adapter_to_dorratec
    }
}
