/*
 * Runs the shipment and transaction export procedures end to end against a local HTTP endpoint and
 * the configured output folders. It then checks the posted bodies, the written files and the
 * returned pair. A fixed universal shipment is fed either wrapped in an interchange or bare.
 * Recipient builds the send model, and its import flag decides whether export_to_cargowise posts
 * to the endpoint or writes a converted file. On import, the key comes from the answer and feeds
 * one DIM event per attached document. Further tests cover renaming backups by their references
 * and reading company codes through XMLHelper.
 */
using Library.Helpers;
using System.IO;
using System.Linq;
using Xunit;

namespace Library.Tests
{
    public class CargoWiseTests : TestBase
    {
        /// <summary>
        /// The leading space lets the attribute be spliced straight after an element name. Posted
        /// bodies are later expected to start with the bare element name, so the procedures send
        /// them without it.
        /// </summary>
        private const string Namespace = " xmlns=\"http://www.cargowise.com/Schemas/Universal/2011/11\"";
        /// <summary>
        /// The Company, EnterpriseID and ServerID values here are stale (OLD, OLDE, OLDS), so
        /// assertions can show that the recipient's COMP, ENT and SRV replace them. The
        /// AddressOverride of True and the one attached document feed the override and DIM checks,
        /// and the source key S001 names the converted file.
        /// </summary>
        private const string Shipment = "<UniversalShipment" + Namespace + "><Shipment><DataContext>"
            + "<DataSourceCollection><DataSource><Type>ForwardingShipment</Type><Key>S001</Key></DataSource></DataSourceCollection>"
            + "<Company><Code>OLD</Code></Company><EnterpriseID>OLDE</EnterpriseID><ServerID>OLDS</ServerID></DataContext>"
            + "<OrganizationAddressCollection><OrganizationAddress><AddressOverride>True</AddressOverride><AddressType>ConsigneeDocumentaryAddress</AddressType></OrganizationAddress></OrganizationAddressCollection>"
            + "<AttachedDocumentCollection><AttachedDocument><FileName>invoice.pdf</FileName><ImageData>QUJD</ImageData><Type><Code>INV</Code></Type><IsPublished>true</IsPublished><SaveDateUTC>2024-01-02T03:04:05</SaveDateUTC></AttachedDocument></AttachedDocumentCollection>"
            + "</Shipment></UniversalShipment>";
        /// <summary>
        /// The DataSource key S00099 differs from the shipment's S001, so a DIM event that targets
        /// S00099 proves the key was taken from this answer and not from the input.
        /// </summary>
        private const string Answer = "<UniversalResponse" + Namespace + "><Status>PRS</Status><Data><UniversalEvent><Event><DataContext><DataSourceCollection>"
            + "<DataSource><Type>ForwardingShipment</Type><Key>S00099</Key></DataSource></DataSourceCollection></DataContext></Event></UniversalEvent></Data></UniversalResponse>";

        /// <summary>
        /// Wraps a body in a namespaced interchange with a header, which is the envelope most tests
        /// feed in; other tests pass the shipment bare.
        /// </summary>
        private static string Interchange(string body) => "<UniversalInterchange" + Namespace + "><Header><SenderID>S</SenderID></Header><Body>" + body + "</Body></UniversalInterchange>";

        /// <summary>
        /// Flips the import flag by text replacement, which works only while Model writes the
        /// property exactly as "isImport":false. If that text is absent, Replace changes nothing
        /// and the send stays an export.
        /// </summary>
        private string Recipient(string uri, bool isImport)
        {
            return Model(new tblSend { uri = uri, username = "user", password = "secret", company_code = "COMP", enterprise_id = "ENT", server_id = "SRV" })
                .Replace("\"isImport\":false", "\"isImport\":" + isImport.ToString().ToLower());
        }

        [Fact]
        public void ImportPostsTheShipmentThenOneDimEventPerDocument()
        {
            // The shipment post, recognised by its bare root element, gets Answer; every other
            // post (the DIM events) gets <Accepted/>.
            using var cargowise = new Endpoint(r => (200, r.Body.Contains("<UniversalShipment>") ? Answer : "<Accepted/>"));
            string file = Incoming(Interchange(Shipment));

            var result = Procedures.export_to_cargowise(file, Log, Recipient(cargowise.Url, true));

            // Item2 carries the procedure's message, which is shown if Item1 is false.
            Assert.True(result.Item1, result.Item2);
            // One shipment post plus one DIM event for the single attached document.
            Assert.Equal(2, cargowise.Requests.Count);
            string shipment = cargowise.Requests[0].Body;
            Assert.StartsWith("<UniversalShipment>", shipment);
            Assert.Contains("<Company><Code>COMP</Code></Company><EnterpriseID>ENT</EnterpriseID><ServerID>SRV</ServerID>", shipment);
            // The input's AddressOverride of True is sent as False.
            Assert.Contains("<AddressOverride>False</AddressOverride>", shipment);
            string dim = cargowise.Requests[1].Body;
            // The event targets the key from the answer, S00099, not the input's S001.
            Assert.Contains("<DataTarget><Type>ForwardingShipment</Type><Key>S00099</Key></DataTarget>", dim);
            Assert.Contains("<EventType>DIM</EventType>", dim);
            // The document's name, data and type code are carried over into the event in this
            // order.
            Assert.Contains("<FileName>invoice.pdf</FileName><ImageData>QUJD</ImageData><Type><Code>INV</Code></Type>", dim);
            // Each response body is appended to the response file in posting order: the answer
            // first, then the event's acceptance.
            Assert.Equal(Answer + "<Accepted/>", File.ReadAllText(Path.Combine(IntegrationConsoles.globalVariables.CWResponseFolder, "file.xml")));
            // The input is copied unchanged to the success folder under its own name.
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(Path.Combine(IntegrationConsoles.globalVariables.SuccessFolder, "file.xml")));
        }

        [Fact]
        public void ImportWithoutAKeyInTheAnswerSendsNoDimEvent()
        {
            // An ERR answer carries no DataSource key, so no DIM event can be addressed.
            using var cargowise = new Endpoint(r => (200, "<UniversalResponse><Status>ERR</Status></UniversalResponse>"));
            string file = Incoming(Shipment);

            var result = Procedures.export_to_cargowise(file, Log, Recipient(cargowise.Url, true));

            Assert.True(result.Item1, result.Item2);
            // Only the shipment post is made, even though the shipment has a document, and the
            // call still succeeds.
            Assert.Single(cargowise.Requests);
        }

        [Fact]
        public void ExportWritesTheConvertedShipmentUnderItsTypeAndKey()
        {
            string file = Incoming(Interchange(Shipment));

            var first = Procedures.export_to_cargowise(file, Log, Recipient("http://unused", false));
            // Exporting the same file a second time makes its output collide with the first file's
            // name.
            var second = Procedures.export_to_cargowise(file, Log, Recipient("http://unused", false));

            Assert.True(first.Item1, first.Item2);
            Assert.True(second.Item1, second.Item2);
            string folder = IntegrationConsoles.globalVariables.ConvertedFolder;
            // The converted file is named from the source Type and Key joined by a space.
            string converted = File.ReadAllText(Path.Combine(folder, "ForwardingShipment S001.xml"));
            // A clash appends _1 before the extension rather than overwriting the first file.
            Assert.True(File.Exists(Path.Combine(folder, "ForwardingShipment S001_1.xml")));
            // The DataSourceCollection gives way to a DataTarget that carries only the type,
            // followed by the recipient's codes.
            Assert.Contains("<DataContext><DataTargetCollection><DataTarget><Type>ForwardingShipment</Type></DataTarget></DataTargetCollection><Company><Code>COMP</Code></Company><EnterpriseID>ENT</EnterpriseID><ServerID>SRV</ServerID></DataContext>", converted);
            // A fixed import broker address is added to the converted shipment.
            Assert.Contains("<OrganizationAddress><AddressType>ImportBroker</AddressType><OrganizationCode>ZALNOVIA</OrganizationCode></OrganizationAddress>", converted);
            // The source key survives in a customized field whose key is Original_ followed by the
            // type.
            Assert.Contains("<CustomizedField><DataType>String</DataType><Key>Original_ForwardingShipment</Key><Value>S001</Value></CustomizedField>", converted);
            // Attached documents are dropped from the converted shipment.
            Assert.DoesNotContain("invoice.pdf", converted);
        }

        [Fact]
        public void ExportWritesTheConvertedTransactionWithItsReference()
        {
            string file = Incoming("<UniversalTransaction" + Namespace + "><TransactionInfo><DataContext>"
                + "<DataSourceCollection><DataSource><Type>AccountsReceivableInvoice</Type><Key>AR001</Key></DataSource></DataSourceCollection>"
                + "<Company><Code>OLD</Code></Company><EnterpriseID>OLDE</EnterpriseID><ServerID>OLDS</ServerID></DataContext>"
                + "<Description>x</Description></TransactionInfo></UniversalTransaction>");

            var result = Procedures.export_to_cargowise(file, Log, Recipient("http://unused", false));

            Assert.True(result.Item1, result.Item2);
            // Transactions are named the same way: type, a space, then key.
            string converted = File.ReadAllText(Path.Combine(IntegrationConsoles.globalVariables.ConvertedFolder, "AccountsReceivableInvoice AR001.xml"));
            Assert.StartsWith("<UniversalTransaction><TransactionInfo>", converted);
            Assert.Contains("<Company><Code>COMP</Code></Company><EnterpriseID>ENT</EnterpriseID><ServerID>SRV</ServerID>", converted);
            // The description is replaced by a reference built as
            // key-EnterpriseID-Company-ServerID from the input's original values: AR001, OLDE,
            // OLD, OLDS.
            Assert.Contains("<Description>CCRef: AR001-OLDE-OLD-OLDS</Description>", converted);
        }

        [Fact]
        public void ExportOriginalPostsTheMappedShipment()
        {
            using var cargowise = new Endpoint(r => (200, "<Accepted/>"));
            string file = Incoming(Shipment);

            // Posting happens here even though the import flag is false.
            var result = Procedures.export_to_cargowise_original(file, Log, Recipient(cargowise.Url, false));

            Assert.True(result.Item1, result.Item2);
            string posted = cargowise.Requests.Single().Body;
            // This is the same DataTarget mapping the converted file gets, posted instead of
            // written.
            Assert.Contains("<DataTarget><Type>ForwardingShipment</Type></DataTarget></DataTargetCollection><Company><Code>COMP</Code></Company>", posted);
            Assert.Contains("<Key>Original_ForwardingShipment</Key><Value>S001</Value>", posted);
        }

        [Fact]
        public void ExportOriginalNotesANoMatchAnswerWithoutAKey()
        {
            // A no-match ERR answer that names the key only in its processing log.
            using var cargowise = new Endpoint(r => (200, "<UniversalResponse><Status>ERR</Status><ProcessingLog>AR001 - No match</ProcessingLog></UniversalResponse>"));
            string file = Incoming("<UniversalTransaction" + Namespace + "><TransactionInfo><DataContext>"
                + "<DataSourceCollection><DataSource><Type>AccountsReceivableInvoice</Type><Key>AR001</Key></DataSource></DataSourceCollection>"
                + "<Company><Code>OLD</Code></Company><EnterpriseID>OLDE</EnterpriseID><ServerID>OLDS</ServerID></DataContext>"
                + "<Description>x</Description></TransactionInfo></UniversalTransaction>");

            var result = Procedures.export_to_cargowise_original(file, Log, Recipient(cargowise.Url, false));

            Assert.True(result.Item1, result.Item2);
            // A no-match answer triggers a second post after the first.
            Assert.Equal(2, cargowise.Requests.Count);
            // The follow-up post is described as Unmatched Data.
            Assert.Contains("<Description>Unmatched Data</Description>", cargowise.Requests[1].Body);
        }

        [Fact]
        public void ExportGivesEachSubShipmentWithoutCustomizedFieldsItsOriginalFields()
        {
            using var cargowise = new Endpoint(r => (200, "<Accepted/>"));
            // A consol with two sub-shipments, neither of which has a CustomizedFieldCollection.
            string file = Incoming("<UniversalShipment" + Namespace + "><Shipment><DataContext><DataSourceCollection>"
                + "<DataSource><Type>ForwardingConsol</Type><Key>C001</Key></DataSource><DataSource><Type>ForwardingShipment</Type><Key>S001</Key></DataSource></DataSourceCollection></DataContext>"
                + "<SubShipmentCollection><SubShipment><DataContext><DataSourceCollection><DataSource><Type>ForwardingShipment</Type><Key>S001</Key></DataSource></DataSourceCollection></DataContext>"
                + "<WayBillNumber>HB1</WayBillNumber></SubShipment><SubShipment><DataContext><DataSourceCollection><DataSource><Type>ForwardingShipment</Type><Key>S001</Key></DataSource></DataSourceCollection></DataContext>"
                + "<WayBillNumber>HB2</WayBillNumber></SubShipment></SubShipmentCollection></Shipment></UniversalShipment>");
            // Expected tail of each sub-shipment: a customized field holding its own source key,
            // placed after WayBillNumber.
            const string subShipment = "<WayBillNumber>HB1</WayBillNumber><CustomizedFieldCollection><CustomizedField><DataType>String</DataType><Key>Original_ForwardingShipment</Key><Value>S001</Value></CustomizedField></CustomizedFieldCollection></SubShipment>";

            var export = Procedures.export_to_cargowise(file, Log, Recipient("http://unused", false));
            var original = Procedures.export_to_cargowise_original(file, Log, Recipient(cargowise.Url, false));

            Assert.True(export.Item1, export.Item2);
            Assert.True(original.Item1, original.Item2);
            // Both the file written by the export and the body posted by the original export are
            // checked.
            foreach (string posted in new[] { File.ReadAllText(Path.Combine(IntegrationConsoles.globalVariables.ConvertedFolder, "ForwardingShipment S001.xml")), cargowise.Requests.Single().Body })
            {
                Assert.Contains(subShipment, posted);
                // The HB2 sub-shipment gets its own copy of the field, not just the first one.
                Assert.Contains(subShipment.Replace("HB1", "HB2"), posted);
            }
        }

        [Fact]
        public void ExportRefusesAFileThatIsNotXml()
        {
            string file = Incoming("not xml");

            // Both procedures answer non-XML input with the same fixed pair of false and a
            // message.
            Assert.Equal((false, "Send Message UnSuccessful. Invalid XML Format."), Procedures.export_to_cargowise(file, Log, Recipient("http://unused", true)));
            Assert.Equal((false, "Send Message UnSuccessful. Invalid XML Format."), Procedures.export_to_cargowise_original(file, Log, Recipient("http://unused", false)));
        }

        [Fact]
        public void BackupRenamesByReferencesAndMovesTheOriginal()
        {
            string renamed = Path.Combine(Work, "renamed"), backup = Path.Combine(Work, "backup");
            // Sends are taken in order: the second send's uri is the rename folder and the third's
            // is the backup folder.
            string model = Model(new tblSend(), new tblSend { uri = renamed }, new tblSend { uri = backup });
            // Inserts a forwarding agent reference so that the shipment's name can carry it.
            string shipment = Interchange(Shipment.Replace("</DataContext>", "</DataContext><CarrierDocumentsOverride><AWBHeader><ForwardingAgentReference>FA-1</ForwardingAgentReference></AWBHeader></CarrierDocumentsOverride>"));
            string transaction = Interchange("<UniversalTransaction><TransactionInfo><DataContext><DataSourceCollection><DataSource><Type>AccountsReceivableInvoice</Type><Key>AR-001</Key></DataSource></DataSourceCollection></DataContext>"
                + "<Job><Key>J1</Key></Job><ShipmentCollection><Shipment><OwnerRef>OWN1</OwnerRef><JobCosting><ChargeLineCollection><ChargeLine><CostInvoiceDate>2024-03-05T10:20:00</CostInvoiceDate></ChargeLine></ChargeLineCollection></JobCosting></Shipment></ShipmentCollection></TransactionInfo></UniversalTransaction>");
            string batch = Interchange("<UniversalTransactionBatch><TransactionBatch><DataContext><DataSourceCollection><DataSource><Type>Batch</Type><Key>B1</Key></DataSource></DataSourceCollection></DataContext>"
                + "<TransactionCollection><Transaction><PostDate>2024-12-31T00:00:00</PostDate></Transaction></TransactionCollection></TransactionBatch></UniversalTransactionBatch>");

            var results = new[]
            {
                Procedures.backup_filerename(Incoming(shipment, "a.xml"), Log, model),
                Procedures.backup_filerename(Incoming(shipment, "b.xml"), Log, model),
                Procedures.backup_filerename(Incoming(transaction, "c.xml"), Log, model),
                Procedures.backup_filerename(Incoming(transaction, "c2.xml"), Log, model),
                Procedures.backup_filerename(Incoming(transaction, "c3.xml"), Log, model),
                Procedures.backup_filerename(Incoming(batch, "d.xml"), Log, model),
            };

            // Success is signalled by two empty strings, unlike the bool and message pair of the
            // export procedures.
            Assert.All(results, r => Assert.Equal((string.Empty, string.Empty), r));
            // FA-1 appears as FA1, with its hyphen removed, in both the BL and OwnerRef parts of
            // the name, and the content is copied unchanged.
            Assert.Equal(shipment, File.ReadAllText(Path.Combine(renamed, "CompliantRef_ForwardingShipmentS001_BL_FA1_OwnerRef_FA1.xml")));
            // The second shipment with the same references gets a name ending in _1.
            Assert.Single(Directory.GetFiles(renamed, "CompliantRef_ForwardingShipmentS001_BL_FA1_OwnerRef_*_1.xml"));
            // Three identical transactions land in a job subfolder as base, _1 and _2. The key
            // loses its hyphen, the cost invoice date is written day-month-year, and the owner ref
            // and type follow.
            Assert.Equal(new[] { "", "_1", "_2" }.Select(n => "CompliantRef_AR001_05-03-2024_OwnerRef_OWN1_TransactionType__AccountsReceivableInvoice" + n + ".xml"),
                Directory.GetFiles(Path.Combine(renamed, "job")).Select(Path.GetFileName).OrderBy(n => n, System.StringComparer.Ordinal));
            Assert.Equal(transaction, File.ReadAllText(Path.Combine(renamed, "job", "CompliantRef_AR001_05-03-2024_OwnerRef_OWN1_TransactionType__AccountsReceivableInvoice.xml")));
            // The batch takes its date from PostDate and has no owner ref part.
            Assert.True(File.Exists(Path.Combine(renamed, "CompliantRef_B1_31-12-2024_TransactionType__Batch.xml")));
            // Every original is moved to the backup folder under its own name.
            Assert.Equal(new[] { "a.xml", "b.xml", "c.xml", "c2.xml", "c3.xml", "d.xml" }, Directory.GetFiles(backup).Select(Path.GetFileName).OrderBy(n => n));
            // This folder must exist for GetFiles, and it must be left empty.
            Assert.Empty(Directory.GetFiles(Path.Combine(Work, "RECIP_-_PURPOSE")));
        }

        [Fact]
        public void UniversalTransactionReadsTheCompanyCodeWithOrWithoutNamespace()
        {
            // The placeholder takes either the namespace attribute or nothing.
            string transaction = "<UniversalTransaction{0}><TransactionInfo><DataContext><Company><Code>CMP1</Code></Company></DataContext></TransactionInfo></UniversalTransaction>";

            Assert.Equal("CMP1", new XMLHelper(Interchange(string.Format(transaction, Namespace))).UniversalTransaction().companycode);
            // Replace also strips the interchange's namespace, leaving fully unqualified XML.
            Assert.Equal("CMP1", new XMLHelper(Interchange(string.Format(transaction, "")).Replace(Namespace, "")).UniversalTransaction().companycode);
            string twoSources = transaction.Replace("<DataContext>", "<DataContext><DataSourceCollection><DataSource><Type>AccountsReceivableInvoice</Type><Key>AR1</Key></DataSource><DataSource><Type>ForwardingShipment</Type><Key>S1</Key></DataSource></DataSourceCollection>");
            // Two data sources do not disturb reading the company code.
            Assert.Equal("CMP1", new XMLHelper(Interchange(string.Format(twoSources, Namespace))).UniversalTransaction().companycode);
            // A shipment yields null, whether it is wrapped or bare.
            Assert.Null(new XMLHelper(Interchange(Shipment)).UniversalTransaction());
            Assert.Null(new XMLHelper(Shipment).UniversalTransaction());
        }
    }
}
