/*
 * Wraps one XML string and pulls a company code out of a Universal Interchange document.
 * UniversalTransaction strips all namespaces and confirms that a /UniversalInterchange/Body node
 * exists. It then reads the Company Code under TransactionInfo/DataContext and returns it in a new
 * KeyFiles, or returns null when either node is absent.
 */
using Library;
using Library.Models;
using static Library.Models.XMLModel;
using static Library.Models.XMLModel.UniversalInterChange.UniversalTransaction;
using Newtonsoft.Json;
using System.Xml;
using System.Xml.Serialization;


namespace Library.Helpers
{
    public class XMLHelper
    {
        public string _xml { get; set; }
        public KeyFiles key { get; set; } = new KeyFiles();

        public XMLHelper(string xml)
        {
            _xml = xml;
        }

        public void SetKey()
        {
            //remove all namespace
            string newXML = _xml.StringRemoveAllNamespaces(); //removes all namespaces

        }

        /// <summary>
        /// The result is returned, not stored in the key property, which the local variable
        /// shadows. Namespaces are stripped again here after the format check.
        /// </summary>
        public KeyFiles UniversalTransaction()
        {
            KeyFiles key = null;
            XmlNode node = null;
            if (isUniversalInterchangeFormat())
            {
                node = _xml.StringRemoveAllNamespaces().XMLGetNode("/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/Company/Code");
                if (node != null)
                {
                    key = new KeyFiles()
                    {
                        companycode = node.InnerText,
                    };
                }
            }

            return key;
        }


        private bool isUniversalInterchangeFormat()
        {
            return _xml.StringRemoveAllNamespaces().XMLGetNode("/UniversalInterchange/Body") != null ? true : false;
        }
    }
}
