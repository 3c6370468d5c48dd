/*
 * These tests build Transaction objects from literal XML strings and check what comes out. They
 * check the command parameters, the typed ReturnData that each command name produces, and the XML
 * that ToString writes back. Several tests parse that output a second time to show that a parse
 * followed by ToString keeps the data.
 */
using System;
using System.Linq;
using System.Xml;
using RalriNia.GatewayAgent.GatewayAgentLIB.Xml;
using RalriNia.GatewayAgent.GatewayAgentLIB.Xml.CommandParameter;
using RalriNia.GatewayAgent.GatewayAgentLIB.Xml.ReturnData;
using Xunit;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Tests
{
    public class TransactionTests
    {
        [Fact]
        public void GetDataKeepsEveryGuidAndAMalformedOneBecomesEmpty()
        {
            Guid first = Guid.NewGuid(), last = Guid.NewGuid();
            // The doubled braces in the format string emit a literal brace pair, so the last Guid
            // arrives in braced form such as {xxxxxxxx-…}. The command name is lowercase
            // "getdata".
            Transaction transaction = new Transaction(string.Format(
                "<Transaction><Command Name=\"getdata\"><Guid>{0}</Guid><Guid>not a guid</Guid><Guid>{{{1}}}</Guid></Command></Transaction>",
                first, last));

            // The expected sequence shows that the parameters stay in document order and that the
            // unparsable middle entry is kept as Guid.Empty rather than dropped.
            Assert.Equal(new[] { first, Guid.Empty, last },
                transaction.CommandParameters.Cast<GetDataCommandParameter>().Select(p => p.GuidOfObject));
        }

        [Fact]
        public void SyncReturnDataPairsEachGuidWithItsDate()
        {
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            Transaction transaction = new Transaction(string.Format(
                "<Transaction><Command Name=\"Sync\"/><ReturnData><Guid>{0}</Guid><Created>2026-01-02T03:04:05Z</Created>" +
                "<Guid>{1}</Guid><Created>2026-02-03T04:05:06Z</Created><ModuleData><Module/></ModuleData></ReturnData></Transaction>",
                first, second));

            // The ReturnData holds alternating Guid and Created elements, followed by one
            // ModuleData element.
            SyncReturnData sync = Assert.IsType<SyncReturnData>(transaction.ReturnData);
            Assert.Equal(new[] { first, second }, sync.ObjectGuids);
            // The parsed dates are converted with ToUniversalTime before comparing, so the check
            // holds whichever DateTimeKind the parser gives them.
            Assert.Equal(new[] { new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), new DateTime(2026, 2, 3, 4, 5, 6, DateTimeKind.Utc) },
                sync.ObjectDates.Select(d => d.ToUniversalTime()));
            // ModuleData is expected as the inner XML text, with XmlNode formatting the empty
            // element as "<Module />".
            Assert.Equal("<Module />", sync.ModuleData);

            XmlDocument written = new XmlDocument();
            written.LoadXml(transaction.ToString());
            // When written back, ReturnData holds only the Guid/Created pairs in their original
            // alternating order, and no ModuleData element appears.
            Assert.Equal(new[] { "Guid", "Created", "Guid", "Created" },
                written.SelectSingleNode("/Transaction/ReturnData").ChildNodes.Cast<XmlNode>().Select(n => n.Name));
            // XPath indexes from 1, so Guid[2] is the second object. It is written in braced form.
            Assert.Equal("{" + second + "}", written.SelectSingleNode("/Transaction/ReturnData/Guid[2]").InnerText);
        }

        [Fact]
        public void GetAgentVersion2ReturnDataIsRead()
        {
            Transaction transaction = new Transaction(
                "<Transaction><Command Name=\"GetAgentVersion2\"/><ReturnData><ProductName>Agent</ProductName><ProductVersion>5.2.1</ProductVersion>" +
                "<ProductModuleName>Inventory</ProductModuleName><ProductEdition>Pro</ProductEdition><ProductCode>A-1</ProductCode></ReturnData></Transaction>");

            GetAgentVersionReturnData version = Assert.IsType<GetAgentVersionReturnData>(transaction.ReturnData);
            Assert.Equal(new[] { "Agent", "Inventory", "Pro", "A-1" },
                new[] { version.ProductName, version.ProductModuleName, version.ProductEdition, version.ProductCode });
            // ProductVersion "5.2.1" is expected as a System.Version rather than as a string.
            Assert.Equal(new Version(5, 2, 1), version.ProductVersion);
        }

        [Fact]
        public void JobCommandSurvivesParseAndToString()
        {
            const string job = "<Job Name=\"Inventory\"><Step>scan</Step></Job>";
            // The Job element sits as raw XML inside Command, and PortOfProductAgent carries the
            // number 4711.
            Transaction transaction = new Transaction("<Transaction><Command Name=\"UpdateJob\">" + job + "</Command><PortOfProductAgent>4711</PortOfProductAgent></Transaction>");

            Transaction again = new Transaction(transaction.ToString());

            Assert.Equal("UpdateJob", again.Command);
            Assert.Equal(4711, again.PortOfProductAgent);
            // The Job markup must come back unchanged after a second parse and ToString.
            Assert.Contains("<Command Name=\"UpdateJob\">" + job + "</Command>", again.ToString());
        }

        [Fact]
        public void DocumentWithoutTransactionElementThrows()
        {
            // Assert.Throws requires the exact type Exception, not a subclass, and the message is
            // compared word for word.
            Exception thrown = Assert.Throws<Exception>(() => new Transaction("<Answer><Command Name=\"Sync\"/></Answer>"));
            Assert.Equal("transaction Node is Missing!", thrown.Message);
        }

        [Fact]
        public void GetDataReturnDataSplitsJobsAndReportsWhetherParsedOrRead()
        {
            XmlDocument reply = new XmlDocument();
            reply.LoadXml("<Transaction><Command Name=\"GetData\"/><ReturnData><Job Name=\"a\"/><Report Name=\"r\"/><Job Name=\"b\"/></ReturnData></Transaction>");
            GetDataReturnData read = new GetDataReturnData();
            // createObjectFromXML is given the ReturnData node itself, not the whole document.
            read.createObjectFromXML(reply.SelectSingleNode("/Transaction/ReturnData"));

            // Both the Transaction path and the direct call must give the same split.
            foreach (GetDataReturnData data in new[] { (GetDataReturnData)new Transaction(reply.OuterXml).ReturnData, read })
            {
                // true selects the Job elements and false selects the Report elements, each in
                // document order.
                Assert.Equal(new[] { "<Job Name=\"a\" />", "<Job Name=\"b\" />" }, data.GetJobsOrReportXMLStrings(true));
                Assert.Equal(new[] { "<Report Name=\"r\" />" }, data.GetJobsOrReportXMLStrings(false));
            }
        }
    }
}
