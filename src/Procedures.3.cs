/*
 * Holds the CargoWise-facing conversions and several file routes. export_to_cargowise and
 * export_to_cargowise_original rewrite a Universal Shipment or Transaction document for the
 * company, enterprise and server given in sends[0]. They then post it, followed by one DIM event
 * per attached document, or write the converted document into the converted folder.
 * backup_filerename archives a file under a name built from its data sources and references, using
 * sends[1] as archive and sends[2] as backup, then deletes the source. The remaining routes upload
 * by FTP or SFTP, wrap the file in a SOAP SendStream envelope, or post it with an access token
 * from a per-recipient settings file.
 */
using CargoWise.eHub.Adapter;
using CargoWise.eHub.Common;
using FluentFTP;
using Library.Cryption;
using Library.Email;
using Library.FTP;
using Library.Models;
using Newtonsoft.Json;
using Renci.SshNet;
using Serilog;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Xml;
using System.Xml.Linq;

namespace Library
{
    public static partial class Procedures
    {

        //Export to cargowise
        public static ValueTuple<bool, String> export_to_cargowise(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Deserializes the configuration and delegates; isImport on the model decides which
            // path the typed overload takes.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return export_to_cargowise(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Validates the file and strips its namespaces, then follows one of two paths chosen by
        /// recipientModel.isImport. The import path rewrites the shipment's DataContext and posts
        /// it. The other path converts the document and writes it under ConvertedFolder without
        /// posting. Any exception inside the try copies the original into ErrorFolder and returns
        /// false with the message; invalid XML returns false before any folder is touched.
        /// </summary>
        public static ValueTuple<bool, String> export_to_cargowise(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            log.Information("Preparing the xml file for mapping. " + outboundXmlFile);

            string myxml = File.ReadAllText(outboundXmlFile);
            // extra only collects the source key's XML for a log line; it never affects what is
            // posted or written.
            string extra = string.Empty;
            if (!outboundXmlFile.isXMLValid())
                return new ValueTuple<bool, string>(false, "Send Message UnSuccessful. Invalid XML Format.");
            else
            {
                // The XPath lookups below use unprefixed element names and run on this stripped
                // text.
                myxml = Extensions.StringRemoveAllNamespaces(myxml);
                FileInfo fileInfo = new FileInfo(outboundXmlFile);
                try
                {
                    log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                    log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                    log.Information($"Type                          : {recipientModel.sends[0].type}");
                    log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                    log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");

                    // Import path: the rewritten shipment is posted to sends[0].uri. Once the
                    // response yields a key, one DIM event is posted for each attached document.
                    if (recipientModel.isImport)
                    {
                        // When the file is wrapped in UniversalInterchange/Body, only the body's
                        // inner XML is kept, so the later paths start at /UniversalShipment.
                        var body = Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body");
                        if (body != null)
                            myxml = body.InnerXml;
                        var firstData = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/Company/Code");
                        var secondData = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/ServerID");
                        var thirdData = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/EnterpriseID");
                        var fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource");
                        XmlNode xValue = null;
                        var _CustomizedFieldCollection = Extensions.XMLGetNode(myxml, $"/UniversalShipment/Shipment/CustomizedFieldCollection");

                        if (myxml.Contains("UniversalInterchange"))
                        {
                            // XMLSearchNodes looks for a DataSource Type whose text is
                            // ForwardingConsol. When none matches, the last Type node is used
                            // instead, so a consol source takes precedence over whichever source
                            // is listed last.
                            xValue = Extensions.XMLSearchNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource/Type", "ForwardingConsol");
                            firstData = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/Company/Code");
                            secondData = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/ServerID");
                            thirdData = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/EnterpriseID");
                            fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection");
                            _CustomizedFieldCollection = Extensions.XMLGetNode(myxml, $"/UniversalShipment/Shipment/CustomizedFieldCollection");
                        }

                        if (xValue == null)
                        {
                            xValue = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource/Type");
                            fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection");
                            _CustomizedFieldCollection = Extensions.XMLGetNode(myxml, $"/UniversalShipment/Shipment/CustomizedFieldCollection");
                            if (myxml.Contains("UniversalInterchange"))
                            {
                                xValue = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource/Type");
                                fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection");
                            }
                        }

                        // The key is taken as the Type node's next sibling, which relies on Key
                        // directly following Type inside each DataSource.
                        var oldKey = xValue == null ? null : xValue.NextSibling; //Key
                        if (oldKey != null)
                            extra = oldKey.InnerXml;

                        // The document is parsed again so the rewritten values can be set through
                        // element indexers.
                        var tValue = Extensions.ToXML(myxml);
                        // sends[0] supplies the target enterprise id, company code and server id.
                        // These elements must exist in the document, since a missing one makes the
                        // indexer return null and the assignment throw into the catch.
                        tValue["UniversalShipment"]["Shipment"]["DataContext"]["EnterpriseID"].InnerXml = recipientModel.sends[0].enterprise_id;
                        tValue["UniversalShipment"]["Shipment"]["DataContext"]["Company"]["Code"].InnerXml = recipientModel.sends[0].company_code;
                        tValue["UniversalShipment"]["Shipment"]["DataContext"]["ServerID"].InnerXml = recipientModel.sends[0].server_id;
                        // Forces AddressOverride to false on the serialized text. Only elements
                        // opening exactly as "<AddressOverride>True" or "<AddressOverride>true"
                        // change.
                        myxml = tValue.OuterXml.Replace("<AddressOverride>True", "<AddressOverride>False").Replace("<AddressOverride>true", "<AddressOverride>false");

                        // Blocks on the async helper. Item1 holds the response body, and DIM
                        // responses are later appended to it.
                        var responseResult = Helper.PostAsyncData(
                            myxml,
                            new Uri(recipientModel.sends[0].uri),
                            recipientModel.sends[0].username,
                            recipientModel.sends[0].password,
                            log,
                            "POST: Initiate Posting " + fileInfo.Name + " Data to Cargowise.",
                            "application/xml",
                            "").GetAwaiter().GetResult();
                        // constructing afr file.
                        if (!string.IsNullOrWhiteSpace(responseResult.Item1))
                        {

                            // The response is also stripped of namespaces before the last
                            // UniversalEvent DataSource Key and Type are read. Both replace the
                            // source values, so follow-up events use the response's Type and Key
                            // rather than the file's.
                            oldKey = Extensions.XMLGetLastNodes(Extensions.StringRemoveAllNamespaces(responseResult.Item1), $"/UniversalResponse/Data/UniversalEvent/Event/DataContext/DataSourceCollection/DataSource/Key");
                            var oldType = Extensions.XMLGetLastNodes(Extensions.StringRemoveAllNamespaces(responseResult.Item1), $"/UniversalResponse/Data/UniversalEvent/Event/DataContext/DataSourceCollection/DataSource/Type");

                            string retXml = string.Empty;
                            if (oldKey != null)
                            {
                                // The first line logs the source key captured earlier; the second
                                // logs the key node found in the response.
                                log.Information($"OldKey {oldType.InnerXml} " + extra);
                                log.Information($"OldKey {oldType.InnerXml} {oldKey}");
                                // Attachments are read from myxml, which now holds the rewritten
                                // shipment. The Interchange path is used only when that text still
                                // contains UniversalInterchange.
                                var afrFiles = Extensions.XMLGetNodes(myxml, "/UniversalShipment/Shipment/AttachedDocumentCollection/AttachedDocument");
                                if (myxml.Contains("UniversalInterchange"))
                                    afrFiles = Extensions.XMLGetNodes(myxml, "/UniversalInterchange/Body/UniversalShipment/Shipment/AttachedDocumentCollection/AttachedDocument");
                                foreach (XmlNode item in afrFiles)
                                {
                                    // Each attachment becomes its own UniversalEvent of type DIM
                                    // that targets the response's Type and Key. It copies
                                    // FileName, ImageData, Type/Code, IsPublished and SaveDateUTC
                                    // as text, and a missing child element throws through the
                                    // indexer. EventTime is the current UTC time formatted by the
                                    // default culture.
                                    retXml = "\n<UniversalEvent>" +
                                            "<Event>" +
                                            "<DataContext>" +
                                            "<DataTargetCollection>" +
                                            "<DataTarget><Type>" + oldType.InnerText + "</Type><Key>" + oldKey.InnerText + "</Key></DataTarget>" +
                                            "</DataTargetCollection>" +
                                            $"</DataContext><EventTime>{DateTime.UtcNow}</EventTime>" +
                                            "<EventType>DIM</EventType>" +
                                            "<IsEstimate>false</IsEstimate>" +
                                            "<AttachedDocumentCollection>" +
                                            "<AttachedDocument>" +
                                            "<FileName>" + item["FileName"].InnerText + "</FileName>" +
                                            "<ImageData>" + item["ImageData"].InnerText + "</ImageData>" +
                                            "<Type><Code>" + item["Type"]["Code"].InnerText + "</Code></Type>" +
                                            "<IsPublished>" + item["IsPublished"].InnerText + "</IsPublished>" +
                                            "<SaveDateUTC>" + item["SaveDateUTC"].InnerText + "</SaveDateUTC></AttachedDocument>" +
                                            "</AttachedDocumentCollection></Event></UniversalEvent>";
                                    // Each event is a separate blocking post to the same uri with
                                    // the first send's credentials.
                                    string eventResult = Helper.PostAsyncData(retXml,
                                            new Uri(recipientModel.sends[0].uri),
                                            recipientModel.sends[0].username,
                                            recipientModel.sends[0].password,
                                            log, "POST: Initiate Posting Data to Cargowise.", "application/xml", "").GetAwaiter().GetResult().Item1;
                                    // Every event response is appended to the main response, so
                                    // the saved response file holds them all in posting order.
                                    responseResult.Item1 += eventResult;

                                    // An empty event response stops at once. Events already posted
                                    // stay posted, and no response or success file is written for
                                    // this input.
                                    if (String.IsNullOrWhiteSpace(eventResult))
                                        return new ValueTuple<bool, string>(false, "Send Message UnSuccessful. Empty Cargowise response.");

                                }
                            }
                        }

                        // The response file and the success copy are written only when some
                        // response text came back.
                        if (!String.IsNullOrEmpty(responseResult.Item1))
                        {
                            // The combined response is appended, not overwritten, to a file of the
                            // same name under CWResponseFolder, so reprocessing a file grows that
                            // file.
                            File.AppendAllText(IntegrationConsoles.globalVariables.CWResponseFolder.isDirectoryExist() + "/" + fileInfo.Name, responseResult.Item1);
                            // The original is copied to SuccessFolder only when no file of that
                            // name is there yet; an existing success copy is left as it is.
                            if (!File.Exists(IntegrationConsoles.globalVariables.SuccessFolder.isDirectoryExist() + "/" + fileInfo.Name))
                            {
                                fileInfo.CopyTo(IntegrationConsoles.globalVariables.SuccessFolder.isDirectoryExist() + "/" + fileInfo.Name, true);
                            }
                        }
                    }
                    else
                    {
                        // Non-import path: nothing is posted, and the rewritten document is
                        // written into ConvertedFolder under a unique name. The transaction branch
                        // is chosen by a case-insensitive search for "universaltransaction"
                        // anywhere in the text, not by the root element.
                        if (myxml.ToLower().Contains("universaltransaction"))
                        {
                            // Same source selection as the import path: a ForwardingConsol Type
                            // first, then the last Type, with Interchange-prefixed paths when the
                            // text carries the wrapper.
                            var xValue = Extensions.XMLSearchNodes(myxml, $"/UniversalTransaction/TransactionInfo/DataContext/DataSourceCollection/DataSource/Type", "ForwardingConsol");
                            var firstData = Extensions.XMLGetLastNodes(myxml, $"/UniversalTransaction/TransactionInfo/DataContext/Company/Code");
                            var secondData = Extensions.XMLGetLastNodes(myxml, $"/UniversalTransaction/TransactionInfo/DataContext/ServerID");
                            var thirdData = Extensions.XMLGetLastNodes(myxml, $"/UniversalTransaction/TransactionInfo/DataContext/EnterpriseID");
                            var fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalTransaction/TransactionInfo/DataContext/DataSourceCollection");
                            if (myxml.Contains("UniversalInterchange"))
                            {
                                xValue = Extensions.XMLSearchNodes(myxml, $"/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/DataSourceCollection/DataSource/Type", "ForwardingConsol");
                                firstData = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/Company/Code");
                                secondData = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/ServerID");
                                thirdData = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/EnterpriseID");
                            }

                            if (xValue == null)
                            {
                                xValue = Extensions.XMLGetLastNodes(myxml, $"/UniversalTransaction/TransactionInfo/DataContext/DataSourceCollection/DataSource/Type");
                                if (myxml.Contains("UniversalInterchange"))
                                {
                                    xValue = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/DataSourceCollection/DataSource/Type");
                                }
                            }

                            // tValue comes from a separate parse of myxml, so editing it leaves
                            // myxml unchanged; its inner XML is what gets written out.
                            var tValue = Extensions.XMLGetNode(myxml, $"/UniversalTransaction");
                            var oldKey = xValue == null ? null : xValue.NextSibling;
                            if (oldKey != null)
                                extra = oldKey.InnerXml;

                            if (myxml.Contains("UniversalInterchange"))
                                tValue = Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body/UniversalTransaction");

                            // The transaction's DataContext gets the same three target values from
                            // sends[0]; the originals were already captured in firstData,
                            // secondData and thirdData.
                            tValue["TransactionInfo"]["DataContext"]["EnterpriseID"].InnerXml = recipientModel.sends[0].enterprise_id;
                            tValue["TransactionInfo"]["DataContext"]["Company"]["Code"].InnerXml = recipientModel.sends[0].company_code;
                            tValue["TransactionInfo"]["DataContext"]["ServerID"].InnerXml = recipientModel.sends[0].server_id;

                            // The replacement runs the opposite way from the import path: only a
                            // literal "<AddressOverride>false</AddressOverride>" becomes True.
                            tValue.InnerXml = tValue.InnerXml.Replace("<AddressOverride>false</AddressOverride>", "<AddressOverride>True</AddressOverride>");
                            var organizationAddress = Extensions.XMLGetNode(tValue.InnerXml, "/TransactionInfo/ShipmentCollection/Shipment/OrganizationAddressCollection");
                            // With no OrganizationAddressCollection, a new collection holding an
                            // ImportBroker address with a fixed organization code is inserted
                            // before every "</Shipment>" in the text. Otherwise one such address
                            // is appended to the first Shipment's existing collection.
                            if (organizationAddress == null)
                                tValue.InnerXml = tValue.InnerXml.Replace("</Shipment>", "<OrganizationAddressCollection><OrganizationAddress><AddressType>ImportBroker</AddressType><OrganizationCode>ZALNOVIA</OrganizationCode></OrganizationAddress></OrganizationAddressCollection></Shipment>");
                            else
                                tValue["TransactionInfo"]["ShipmentCollection"]["Shipment"]["OrganizationAddressCollection"].InnerXml = tValue["TransactionInfo"]["ShipmentCollection"]["Shipment"]["OrganizationAddressCollection"].InnerXml + "<OrganizationAddress><AddressType>ImportBroker</AddressType><OrganizationCode>ZALNOVIA</OrganizationCode></OrganizationAddress>";

                            // Description becomes "CCRef: " followed by the source key, enterprise
                            // id, company code and server id, joined by hyphens and read from the
                            // document before the overwrite. For example, key S001, enterprise
                            // ENT, company C01 and server SRV give "CCRef: S001-ENT-C01-SRV". A
                            // missing key or value throws into the catch.
                            tValue["TransactionInfo"]["Description"].InnerXml = "CCRef: " + oldKey.InnerText + "-" + thirdData.InnerXml + "-" + firstData.InnerXml + "-" + secondData.InnerXml;
                            // The output name is "<Type> <Key>.xml" with trimmed text, e.g.
                            // "ForwardingConsol C001.xml". ConvertedFolder is used as given here,
                            // without isDirectoryExist.
                            string convertedFile = IntegrationConsoles.globalVariables.ConvertedFolder + "/" + xValue.InnerText.Trim() + " " + oldKey.InnerText.Trim() + ".xml";
                            // GetFilename adds a numeric suffix if that name is taken. The inner
                            // XML is rewrapped in a bare UniversalTransaction element, which drops
                            // the source root's attributes.
                            File.AppendAllText(GetFilename(convertedFile), "<UniversalTransaction>" + tValue.InnerXml + "</UniversalTransaction>");
                        }
                        else
                        {
                            //When the filecontent have no uniinterchange, add body
                            string interxml = string.Empty;
                            // Without an Interchange Body, the whole document is round-tripped
                            // through ToXML; with one, only the Body's inner XML is kept. Either
                            // way the paths below begin at /UniversalShipment.
                            if (Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body") == null)
                                interxml = Extensions.ToXML(myxml).OuterXml;
                            else
                                interxml = Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body").InnerXml;
                            myxml = interxml;

                            // fourthData starts as the individual DataSource elements; the
                            // fallback below can replace it with the DataSourceCollection element.
                            var xValue = Extensions.XMLSearchNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource/Type", "ForwardingConsol");
                            var firstData = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/Company/Code");
                            var secondData = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/ServerID");
                            var thirdData = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/EnterpriseID");
                            var fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource");
                            var _CustomizedFieldCollection = Extensions.XMLGetNode(myxml, $"/UniversalShipment/Shipment/CustomizedFieldCollection");
                            if (myxml.Contains("UniversalInterchange"))
                            {
                                xValue = Extensions.XMLSearchNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource/Type", "ForwardingConsol");
                                firstData = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/Company/Code");
                                secondData = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/ServerID");
                                thirdData = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/EnterpriseID");
                                fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/DataSourceCollection");
                                _CustomizedFieldCollection = Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/CustomizedFieldCollection");
                            }

                            // When no ForwardingConsol source exists, the last Type is used and
                            // fourthData switches to the DataSourceCollection element itself. The
                            // file-name loop below handles that case through its null-Type branch.
                            if (xValue == null)
                            {
                                xValue = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource/Type");
                                fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection");
                                _CustomizedFieldCollection = Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/CustomizedFieldCollection");
                                if (myxml.Contains("UniversalInterchange"))
                                {
                                    xValue = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource/Type");
                                    fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/DataSourceCollection");
                                }
                            }

                            var oldKey = xValue == null ? null : xValue.NextSibling;
                            if (oldKey != null)
                                extra = oldKey.InnerXml;

                            // tValue is a fresh parse from myxml, so the edits below never reach
                            // myxml.
                            var tValue = Extensions.XMLGetNode(myxml, $"/UniversalShipment");
                            if (myxml.Contains("UniversalInterchange"))
                                tValue = Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body/UniversalShipment");

                            // Attached documents are emptied out of the converted shipment. The
                            // Contains test is on text, so the element lookup is still
                            // null-checked before it is cleared.
                            if (tValue.InnerXml.Contains("AttachedDocumentCollection"))
                            {
                                if (tValue["Shipment"]["AttachedDocumentCollection"] != null)
                                    tValue["Shipment"]["AttachedDocumentCollection"].InnerXml = string.Empty;
                            }

                            tValue.InnerXml = tValue.InnerXml.Replace("<AddressOverride>false</AddressOverride>", "<AddressOverride>True</AddressOverride>");
                            // The indexer reads only a direct child of the first Shipment element.
                            var organizationAddress = tValue["Shipment"]["OrganizationAddressCollection"];
                            if (organizationAddress == null)
                                tValue.InnerXml = tValue.InnerXml.Replace("</Shipment>", "<OrganizationAddressCollection><OrganizationAddress><AddressType>ImportBroker</AddressType><OrganizationCode>ZALNOVIA</OrganizationCode></OrganizationAddress></OrganizationAddressCollection></Shipment>");
                            else
                                tValue["Shipment"]["OrganizationAddressCollection"].InnerXml = tValue["Shipment"]["OrganizationAddressCollection"].InnerXml + "<OrganizationAddress><AddressType>ImportBroker</AddressType><OrganizationCode>ZALNOVIA</OrganizationCode></OrganizationAddress>";

                            // The shipment's DataContext is replaced wholesale. It gets a
                            // DataTarget carrying only the source Type (no Key), a Company/Code
                            // from sends[0] only if the source had one, and EnterpriseID and
                            // ServerID from sends[0].
                            tValue["Shipment"]["DataContext"].InnerXml = "<DataTargetCollection>" +
                                "<DataTarget><Type>" + xValue.InnerText + "</Type></DataTarget>" +
                                "</DataTargetCollection>" +
                                (firstData == null ? "" : ("<Company><Code>" + recipientModel.sends[0].company_code + "</Code></Company>")) +
                                ("<EnterpriseID>" + recipientModel.sends[0].enterprise_id + "</EnterpriseID>") +
                                ("<ServerID>" + recipientModel.sends[0].server_id + "</ServerID>");

                            string strCustomField = string.Empty;
                            // SubShipment nodes come from a fresh parse of tValue's XML, so they
                            // are edited as detached copies. They are written back by replacing
                            // the whole SubShipmentCollection below.
                            var suburchase = Extensions.XMLGetNodes(tValue.InnerXml, $"/Shipment/SubShipmentCollection/SubShipment");
                            if (suburchase != null)
                            {
                                string array = string.Empty;
                                foreach (XmlNode item in suburchase)
                                {
                                    // The custom-field text is reset per sub-shipment, so each one
                                    // gets only its own list.
                                    strCustomField = string.Empty;
                                    var fourthDatas = Extensions.XMLGetNodes(item.OuterXml, $"/SubShipment/DataContext/DataSourceCollection/DataSource");
                                    string subect = "";
                                    foreach (XmlNode subdata in fourthDatas)
                                    {
                                        // The first child of each sub-shipment DataSource is taken
                                        // as its Type. The sub-shipment's DataContext is then
                                        // rebuilt with one DataTarget per source, with no keys.
                                        subect += "<DataTarget><Type>" + subdata.ChildNodes[0].InnerXml + "</Type></DataTarget>";
                                    }
                                    item["DataContext"].InnerXml = "<DataTargetCollection>" + subect + "</DataTargetCollection>";
                                    var CustomizedFieldCollection = Extensions.XMLGetNode(item.OuterXml, $"/SubShipment/CustomizedFieldCollection");
                                    // Every shipment-level source except ForwardingConsol becomes
                                    // a CustomizedField keyed Original_<Type> whose value is the
                                    // source key. For example, Type ForwardingShipment with Key
                                    // S001 gives Key Original_ForwardingShipment and Value S001.
                                    foreach (XmlNode datatype in fourthData)
                                    {
                                        if (datatype["Type"].InnerText.ToLower() != "forwardingconsol")
                                        {
                                            strCustomField = strCustomField + "<CustomizedField>" +
                                                "<DataType>String</DataType>" +
                                                "<Key>Original_" + datatype["Type"].InnerText + "</Key>" +
                                                "<Value>" + datatype["Key"].InnerText + "</Value>" +
                                                "</CustomizedField>";
                                        }
                                    }

                                    // Fields go into a new CustomizedFieldCollection when the
                                    // sub-shipment has none; otherwise they are appended to the
                                    // existing one.
                                    if (CustomizedFieldCollection == null)
                                    {
                                        strCustomField = "<CustomizedFieldCollection>" + strCustomField + "</CustomizedFieldCollection>";
                                        item.InnerXml += strCustomField;
                                    }
                                    else
                                    {
                                        item["CustomizedFieldCollection"].InnerXml += strCustomField;
                                    }

                                    // The serialized sub-shipments accumulate in order into one
                                    // string.
                                    array += item.OuterXml;
                                }
                                // The rebuilt sub-shipments replace the collection only if at
                                // least one was processed and the existing element is not
                                // self-closed, which is what XmlElement.IsEmpty reports.
                                if (!String.IsNullOrEmpty(array) && !tValue["Shipment"]["SubShipmentCollection"].IsEmpty)
                                    tValue["Shipment"]["SubShipmentCollection"].InnerXml = array;
                            }
                            //constructing for filename
                            strCustomField = string.Empty;
                            // The default output name is the chosen Type and the key with
                            // RemoveSpecialCharacters applied. A missing key throws into the
                            // catch.
                            string filename = xValue.InnerText.Trim() + " " + oldKey.InnerText.Trim().RemoveSpecialCharacters();
                            // Unlike the sub-shipment loop, this one also keeps ForwardingConsol
                            // sources among the shipment's custom fields.
                            foreach (XmlNode datatype in fourthData)
                            {
                                // When fourthData holds DataSourceCollection elements there is no
                                // direct Type child, so the first DataSource inside supplies Type
                                // and Key.
                                if (datatype["Type"] == null)
                                {
                                    strCustomField = strCustomField + "<CustomizedField>" +
                                    "<DataType>String</DataType>" +
                                    "<Key>Original_" + datatype["DataSource"]["Type"].InnerText + "</Key>" +
                                    "<Value>" + datatype["DataSource"]["Key"].InnerText + "</Value>" +
                                    "</CustomizedField>";
                                }
                                else
                                {
                                    // Any source whose Type contains "shipment" overrides the
                                    // name, and the last one wins. For example, sources
                                    // ForwardingConsol C001 then ForwardingShipment S001 name the
                                    // file "ForwardingShipment S001".
                                    if (datatype["Type"].InnerText.ToLower().Contains("shipment"))
                                    {
                                        filename = datatype["Type"].InnerText + " " + datatype["Key"].InnerText.RemoveSpecialCharacters();
                                    }

                                    strCustomField = strCustomField + "<CustomizedField>" +
                                    "<DataType>String</DataType>" +
                                    "<Key>Original_" + datatype["Type"].InnerText + "</Key>" +
                                    "<Value>" + datatype["Key"].InnerText + "</Value>" +
                                    "</CustomizedField>";
                                }

                            }
                            // A collection absent from the source text is looked up once more in
                            // the edited shipment before a new one is added.
                            if (_CustomizedFieldCollection == null)
                                _CustomizedFieldCollection = Extensions.XMLGetNode(tValue["Shipment"].OuterXml, $"/Shipment/CustomizedFieldCollection");

                            if (_CustomizedFieldCollection == null)
                            {
                                strCustomField = "<CustomizedFieldCollection>" + strCustomField + "</CustomizedFieldCollection>";
                                tValue["Shipment"].InnerXml += strCustomField;

                            }
                            else
                            {
                                tValue["Shipment"]["CustomizedFieldCollection"].InnerXml += strCustomField;
                            }

                            // ConvertedFolder passes through isDirectoryExist here. The whole
                            // UniversalShipment element, root included, is written.
                            string convertedFile = IntegrationConsoles.globalVariables.ConvertedFolder.isDirectoryExist() + "/" + filename + ".xml";
                            File.AppendAllText(GetFilename(convertedFile), tValue.OuterXml);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure leaves a copy of the original in ErrorFolder, overwriting a file
                    // of the same name.
                    fileInfo.CopyTo(IntegrationConsoles.globalVariables.ErrorFolder.isDirectoryExist() + "/" + fileInfo.Name, true);
                    string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                    return new ValueTuple<bool, string>(false, $"{recipientModel.msgpurpose.RecipientId}{e.Message} {innerException}");
                }
                // Both non-import branches and a completed import post end here with success.
                return new ValueTuple<bool, string>(true, string.Empty);
            }
        }
        public static ValueTuple<bool, String> export_to_cargowise_original(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Deserializes and delegates to the posting variant of the export.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return export_to_cargowise_original(outboundXmlFile, log, sender);
        }

        /// <summary>
        /// Performs the same rewrite as the non-import path of export_to_cargowise but posts the
        /// result to sends[0].uri instead of writing a converted file. It then posts one DIM event
        /// per attached document once the response yields a key. There is no try/catch, so
        /// exceptions reach the caller. It returns true on finishing; only an empty DIM response in
        /// the shipment path returns false.
        /// </summary>
        public static ValueTuple<bool, String> export_to_cargowise_original(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            log.Information("Preparing the xml file for mapping. " + outboundXmlFile);

            string myxml = File.ReadAllText(outboundXmlFile);
            string extra = string.Empty;
            if (!outboundXmlFile.isXMLValid())
                return new ValueTuple<bool, string>(false, "Send Message UnSuccessful. Invalid XML Format.");
            else
            {
                //Original File Name
                string fileName = Path.GetFileName(outboundXmlFile);
                // Used only for the purpose shown in the log lines below.
                string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                log.Information($"Type                          : {recipientModel.sends[0].type}");
                log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");

                myxml = Extensions.StringRemoveAllNamespaces(myxml);
                // A case-insensitive match on "universaltransaction" anywhere in the text selects
                // the transaction path.
                if (myxml.ToLower().Contains("universaltransaction"))
                {
                    var xValue = Extensions.XMLSearchNodes(myxml, $"/UniversalTransaction/TransactionInfo/DataContext/DataSourceCollection/DataSource/Type", "ForwardingConsol");
                    var firstData = Extensions.XMLGetLastNodes(myxml, $"/UniversalTransaction/TransactionInfo/DataContext/Company/Code");
                    var secondData = Extensions.XMLGetLastNodes(myxml, $"/UniversalTransaction/TransactionInfo/DataContext/ServerID");
                    var thirdData = Extensions.XMLGetLastNodes(myxml, $"/UniversalTransaction/TransactionInfo/DataContext/EnterpriseID");
                    var fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalTransaction/TransactionInfo/DataContext/DataSourceCollection");
                    if (myxml.Contains("UniversalInterchange"))
                    {
                        xValue = Extensions.XMLSearchNodes(myxml, $"/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/DataSourceCollection/DataSource/Type", "ForwardingConsol");
                        firstData = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/Company/Code");
                        secondData = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/ServerID");
                        thirdData = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/EnterpriseID");
                    }

                    if (xValue == null)
                    {
                        xValue = Extensions.XMLGetLastNodes(myxml, $"/UniversalTransaction/TransactionInfo/DataContext/DataSourceCollection/DataSource/Type");
                        if (myxml.Contains("UniversalInterchange"))
                        {
                            xValue = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/DataSourceCollection/DataSource/Type");
                        }
                    }

                    // Edits to tValue do not change myxml, because the node comes from its own
                    // parse.
                    var tValue = Extensions.XMLGetNode(myxml, $"/UniversalTransaction");
                    var oldKey = xValue == null ? null : xValue.NextSibling;
                    if (oldKey != null)
                        extra = oldKey.InnerXml;

                    if (myxml.Contains("UniversalInterchange"))
                        tValue = Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body/UniversalTransaction");

                    tValue["TransactionInfo"]["DataContext"]["EnterpriseID"].InnerXml = recipientModel.sends[0].enterprise_id;
                    tValue["TransactionInfo"]["DataContext"]["Company"]["Code"].InnerXml = recipientModel.sends[0].company_code;
                    tValue["TransactionInfo"]["DataContext"]["ServerID"].InnerXml = recipientModel.sends[0].server_id;

                    // Only the lowercase "false" form becomes True here.
                    tValue.InnerXml = tValue.InnerXml.Replace("<AddressOverride>false</AddressOverride>", "<AddressOverride>True</AddressOverride>");
                    var organizationAddress = Extensions.XMLGetNode(tValue.InnerXml, "/TransactionInfo/ShipmentCollection/Shipment/OrganizationAddressCollection");
                    if (organizationAddress == null)
                        tValue.InnerXml = tValue.InnerXml.Replace("</Shipment>", "<OrganizationAddressCollection><OrganizationAddress><AddressType>ImportBroker</AddressType><OrganizationCode>ZALNOVIA</OrganizationCode></OrganizationAddress></OrganizationAddressCollection></Shipment>");
                    else
                        tValue["TransactionInfo"]["ShipmentCollection"]["Shipment"]["OrganizationAddressCollection"].InnerXml = tValue["TransactionInfo"]["ShipmentCollection"]["Shipment"]["OrganizationAddressCollection"].InnerXml + "<OrganizationAddress><AddressType>ImportBroker</AddressType><OrganizationCode>ZALNOVIA</OrganizationCode></OrganizationAddress>";

                    // The description joins the source key, enterprise id, company code and server
                    // id, read before the overwrite, e.g. "CCRef: S001-ENT-C01-SRV".
                    tValue["TransactionInfo"]["Description"].InnerXml = "CCRef: " + oldKey.InnerText + "-" + thirdData.InnerXml + "-" + firstData.InnerXml + "-" + secondData.InnerXml ;
                    // The transaction is posted inside a bare UniversalTransaction wrapper, so
                    // root attributes from the source are not sent.
                    var responseResult = Helper.PostAsyncData("<UniversalTransaction>" + tValue.InnerXml + "</UniversalTransaction>",
                        new Uri(recipientModel.sends[0].uri),
                        recipientModel.sends[0].username,
                        recipientModel.sends[0].password,
                        log, "POST: Initiate Posting " + xValue.InnerText + " Data to Cargowise.",
                        "application/xml",
                        "").GetAwaiter().GetResult();

                    // constructing afr file.
                    if (!string.IsNullOrWhiteSpace(responseResult.Item1))
                    {
                        //Will only copy and paste the afr file if the file is not empty response
                        oldKey = Extensions.XMLGetLastNodes(Extensions.StringRemoveAllNamespaces(responseResult.Item1), $"/UniversalResponse/Data/UniversalEvent/Event/DataContext/DataSourceCollection/DataSource/Key");

                        string retXml = string.Empty;
                        // A response containing "- No match" triggers a second post: a
                        // UniversalShipment carrying a private note with the whole response as
                        // text, targeted at the source Type and the response key (empty if none).
                        if (responseResult.Item1.Contains("- No match"))
                        {
                            // The response is embedded in NoteText with its tags turned into
                            // brackets so it stays plain text. "</" and "<" become "[" and ">"
                            // becomes "]", so "<a>x</a>" becomes "[a]x[a]".
                            retXml = "<UniversalShipment>" +
                                "<Shipment>" +
                                "<DataContext>" +
                                "<DataTargetCollection>" +
                                $"<DataTarget><Type>{xValue.InnerText}</Type><Key>{oldKey?.InnerText}</Key></DataTarget>" +
                                "</DataTargetCollection>" +
                                (firstData == null ? "" : ("<Company><Code>" + recipientModel.sends[0].company_code + "</Code></Company>")) +
                                ("<EnterpriseID>" + recipientModel.sends[0].enterprise_id + "</EnterpriseID>") +
                                ("<ServerID>" + recipientModel.sends[0].server_id + "</ServerID>") +
                                "</DataContext>" +
                                "<NoteCollection>" +
                                "<Note>" +
                                "<Description>Unmatched Data</Description>" +
                                "<IsCustomDescription>false</IsCustomDescription>" +
                                "<NoteText>" + responseResult.Item1.Replace("</", "[").Replace(">", "]").Replace("<", "[") + "</NoteText>" +
                                "<NoteContext>" +
                                "<Code>AAA</Code>" +
                                "<Description>Module: A - All, Direction: A - All, Freight: A - All</Description>" +
                                "</NoteContext>" +
                                "<Visibility>" +
                                "<Code>PRV</Code>" +
                                "<Description>PRIVATE</Description>" +
                                "</Visibility>" +
                                "</Note>" +
                                "</NoteCollection>" +
                                "</Shipment>" +
                                "</UniversalShipment>";
                            // The note post's own response is discarded.
                            Helper.PostAsyncData(retXml,
                                new Uri(recipientModel.sends[0].uri),
                                recipientModel.sends[0].username,
                                recipientModel.sends[0].password,
                                log, "POST: Initiate Posting " + xValue.InnerText + "-" + oldKey?.InnerText + " Data to Cargowise.",
                                "application/xml",
                                "").GetAwaiter().GetResult();
                        }

                        if (oldKey != null)
                        {
                            log.Information($"OldKey {xValue.InnerXml} " + extra);
                            log.Information($"OldKey {xValue.InnerXml} {oldKey}");
                            var afrFiles = Extensions.XMLGetNodes(myxml, "/UniversalShipment/Shipment/AttachedDocumentCollection/AttachedDocument");
                            if (myxml.Contains("UniversalInterchange"))
                                afrFiles = Extensions.XMLGetNodes(myxml, "/UniversalInterchange/Body/UniversalShipment/Shipment/AttachedDocumentCollection/AttachedDocument");

                            // Each attachment is posted as a separate DIM event targeting the
                            // source Type and the response key.
                            foreach (XmlNode item in afrFiles)
                            {
                                retXml = "\n<UniversalEvent>" +
                                        "<Event>" +
                                        "<DataContext>" +
                                        "<DataTargetCollection>" +
                                        ("<DataTarget><Type>" + xValue.InnerText + "</Type><Key>" + oldKey.InnerText + "</Key></DataTarget>") +
                                        "</DataTargetCollection>" +
                                        $"</DataContext><EventTime>{DateTime.UtcNow}</EventTime>" +
                                        "<EventType>DIM</EventType>" +
                                        "<IsEstimate>false</IsEstimate>" +
                                        "<AttachedDocumentCollection>" +
                                        "<AttachedDocument>" +
                                        ("<FileName>" + item["FileName"].InnerText + "</FileName>") +
                                        ("<ImageData>" + item["ImageData"].InnerText + "</ImageData>") +
                                        ("<Type><Code>" + item["Type"]["Code"].InnerText + "</Code></Type>") +
                                        ("<IsPublished>" + item["IsPublished"].InnerText + "</IsPublished>") +
                                        ("<SaveDateUTC>" + item["SaveDateUTC"].InnerText + "</SaveDateUTC></AttachedDocument>") +
                                        "</AttachedDocumentCollection></Event></UniversalEvent>";
                                // Here each DIM response is appended without an emptiness check,
                                // unlike the shipment path below.
                                responseResult.Item1 += Helper.PostAsyncData(retXml,
                                    new Uri(recipientModel.sends[0].uri),
                                    recipientModel.sends[0].username,
                                    recipientModel.sends[0].password,
                                    log, "POST: Initiate Posting Data to Cargowise.", "application/xml", "").GetAwaiter().GetResult().Item1;
                            }
                        }
                    }
                    // The accumulated response tuple is only logged; the method goes on to return
                    // true.
                    log.Information($"{responseResult}");
                }
                else
                {
                    //When the filecontent have no uniinterchange, add body
                    string interxml = string.Empty;
                    // Interchange-wrapped files are reduced to their Body content, and others are
                    // normalized through ToXML, so the paths below start at /UniversalShipment.
                    if (Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body") == null)
                        interxml = Extensions.ToXML(myxml).OuterXml;
                    else
                        interxml = Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body").InnerXml;
                    myxml = interxml;

                    var xValue = Extensions.XMLSearchNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource/Type", "ForwardingConsol");
                    var firstData = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/Company/Code");
                    var secondData = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/ServerID");
                    var thirdData = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/EnterpriseID");
                    var fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource");
                    var _CustomizedFieldCollection = Extensions.XMLGetNode(myxml, $"/UniversalShipment/Shipment/CustomizedFieldCollection");
                    if (myxml.Contains("UniversalInterchange"))
                    {
                        xValue = Extensions.XMLSearchNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource/Type", "ForwardingConsol");
                        firstData = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/Company/Code");
                        secondData = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/ServerID");
                        thirdData = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/EnterpriseID");
                        fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/DataSourceCollection");
                        _CustomizedFieldCollection = Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/CustomizedFieldCollection");
                    }

                    if (xValue == null)
                    {
                        xValue = Extensions.XMLGetLastNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource/Type");
                        fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalShipment/Shipment/DataContext/DataSourceCollection");
                        _CustomizedFieldCollection = Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/CustomizedFieldCollection");
                        if (myxml.Contains("UniversalInterchange"))
                        {
                            xValue = Extensions.XMLGetLastNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource/Type");
                            // After this fallback, fourthData holds the collection element, and
                            // the loop further down reads its first DataSource.
                            fourthData = Extensions.XMLGetNodes(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/DataSourceCollection"); //This will overwrite the other datasource such as consol and so on
                        }
                    }

                    // The source key is kept only for logging; the DIM events use the key from the
                    // response.
                    var oldKey = xValue == null ? null : xValue.NextSibling;
                    if (oldKey != null)
                        extra = oldKey.InnerXml;

                    var tValue = Extensions.XMLGetNode(myxml, $"/UniversalShipment");
                    if (myxml.Contains("UniversalInterchange"))
                        tValue = Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body/UniversalShipment");

                    // Attachments are removed from the posted shipment, but myxml is a separate
                    // string that still holds them. The DIM loop below therefore still finds them
                    // and sends each one on its own.
                    if (tValue.InnerXml.Contains("AttachedDocumentCollection"))
                        tValue["Shipment"]["AttachedDocumentCollection"].InnerXml = string.Empty;

                    tValue.InnerXml = tValue.InnerXml.Replace("<AddressOverride>false</AddressOverride>", "<AddressOverride>True</AddressOverride>");
                    var organizationAddress = tValue["Shipment"]["OrganizationAddressCollection"];
                    if (organizationAddress == null)
                        tValue.InnerXml = tValue.InnerXml.Replace("</Shipment>", "<OrganizationAddressCollection><OrganizationAddress><AddressType>ImportBroker</AddressType><OrganizationCode>ZALNOVIA</OrganizationCode></OrganizationAddress></OrganizationAddressCollection></Shipment>");
                    else
                        tValue["Shipment"]["OrganizationAddressCollection"].InnerXml = tValue["Shipment"]["OrganizationAddressCollection"].InnerXml + "<OrganizationAddress><AddressType>ImportBroker</AddressType><OrganizationCode>ZALNOVIA</OrganizationCode></OrganizationAddress>";

                    // As in the converted file, the posted DataContext names only the source Type,
                    // plus target company (when present), enterprise and server.
                    tValue["Shipment"]["DataContext"].InnerXml = "<DataTargetCollection>" +
                        "<DataTarget><Type>" + xValue.InnerText + "</Type></DataTarget>" +
                        "</DataTargetCollection>" +
                        (firstData == null ? "" : ("<Company><Code>" + recipientModel.sends[0].company_code + "</Code></Company>")) +
                        ("<EnterpriseID>" + recipientModel.sends[0].enterprise_id + "</EnterpriseID>") +
                        ("<ServerID>" + recipientModel.sends[0].server_id + "</ServerID>");

                    string strCustomField = string.Empty;
                    // Sub-shipments are rebuilt from a separate parse and written back as one
                    // block, as in export_to_cargowise.
                    var suburchase = Extensions.XMLGetNodes(tValue.InnerXml, $"/Shipment/SubShipmentCollection/SubShipment");
                    if (suburchase != null)
                    {
                        string array = string.Empty;
                        foreach (XmlNode item in suburchase)
                        {
                            strCustomField = string.Empty;
                            var fourthDatas = Extensions.XMLGetNodes(item.OuterXml, $"/SubShipment/DataContext/DataSourceCollection/DataSource");
                            string subect = "";
                            foreach (XmlNode subdata in fourthDatas)
                            {
                                subect += "<DataTarget><Type>" + subdata.ChildNodes[0].InnerXml + "</Type></DataTarget>";
                            }
                            var CustomizedFieldCollection = Extensions.XMLGetNode(item.OuterXml, $"/SubShipment/CustomizedFieldCollection");
                            // The sub-shipment's DataContext is replaced after its
                            // CustomizedFieldCollection was looked up in the detached XML.
                            item["DataContext"].InnerXml = "<DataTargetCollection>" + subect + "</DataTargetCollection>";
                            foreach (XmlNode datatype in fourthData)
                            {
                                if (datatype["Type"].InnerText.ToLower() != "forwardingconsol")
                                {
                                    strCustomField = strCustomField + "<CustomizedField>" +
                                        "<DataType>String</DataType>" +
                                        "<Key>Original_" + datatype["Type"].InnerText + "</Key>" +
                                        "<Value>" + datatype["Key"].InnerText + "</Value>" +
                                        "</CustomizedField>";
                                }
                            }

                            if (CustomizedFieldCollection == null)
                            {
                                strCustomField = "<CustomizedFieldCollection>" + strCustomField + "</CustomizedFieldCollection>";
                                item.InnerXml += strCustomField;
                            }
                            else
                            {
                                item["CustomizedFieldCollection"].InnerXml += strCustomField;
                            }

                            array += item.OuterXml;
                        }
                        if (!String.IsNullOrEmpty(array) && !tValue["Shipment"]["SubShipmentCollection"].IsEmpty)
                            tValue["Shipment"]["SubShipmentCollection"].InnerXml = array;
                    }
                    strCustomField = string.Empty;
                    // Every source, ForwardingConsol included, becomes an Original_<Type> custom
                    // field on the shipment; no file name is derived here.
                    foreach (XmlNode datatype in fourthData)
                    {
                        if (datatype["Type"] == null)
                        {
                            strCustomField = strCustomField + "<CustomizedField>" +
                            "<DataType>String</DataType>" +
                            "<Key>Original_" + datatype["DataSource"]["Type"].InnerText + "</Key>" +
                            "<Value>" + datatype["DataSource"]["Key"].InnerText + "</Value>" +
                            "</CustomizedField>";
                        }
                        else
                        {
                            strCustomField = strCustomField + "<CustomizedField>" +
                            "<DataType>String</DataType>" +
                            "<Key>Original_" + datatype["Type"].InnerText + "</Key>" +
                            "<Value>" + datatype["Key"].InnerText + "</Value>" +
                            "</CustomizedField>";
                        }

                    }

                    if (_CustomizedFieldCollection == null)
                    {
                        strCustomField = "<CustomizedFieldCollection>" + strCustomField + "</CustomizedFieldCollection>";
                        tValue["Shipment"].InnerXml += strCustomField;

                    }
                    else
                    {
                        tValue["Shipment"]["CustomizedFieldCollection"].InnerXml += strCustomField;
                    }

                    // The whole UniversalShipment element, root included, is posted.
                    var responseResult = Helper.PostAsyncData(tValue.OuterXml ?? "",
                         new Uri(recipientModel.sends[0].uri),
                         recipientModel.sends[0].username,
                         recipientModel.sends[0].password,
                         log, "POST: Initiate Posting " + xValue.InnerText + " Data to Cargowise.",
                         "application/xml", "").GetAwaiter().GetResult();
                    //constructing DIM request file.
                    if (!string.IsNullOrWhiteSpace(responseResult.Item1))
                    {
                        //Will only copy and paste the afr file if the file is not empty response
                        oldKey = Extensions.XMLGetLastNodes(Extensions.StringRemoveAllNamespaces(responseResult.Item1), $"/UniversalResponse/Data/UniversalEvent/Event/DataContext/DataSourceCollection/DataSource/Key");
                        string retXml = string.Empty;
                        if (oldKey != null)
                        {
                            log.Information($"OldKey {xValue.InnerXml} " + extra);
                            log.Information($"OldKey {xValue.InnerXml} {oldKey}");
                            // myxml still holds the unwrapped source text, so these are the
                            // original attached documents that were stripped from the main post.
                            var afrFiles = Extensions.XMLGetNodes(myxml, "/UniversalShipment/Shipment/AttachedDocumentCollection/AttachedDocument");
                            if (myxml.Contains("UniversalInterchange"))
                                afrFiles = Extensions.XMLGetNodes(myxml, "/UniversalInterchange/Body/UniversalShipment/Shipment/AttachedDocumentCollection/AttachedDocument");

                            foreach (XmlNode item in afrFiles)
                            {
                                retXml = "\n<UniversalEvent>" +
                                        "<Event>" +
                                        "<DataContext>" +
                                        "<DataTargetCollection>" +
                                        "<DataTarget><Type>" + xValue.InnerText + "</Type><Key>" + oldKey.InnerText + "</Key></DataTarget>" +
                                        "</DataTargetCollection>" +
                                        $"</DataContext><EventTime>{DateTime.UtcNow}</EventTime>" +
                                        "<EventType>DIM</EventType>" +
                                        "<IsEstimate>false</IsEstimate>" +
                                        "<AttachedDocumentCollection>" +
                                        "<AttachedDocument>" +
                                        "<FileName>" + item["FileName"].InnerText + "</FileName>" +
                                        "<ImageData>" + item["ImageData"].InnerText + "</ImageData>" +
                                        "<Type><Code>" + item["Type"]["Code"].InnerText + "</Code></Type>" +
                                        "<IsPublished>" + item["IsPublished"].InnerText + "</IsPublished>" +
                                        "<SaveDateUTC>" + item["SaveDateUTC"].InnerText + "</SaveDateUTC></AttachedDocument>" +
                                        "</AttachedDocumentCollection></Event></UniversalEvent>";
                                string eventResult = Helper.PostAsyncData(retXml,
                                        new Uri(recipientModel.sends[0].uri),
                                        recipientModel.sends[0].username,
                                        recipientModel.sends[0].password,
                                        log, "POST: Initiate Posting Data to Cargowise.", "application/xml", "").GetAwaiter().GetResult().Item1;
                                responseResult.Item1 += eventResult;

                                // An empty event response returns false immediately; events
                                // already posted are not undone.
                                if (String.IsNullOrWhiteSpace(eventResult))
                                    return new ValueTuple<bool, string>(false, "Send Message UnSuccessful. Empty Cargowise Response.");

                            }
                        }
                    }
                    log.Information($"{responseResult}");
                }

                // Reached after either path completes; the main post's response text itself is
                // only logged.
                return new ValueTuple<bool, string>(true, string.Empty);
            }
        }

        /// <summary>
        /// Returns filename unchanged when no such file exists. Otherwise it returns the first free
        /// name made by inserting _1, _2, ... before the extension. For example, if "out/A.xml" and
        /// "out/A_1.xml" exist, it returns "out/A_2.xml". Existence is only checked, and the name
        /// is not reserved.
        /// </summary>
        private static string GetFilename(string filename)
        {
            string newFile = filename;
            int i = 0;
            while (File.Exists(newFile))
            {
                i++;
                // Rebuilt names join the original directory and Path.DirectorySeparatorChar with
                // the base name, a counter and the original extension.
                newFile = Path.GetDirectoryName(filename) + Path.DirectorySeparatorChar +
                Path.GetFileNameWithoutExtension(filename) + "_" + i + Path.GetExtension(filename);
            }
            return newFile;
        }

        public static ValueTuple<string, string> backup_filerename(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Deserializes and delegates; this route returns a (string, string) pair rather than
            // (bool, string).
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return backup_filerename(outboundXmlFile, log, sender);
        }
        //backUp_fileRename
        public static ValueTuple<string, string> backup_filerename(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            try
            {
                //Original File Name
                string fileName = Path.GetFileName(outboundXmlFile);
                string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                log.Information($"Type                          : {recipientModel.sends[0].type}");
                log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");

                FileInfo sourceFile = new FileInfo(outboundXmlFile);
                string sourceData = Extensions.StringRemoveAllNamespaces(File.ReadAllText(sourceFile.FullName));
                XmlNode doc = Extensions.ToXML(sourceData);
                // Paths start at /UniversalInterchange/Body, so a file without that wrapper finds
                // no data sources in any section and is left where it is.
                var datasequences = Extensions.XMLGetNodes(sourceData, "/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/DataSourceCollection/DataSource");
                if (datasequences != null)
                {
                    string _doctype = string.Empty;
                    // Each DataSource contributes "_" plus its InnerText, which runs its Type and
                    // Key texts together. For example, Type ForwardingShipment with Key S001 gives
                    // "_ForwardingShipmentS001".
                    foreach (XmlNode item in datasequences)
                        _doctype += "_" + item.InnerText;
                    if (!String.IsNullOrEmpty(_doctype))
                    {
                        // The archive folder comes from the second send entry through
                        // isDirectoryExist.
                        string _destination = recipientModel.sends[1].uri.isDirectoryExist();
                        string _docType = "DEFAULT";
                        // The combined text is tested case-insensitively for "shipment", then
                        // "consol", then "customsdeclaration", and the first match wins. Both
                        // shipment and consol map to SHIPMENT; anything unmatched stays DEFAULT.
                        if (_doctype.ToLower().Contains("shipment")) _docType = "SHIPMENT";
                        else if (_doctype.ToLower().Contains("consol")) _docType = "SHIPMENT";
                        else if (_doctype.ToLower().Contains("customsdeclaration")) _docType = "BROKERAGE";

                        string _fileName = string.Empty;
                        // OwnerRef is read from the AWB header's ForwardingAgentReference; a
                        // missing node contributes an empty string.
                        var _Ownerref = Extensions.XMLGetNode(sourceData, $"/UniversalInterchange/Body/UniversalShipment/Shipment/CarrierDocumentsOverride/AWBHeader/ForwardingAgentReference");
                        log.Information($"OwnerRef: " + (_Ownerref == null ? "" : _Ownerref.InnerText));

                        //for checking the data to the database
                        _fileName = "CompliantRef" + _doctype + "_BL_";
                        log.Information($"FileType: {_docType}");
                        
                        // The name starts with "CompliantRef", the data sources and "_BL_".
                        // SHIPMENT then adds the ForwardingAgentReference (the same node read as
                        // OwnerRef) and BROKERAGE the WayBillNumber; both add "_OwnerRef_" and the
                        // owner ref. Example:
                        // "CompliantRef_ForwardingShipmentS001_BL_R9_OwnerRef_R9".
                        switch (_docType)
                        {
                            case "SHIPMENT":
                                var awbref = Extensions.XMLGetNode(sourceData, $"/UniversalInterchange/Body/UniversalShipment/Shipment/CarrierDocumentsOverride/AWBHeader/ForwardingAgentReference");
                                _fileName += ($"{(awbref == null ? "" : awbref.InnerText.RemoveSpecialCharacters())}") + "_OwnerRef_" +
                                        (_Ownerref == null ? "" : _Ownerref.InnerText.RemoveSpecialCharacters());
                                break;

                            case "BROKERAGE":
                                var brokRef = Extensions.XMLGetNode(sourceData, $"/UniversalInterchange/Body/UniversalShipment/Shipment/WayBillNumber");
                                _fileName += $"{(brokRef == null ? "" : brokRef.InnerText.RemoveSpecialCharacters())}" + "_OwnerRef_" +
                                        (_Ownerref == null ? "" : _Ownerref.InnerText.RemoveSpecialCharacters());
                                break;
                            default:
                                // DEFAULT adds no reference, which leaves a double underscore,
                                // e.g. "..._BL__OwnerRef_R9".
                                _fileName += $"_OwnerRef_" + (_Ownerref == null ? "" : _Ownerref.InnerText.RemoveSpecialCharacters());
                                break;
                        }

                        log.Information($"Initiates Copy File {Path.GetFileName(sourceFile.FullName)} to {_fileName}.xml");

                        var dest = Path.Combine(_destination, _fileName);
                        // For a new name, the source is copied into the archive and also copied,
                        // with overwrite, into the backup folder under its own name. The source
                        // file is then deleted.
                        if (File.Exists(dest + ".xml") == false)
                        {
                            sourceFile.CopyTo(dest + ".xml", true);

                            log.Information("DESTINATION: " + _destination);
                            log.Information("NEW FILE");
                            string _place = recipientModel.sends[2].uri.isDirectoryExist();
                            sourceFile.CopyTo(Path.Combine(recipientModel.sends[2].uri, Path.GetFileName((sourceFile.FullName))), true); //Move files from watcher to hourly
                            sourceFile.Delete();
                        }
                        else
                        {
                            //If we detect duplicate, For easy view we need to categorize the files we created.
                            var _value = Directory.GetFiles(_destination).Where(tx => tx.Contains(_fileName));
                            var subnewFile = dest.Split(new string[] { "_" }, StringSplitOptions.None);

                            // The text after the final underscore of dest is dropped, and "_", the
                            // count and ".xml" are appended. With one existing match,
                            // "..._OwnerRef_R9" becomes "..._OwnerRef__1.xml". CopyTo overwrites
                            // if that name already exists.
                            dest = $"{dest.Substring(0, (dest.Length) - subnewFile[subnewFile.Count() - 1].Length)}_{_value.Count()}.xml";
                            sourceFile.CopyTo(dest, true);

                            log.Information("DESTINATION: " + _destination);

                            string _place = recipientModel.sends[2].uri.isDirectoryExist();
                            sourceFile.CopyTo(Path.Combine(recipientModel.sends[2].uri, Path.GetFileName((sourceFile.FullName))), true);//Move files from watcher to hourly

                            // The duplicate path also backs up and deletes the source, so a file
                            // is consumed whether or not its name clashed.
                            sourceFile.Delete();
                        }
                    }
                }
                // Each DataSource's child elements are read by local name: every Type adds "_" +
                // type text and every Key adds "_" + key text, with special characters removed.
                // For example, Type X with Key AR001 gives "_X" and "_AR001".
                datasequences = Extensions.XMLGetNodes(sourceData, "/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/DataSourceCollection/DataSource");
                if (datasequences != null)
                {
                    string datasource = string.Empty;
                    string type = string.Empty;
                    foreach (XmlNode item in datasequences)
                    {
                        foreach (var child in item)
                        {
                            switch (((XmlNode)child).LocalName.Trim().ToLower())
                            {
                                case "type": type += "_" + ((XmlNode)child).InnerText.RemoveSpecialCharacters(); break;
                                case "key": datasource += "_" + ((XmlNode)child).InnerText.RemoveSpecialCharacters(); break;
                            }
                        }
                    }

                    // Nothing happens in this section unless at least one Key was found.
                    if (!String.IsNullOrEmpty(datasource))
                    {
                        string _destination = recipientModel.sends[1].uri.isDirectoryExist();
                        string _fileName = string.Empty;
                        var _Ownerref = Extensions.XMLGetNode(sourceData, $"UniversalInterchange/Body/UniversalTransaction/TransactionInfo/ShipmentCollection/Shipment/OwnerRef");
                        var _Accdate = Extensions.XMLGetNode(sourceData, $"UniversalInterchange/Body/UniversalTransaction/TransactionInfo/ShipmentCollection/Shipment/JobCosting/ChargeLineCollection/ChargeLine/CostInvoiceDate");
                        // The date is empty only when the node is null, because interpolating a
                        // non-null node yields its type name. Otherwise the first CostInvoiceDate
                        // text is parsed with DateTime.Parse and reformatted as dd-MM-yyyy;
                        // unparsable text throws into the catch.
                        string _AccDate = String.IsNullOrEmpty($"{_Accdate}") ? string.Empty : DateTime.Parse(_Accdate.InnerText).ToString("dd-MM-yyyy");
                        log.Information($"OwnerRef: " + (_Ownerref == null ? "" : _Ownerref.InnerText));

                        //for checking the data to the database
                        _fileName = "CompliantRef" + datasource + "_" + _AccDate +
                                    "_OwnerRef_" + (_Ownerref == null ? "" : _Ownerref.InnerText.RemoveSpecialCharacters()) +
                                    "_TransactionType_" + type;


                        // The name is "CompliantRef", the keys, "_", the date, "_OwnerRef_", the
                        // owner ref, "_TransactionType_" and the types. For example, keys
                        // "_AR001", no date, owner R9 and types "_X" give
                        // "CompliantRef_AR001__OwnerRef_R9_TransactionType__X".
                        log.Information($"Initiates Copy File {Path.GetFileName(sourceFile.FullName)} to {_fileName}.xml");

                        var _Job = Extensions.XMLGetNode(sourceData, $"/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/Job/Key");
                        var dest = string.Empty;
                        // When the combined keys start with "_ar" in any casing, the file goes
                        // into a "job" subfolder if a Job/Key exists and into "non-job" otherwise,
                        // created on demand. All others go straight into the archive folder.
                        if (datasource.ToLower().Substring(0, 3) == "_ar") //AccountReceivable
                        {
                            dest = _Job == null ? Path.Combine(_destination, "non-job", _fileName) : Path.Combine(_destination, "job", _fileName);
                            var _newSubPath = Path.GetDirectoryName(dest + ".xml");
                            if (!Directory.Exists(_newSubPath)) Directory.CreateDirectory(_newSubPath);
                        }
                        else
                        {
                            dest = Path.Combine(_destination, _fileName);
                        }

                        // The duplicate test adds ".xml" to dest, which has no extension yet at
                        // this point.
                        if (File.Exists(dest + ".xml") == false)
                        {
                            sourceFile.CopyTo(dest + ".xml", true);
                            log.Information("DESTINATION: " + _destination);

                            log.Information("NEW FILE");
                            string _place = recipientModel.sends[2].uri.isDirectoryExist();
                            sourceFile.CopyTo(Path.Combine(recipientModel.sends[2].uri, Path.GetFileName((sourceFile.FullName))), true);
                            sourceFile.Delete();
                        }
                        else
                        {
                            //If we detect duplicate, For easy view we need to categorize the files we created.
                            var _value = Directory.GetFiles(Path.GetDirectoryName(dest)).Where(e => e.Contains(_fileName));
                            dest = $"{dest}_{_value.Count()}.xml";
                            sourceFile.CopyTo(dest, true);
                            string _place = recipientModel.sends[2].uri.isDirectoryExist();
                            sourceFile.CopyTo(Path.Combine(recipientModel.sends[2].uri, Path.GetFileName((sourceFile.FullName))), true);

                            log.Information("DUPLICATE FOUND");
                            log.Information("DESTINATION: " + _destination);

                            sourceFile.Delete();
                        }
                    }
                }

                // The batch section mirrors the transaction section, but its date comes from the
                // first Transaction PostDate and its name has no OwnerRef part.
                datasequences = Extensions.XMLGetNodes(sourceData, "/UniversalInterchange/Body/UniversalTransactionBatch/TransactionBatch/DataContext/DataSourceCollection/DataSource");
                if (datasequences != null)
                {
                    string datasource = string.Empty;
                    string type = string.Empty;
                    foreach (XmlNode item in datasequences)
                    {
                        foreach (var child in item)
                        {
                            switch (((XmlNode)child).LocalName.Trim().ToLower())
                            {
                                case "type": type += "_" + ((XmlNode)child).InnerText.RemoveSpecialCharacters(); break;
                                case "key": datasource += "_" + ((XmlNode)child).InnerText.RemoveSpecialCharacters(); break;
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(datasource))
                    {
                        string _destination = recipientModel.sends[1].uri.isDirectoryExist();
                        string _fileName = string.Empty;
                        var _Accdate = Extensions.XMLGetNode(sourceData, $"/UniversalInterchange/Body/UniversalTransactionBatch/TransactionBatch/TransactionCollection/Transaction/PostDate");
                        string _AccDate = String.IsNullOrEmpty($"{_Accdate}") ? string.Empty : DateTime.Parse(_Accdate.InnerText).ToString("dd-MM-yyyy");

                        //for checking the data to the database
                        _fileName = "CompliantRef" + datasource + "_" + _AccDate +
                                    "_TransactionType_" + type;


                        log.Information($"Initiates Copy File {Path.GetFileName(sourceFile.FullName)} to {_fileName}.xml");

                        // The job/non-job choice uses the same UniversalTransaction Job/Key lookup
                        // as the transaction section.
                        var _Job = Extensions.XMLGetNode(sourceData, $"/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/Job/Key");
                        var dest = string.Empty;
                        if (datasource.ToLower().Substring(0, 3) == "_ar") //AccountReceivable
                        {
                            dest = _Job == null ? Path.Combine(_destination, "non-job", _fileName) : Path.Combine(_destination, "job", _fileName);
                            var _newSubPath = Path.GetDirectoryName(dest + ".xml");
                            if (!Directory.Exists(_newSubPath)) Directory.CreateDirectory(_newSubPath);
                        }
                        else
                        {
                            dest = Path.Combine(_destination, _fileName);
                        }

                        if (File.Exists(dest + ".xml") == false)
                        {
                            sourceFile.CopyTo(dest + ".xml", true);
                            log.Information("DESTINATION: " + _destination);

                            log.Information("NEW FILE");
                            string _place = recipientModel.sends[2].uri.isDirectoryExist();
                            sourceFile.CopyTo(Path.Combine(recipientModel.sends[2].uri, Path.GetFileName((sourceFile.FullName))), true);
                            sourceFile.Delete();
                        }
                        else
                        {
                            //If we detect duplicate, For easy view we need to categorize the files we created.
                            var _value = Directory.GetFiles(Path.GetDirectoryName(dest)).Where(e => e.Contains(_fileName));
                            dest = $"{dest}_{_value.Count()}.xml";
                            sourceFile.CopyTo(dest, true);
                            string _place = recipientModel.sends[2].uri.isDirectoryExist();
                            sourceFile.CopyTo(Path.Combine(recipientModel.sends[2].uri, Path.GetFileName((sourceFile.FullName))), true);

                            log.Information("DUPLICATE FOUND");
                            log.Information("DESTINATION: " + _destination);

                            sourceFile.Delete();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                // Returns an empty first element here too; only the second carries the failure
                // text.
                return new ValueTuple<string, string>(string.Empty, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            return new ValueTuple<string, string>(string.Empty, string.Empty);
        }

        ///SFTP to Zalveria
        public static ValueTuple<bool, string> sftp_to_zalveria(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Deserializes and delegates to the typed upload below.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return sftp_to_zalveria(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Connects over FTP on port 21 with the sends[0] credentials and uploads the file to a
        /// remote folder chosen from the shipment's DataSourceCollection text. A missing collection
        /// throws, which returns false. When no keyword matches, nothing is uploaded and the call
        /// still returns true.
        /// </summary>
        public static ValueTuple<bool, string> sftp_to_zalveria(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            try
            {
                //Message Purpose // file name // recipient id
                string fileName = Path.GetFileName(outboundXmlFile);
                string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                log.Information($"Type                          : {recipientModel.sends[0].type}");
                log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");

                using (FluentFTPClient client = new FluentFTPClient(log, recipientModel.sends[0].uri, recipientModel.sends[0].username, recipientModel.sends[0].password, "FTP", 21))
                {
                    ValueTuple<bool, string> status = client.Connect();
                    if (status.Item1)
                    {
                        string thisPath = string.Empty;
                        // The XML is read only after the connection succeeds, and its namespaces
                        // are stripped so the unprefixed path can match.
                        string myxml = Extensions.StringRemoveAllNamespaces(File.ReadAllText(outboundXmlFile));
                        XmlNode thisFirstData = Extensions.XMLGetNode(myxml, $"/UniversalInterchange/Body/UniversalShipment/Shipment/DataContext/DataSourceCollection");
                        if (thisFirstData == null)
                        {
                            throw new Exception("Datasource not found.");
                        }
                        // Keywords are tested in order on the lowercased collection XML, and the
                        // first match wins: ordermanagerorder goes to "/CW_ORDERS/IN/",
                        // organization or customsdeclaration to "CW_CUSTOMS/IN/", and shipment to
                        // "/". A collection holding both an organization and a shipment source
                        // therefore goes to the customs folder.
                        if (thisFirstData.InnerXml.ToLower().Contains("ordermanagerorder"))
                            thisPath = "/CW_ORDERS/IN/";
                        else if (thisFirstData.InnerXml.ToLower().Contains("organization"))//Customer
                            thisPath = "CW_CUSTOMS/IN/";
                        else if (thisFirstData.InnerXml.ToLower().Contains("customsdeclaration"))//Brokerage
                            thisPath = "CW_CUSTOMS/IN/";
                        else if (thisFirstData.InnerXml.ToLower().Contains("shipment"))
                            thisPath = "/";

                        if (!String.IsNullOrEmpty(thisPath))
                        {
                            // The upload keeps the local file name; a failed upload returns the
                            // client's tuple unchanged.
                            ValueTuple<bool, string> result = client.UploadFile(outboundXmlFile, thisPath, fileName);
                            if (!result.Item1)
                                return result;
                        }
                    }
                    else
                    {
                        return status;
                    }
                }
            }
            catch (Exception e)
            {

                log.Error(e.Message);
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                return new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            return new ValueTuple<bool, string>(true, string.Empty);
        }

        ///SFTP To FTP
        public static ValueTuple<bool, string> sftp_to_ftp(string outboundXmlFile, Logger log, string recipientModel)
        {
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return sftp_to_ftp(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Uploads the file over plain FTP on port 21 to sends[0].uri, into the remote path named
        /// by enterprise_id. It returns the client's failure tuple directly, or (true, "").
        /// </summary>
        public static ValueTuple<bool, string> sftp_to_ftp(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            try
            {
                //Message Purpose // file name // recipient id
                string fileName = Path.GetFileName(outboundXmlFile);
                string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                log.Information($"Type                          : {recipientModel.sends[0].type}");
                log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");

                using (FluentFTPClient client = new FluentFTPClient(log, recipientModel.sends[0].uri, recipientModel.sends[0].username, recipientModel.sends[0].password, "FTP", 21))
                {
                    ValueTuple<bool, string> status = client.Connect();
                    if (status.Item1)
                    {
                        ValueTuple<bool, string> result = client.UploadFile(outboundXmlFile, recipientModel.sends[0].enterprise_id, fileName);
                        if (!result.Item1)
                            return result;
                    }
                    else
                    {
                        return status;
                    }
                }
            }
            catch (Exception e)
            {

                log.Error(e.Message);
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                return new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            return new ValueTuple<bool, string>(true, string.Empty);
        }

        ///Folder To SFTP

        public static ValueTuple<bool, string> folder_to_sftp(string outboundXmlFile, Logger log, string recipientModel)
        {
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return folder_to_sftp(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// The same SFTP upload as eadapter_to_sftp: port from server_id, path from enterprise_id,
        /// first send entry only. It returns (true, "") after the using block and does not log the
        /// message purpose.
        /// </summary>
        public static ValueTuple<bool, string> folder_to_sftp(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            try
            {
                //Message Purpose // file name // recipient id
                string fileName = Path.GetFileName(outboundXmlFile);
                log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                log.Information($"Type                          : {recipientModel.sends[0].type}");
                log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");

                using (FluentFTPClient client = new FluentFTPClient(log, recipientModel.sends[0].uri, recipientModel.sends[0].username, recipientModel.sends[0].password, "FTP", recipientModel.sends[0].server_id.ToSafeInt()))
                {
                    ValueTuple<bool, string> status = client.ConnectSFTP();
                    if (status.Item1)
                    {
                        ValueTuple<bool, string> result = client.SUploadFile(outboundXmlFile, recipientModel.sends[0].enterprise_id, fileName, true);
                        if (!result.Item1)
                            return result;
                    }
                    else
                    {
                        return status;
                    }
                }
            }
            catch (Exception e)
            {

                log.Error(e.Message);
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                return new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            return new ValueTuple<bool, string>(true, string.Empty);
        }

        //eAdaptor_To_SoapEnvelop
        public static ValueTuple<bool, string> eadaptor_to_soapenvelop(string outboundXmlFile, Logger log, string recipientModel)
        {
            // The string overload reaches eadaptor_to_soapenvelop, not the content-type or header
            // variants.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return eadaptor_to_soapenvelop(outboundXmlFile, log, sender);
        }


        /// <summary>
        /// Compresses and Base64-encodes the file with Crypt.CompressFileToBase64 and wraps it in a
        /// SOAP SendStreamRequest envelope with a WS-Security timestamp and username token. It
        /// posts the envelope with the SendStream SOAP action and the caller's content type.
        /// sends[0].server_id is the username, sends[0].password the password and
        /// msgpurpose.RecipientId the ClientID.
        /// </summary>
        public static ValueTuple<bool, string> eadaptor_to_soapenvelop_contenttype(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel, string contentType)
        {
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  eadaptor_to_soapenvelop_contenttype");
            try
            {
                if (recipientModel.sends.Count >= 1)
                {
                    string fileName = Path.GetFileName(outboundXmlFile);
                    string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                    log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                    log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                    log.Information($"Type                          : {recipientModel.sends[0].type}");
                    log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                    log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                    log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                    log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");

                    // The tracking id extracted from the file name is reused as the header
                    // tracking id, the username token's Id and the Message TrackingID.
                    var trackingId = fileName.ExtractGuidFromFilename();
                    var base64String = Crypt.CompressFileToBase64(outboundXmlFile);
                    // Created is the current UTC time and Expires one day later. Both use the
                    // invariant culture in the form yyyy-MM-ddTHH:mm:ssZ, where T and Z are copied
                    // literally.
                    var messageBody = string.Format(@"
                                        <s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:u=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"">
                                            <s:Header>
                                                <h:SendStreamRequestTrackingID xmlns:h=""http://CargoWise.com/eHub/2010/06"">{0}</h:SendStreamRequestTrackingID>
                                                <o:Security s:mustUnderstand=""1"" xmlns:o=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"">
                                                    <u:Timestamp u:Id=""_0"">
                                                        <u:Created>{1}</u:Created>
                                                        <u:Expires>{2}</u:Expires>
                                                    </u:Timestamp>
                                                    <o:UsernameToken u:Id=""{3}"">
                                                        <o:Username>{4}</o:Username>
                                                        <o:Password Type=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText"">{5}</o:Password>
                                                    </o:UsernameToken>
                                                </o:Security>
                                            </s:Header>
                                            <s:Body>
                                                <SendStreamRequest xmlns=""http://CargoWise.com/eHub/2010/06"">
                                                    <Payload>
                                                        <Message ApplicationCode=""UDM"" ClientID=""{6}"" TrackingID=""{7}"" SchemaName=""http://www.cargowise.com/Schemas/Universal"" SchemaType = ""Xml"">
                                                        {8}</Message>
                                                    </Payload>
                                                </SendStreamRequest>
                                            </s:Body>
                                        </s:Envelope>", trackingId, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture),
                                                        DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture),
                                                        trackingId, recipientModel.sends[0].server_id, recipientModel.sends[0].password,
                                                        recipientModel.msgpurpose.RecipientId, trackingId, base64String);

                    // Credentials travel inside the envelope, so the helper receives empty
                    // username and password arguments.
                    var tValue = Helper.PostAsyncSoapData(messageBody,
                        new Uri(recipientModel.sends[0].uri), "", "",
                        log, $"POST: Initiate Posting Data {recipientModel.msgpurpose.RecipientId}. ({recipientModel.sends[0].uri})",
                        contentType, "",
                        "http://CargoWise.com/eHub/2010/06/eAdapterStreamedService/SendStream").GetAwaiter().GetResult();
                    // The full request text is logged after the post returns.
                    log.Information("XMLRequest :" + messageBody);
                    log.Information($"{tValue.Item1} {tValue.Item2}");

                    // This check omits the "internal server" test that the raw XML post routes
                    // apply.
                    if (tValue.Item1.ToLower().Contains("bad request") || String.IsNullOrWhiteSpace(tValue.Item1) || !String.IsNullOrEmpty(tValue.Item2))
                    {
                        retVal = new ValueTuple<bool, string>(false, $"Send Message UnSuccessful. {tValue}");
                        log.Information($"Send Message UnSuccessful.");
                    }
                    else
                    {
                        log.Information($"Send Message Successful.");
                    }
                }
                else
                {
                    using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                    {
                        error.Warning(JsonConvert.SerializeObject(recipientModel.msgpurpose));
                        error.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    }
                    log.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                }

            }
            catch (Exception e)
            {
                using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                {
                    error.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                }
                log.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            log.Information($"END PROCEDURE NAME ==============>  eadaptor_to_soapenvelop_contenttype");
            GC.Collect();
            return retVal;
        }

        /// <summary>
        /// Builds the same envelope as the content-type variant, but the token Id and password are
        /// fixed in the template. Only server_id, RecipientId, the tracking id and the payload
        /// vary, and the content type is application/xml.
        /// </summary>
        public static ValueTuple<bool, string> eadaptor_to_soapenvelop(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  eadaptor_to_soapenvelop");
            try
            {
                if (recipientModel.sends.Count >= 1)
                {
                    string fileName = Path.GetFileName(outboundXmlFile);
                    string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                    log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                    log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                    log.Information($"Type                          : {recipientModel.sends[0].type}");
                    log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                    log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                    log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                    log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");

                    var trackingId = fileName.ExtractGuidFromFilename();
                    var base64String = Crypt.CompressFileToBase64(outboundXmlFile);
                    // Placeholders {0} to {6} are filled with: tracking id, created, expires,
                    // username from server_id, ClientID, TrackingID and payload.
                    var messageBody = string.Format(@"
                                        <s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:u=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"">
                                            <s:Header>
                                                <h:SendStreamRequestTrackingID xmlns:h=""http://CargoWise.com/eHub/2010/06"">{0}</h:SendStreamRequestTrackingID>
                                                <o:Security s:mustUnderstand=""1"" xmlns:o=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"">
                                                    <u:Timestamp u:Id=""_0"">
                                                        <u:Created>{1}</u:Created>
                                                        <u:Expires>{2}</u:Expires>
                                                    </u:Timestamp>
                                                    <o:UsernameToken u:Id=""uuid-d9106cf1-4671-481d-96a2-4a66f7529518-175"">
                                                        <o:Username>{3}</o:Username>
                                                        <o:Password Type=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText"">EADAPTER_PASSWORD_PLACEHOLDER</o:Password>
                                                    </o:UsernameToken>
                                                </o:Security>
                                            </s:Header>
                                            <s:Body>
                                                <SendStreamRequest xmlns=""http://CargoWise.com/eHub/2010/06"">
                                                    <Payload>
                                                        <Message ApplicationCode=""UDM"" ClientID=""{4}"" TrackingID=""{5}"" SchemaName=""http://www.cargowise.com/Schemas/Universal"" SchemaType = ""Xml"">
                                                        {6}</Message>
                                                    </Payload>
                                                </SendStreamRequest>
                                            </s:Body>
                                        </s:Envelope>", trackingId, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture), DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture),
                                                        recipientModel.sends[0].server_id, recipientModel.msgpurpose.RecipientId,
                                                        trackingId, base64String);

                    var tValue = Helper.PostAsyncSoapData(messageBody,
                        new Uri(recipientModel.sends[0].uri), "", "",
                        log, $"POST: Initiate Posting Data {recipientModel.msgpurpose.RecipientId}. ({recipientModel.sends[0].uri})",
                        "application/xml", "",
                        "http://CargoWise.com/eHub/2010/06/eAdapterStreamedService/SendStream").GetAwaiter().GetResult();
                    log.Information($"{tValue.Item1} {tValue.Item2}");

                    if (tValue.Item1.ToLower().Contains("bad request") || String.IsNullOrWhiteSpace(tValue.Item1) || !String.IsNullOrEmpty(tValue.Item2))
                    {
                        retVal = new ValueTuple<bool, string>(false, $"Send Message UnSuccessful. {tValue}");
                        log.Information($"Send Message UnSuccessful.");
                    }
                    else
                    {
                        log.Information($"Send Message Successful.");
                    }
                }
                else
                {
                    using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                    {
                        error.Warning(JsonConvert.SerializeObject(recipientModel.msgpurpose));
                        error.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    }
                    log.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                }

            }
            catch (Exception e)
            {
                using (Logger error = new LoggerConfiguration().WriteTo.File(@GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                {
                    error.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                }
                log.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            log.Information($"END PROCEDURE NAME ==============>  eadaptor_to_soapenvelop");
            GC.Collect();
            return retVal;
        }

        /// <summary>
        /// Builds and posts the same request as eadaptor_to_soapenvelop, and its start and end log
        /// lines carry that method's name.
        /// </summary>
        public static ValueTuple<bool, string> eadaptor_to_soapenvelop_header(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  eadaptor_to_soapenvelop");
            try
            {
                if (recipientModel.sends.Count >= 1)
                {
                    string fileName = Path.GetFileName(outboundXmlFile);
                    string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                    log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                    log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                    log.Information($"Type                          : {recipientModel.sends[0].type}");
                    log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                    log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                    log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                    log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");

                    var trackingId = fileName.ExtractGuidFromFilename();
                    var base64String = Crypt.CompressFileToBase64(outboundXmlFile);
                    var messageBody = string.Format(@"
                                        <s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:u=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"">
                                            <s:Header>
                                                <h:SendStreamRequestTrackingID xmlns:h=""http://CargoWise.com/eHub/2010/06"">{0}</h:SendStreamRequestTrackingID>
                                                <o:Security s:mustUnderstand=""1"" xmlns:o=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"">
                                                    <u:Timestamp u:Id=""_0"">
                                                        <u:Created>{1}</u:Created>
                                                        <u:Expires>{2}</u:Expires>
                                                    </u:Timestamp>
                                                    <o:UsernameToken u:Id=""uuid-d9106cf1-4671-481d-96a2-4a66f7529518-175"">
                                                        <o:Username>{3}</o:Username>
                                                        <o:Password Type=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText"">EADAPTER_PASSWORD_PLACEHOLDER</o:Password>
                                                    </o:UsernameToken>
                                                </o:Security>
                                            </s:Header>
                                            <s:Body>
                                                <SendStreamRequest xmlns=""http://CargoWise.com/eHub/2010/06"">
                                                    <Payload>
                                                        <Message ApplicationCode=""UDM"" ClientID=""{4}"" TrackingID=""{5}"" SchemaName=""http://www.cargowise.com/Schemas/Universal"" SchemaType = ""Xml"">
                                                        {6}</Message>
                                                    </Payload>
                                                </SendStreamRequest>
                                            </s:Body>
                                        </s:Envelope>", trackingId, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture), DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture),
                                                        recipientModel.sends[0].server_id, recipientModel.msgpurpose.RecipientId,
                                                        trackingId, base64String);

                    var tValue = Helper.PostAsyncSoapData(messageBody,
                        new Uri(recipientModel.sends[0].uri), "", "",
                        log, $"POST: Initiate Posting Data {recipientModel.msgpurpose.RecipientId}. ({recipientModel.sends[0].uri})",
                        "application/xml", "",
                        "http://CargoWise.com/eHub/2010/06/eAdapterStreamedService/SendStream").GetAwaiter().GetResult();
                    log.Information($"{tValue.Item1} {tValue.Item2}");

                    if (tValue.Item1.ToLower().Contains("bad request") || String.IsNullOrWhiteSpace(tValue.Item1) || !String.IsNullOrEmpty(tValue.Item2))
                    {
                        retVal = new ValueTuple<bool, string>(false, $"Send Message UnSuccessful. {tValue}");
                        log.Information($"Send Message UnSuccessful.");
                    }
                    else
                    {
                        log.Information($"Send Message Successful.");
                    }
                }
                else
                {
                    using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                    {
                        error.Warning(JsonConvert.SerializeObject(recipientModel.msgpurpose));
                        error.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    }
                    log.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                }

            }
            catch (Exception e)
            {
                using (Logger error = new LoggerConfiguration().WriteTo.File(@GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                {
                    error.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                }
                log.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            log.Information($"END PROCEDURE NAME ==============>  eadaptor_to_soapenvelop");
            GC.Collect();
            return retVal;
        }

        public static ValueTuple<bool, string> eadapter_to_dorratec(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Deserializes and delegates to the token-based post below.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return eadapter_to_dorratec(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Obtains an access token, then posts the raw file to sends[0].uri with it. The token
        /// request uses client_id, scope, client_secret and grant_type from a JSON settings file
        /// named after the recipient, and goes to that file's uri. A response without access_token
        /// yields false with the token request's error text.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_dorratec(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  eadapter_to_dorratec");
            try
            {
                if (recipientModel.sends.Any())
                {
                    string fileName = Path.GetFileName(outboundXmlFile);
                    string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                    log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                    log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                    log.Information($"Type                          : {recipientModel.sends[0].type}");
                    log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                    log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                    log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                    log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");

                    // The settings path is AppPath + "/oAuthSettings/" + RecipientId + ".bin"; a
                    // missing file throws into the catch. Despite the extension, the content is
                    // parsed as JSON.
                    var authSetttingspath = GlobalVariables.AppPath + "/oAuthSettings/" + recipientModel.msgpurpose.RecipientId + ".bin";
                    log.Information($"Get the Authentication Key : " + authSetttingspath);
                    var keysetting = File.ReadAllText(authSetttingspath);
                    var model = JsonConvert.DeserializeObject<DORRATEC_oAuth>(keysetting);
                    //Get Auth Key
                    var Vals = new List<KeyValuePair<string, string>>();
                    Vals.Add(new KeyValuePair<string, string>("client_id", model.client_id));
                    Vals.Add(new KeyValuePair<string, string>("scope", model.scope));
                    Vals.Add(new KeyValuePair<string, string>("client_secret", model.client_secret));
                    Vals.Add(new KeyValuePair<string, string>("grant_type", model.grant_type));
                    // Goes out through the PostAsyncData overload that takes the key/value list.
                    // Its first element must be JSON holding access_token, or deserialization
                    // fails into the catch.
                    var authResult = Helper.PostAsyncData(Vals, model.uri, recipientModel.sends[0].username, recipientModel.sends[0].password, log, "POST: Initiate Posting Data to SOAP.", "application/xml", "").GetAwaiter().GetResult();
                    var result = JsonConvert.DeserializeObject<DORRATEC_oAuth_response_model>(authResult.Item1);
                    if(result.access_token != null)
                    {
                        var messageBody = File.ReadAllText(outboundXmlFile);
                        // The token is passed as the helper's final argument, and the file text is
                        // sent unchanged.
                        var tValue = Helper.PostAsyncData(messageBody, recipientModel.sends[0].uri, recipientModel.sends[0].username, recipientModel.sends[0].password, log, "POST: Initiate Posting Data to SOAP.", "application/xml", result.access_token).GetAwaiter().GetResult();
                        log.Information($"RESPONSE:{tValue}");
                        // The same response test as the other posts; only the second element is
                        // reported on failure.
                        if (tValue.Item1.ToLower().Contains("bad request") || String.IsNullOrWhiteSpace(tValue.Item1) || !String.IsNullOrEmpty(tValue.Item2))
                        {
                            retVal = new ValueTuple<bool, string>(false, $"Send Message UnSuccessful. {tValue.Item2}");
                            log.Information($"Send Message UnSuccessful.");
                        }
                        else
                        {
                            log.Information($"Send Message Successful.");
                        }
                    }
                    else
                        retVal = new ValueTuple<bool, string>(false, $"Send Message UnSuccessful. No access token. {authResult.Item2}");
                }
                else
                {
                    using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                    {
                        error.Warning(JsonConvert.SerializeObject(recipientModel.msgpurpose));
                        error.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    }
                    log.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    // Only this no-endpoint branch also stores the warning in the shared
                    // GlobalVariables.msgerror.
                    GlobalVariables.msgerror = recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ";
                    retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                }

            }
            catch (Exception e)
            {
                using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                {
                    error.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                }
                log.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            log.Information($"END PROCEDURE NAME ==============>  eadapter_to_dorratec");
            GC.Collect();
            return retVal;
        }
    }
}
