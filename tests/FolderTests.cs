/*
 * Copies one incoming file into the folder named by each send's uri, and checks that every copy
 * keeps the file's name and content.
 */
using System.IO;
using Xunit;

namespace Library.Tests
{
    public class FolderTests : TestBase
    {
        [Fact]
        public void EadapterToFolderCopiesTheFileIntoEverySendFolder()
        {
            string file = Incoming("<UniversalShipment/>");
            string first = Path.Combine(Work, "out1"), second = Path.Combine(Work, "out2");

            // Two sends give two target folders, and a copy is made for each.
            var result = Procedures.eadapter_to_folder(file, Log, Model(new tblSend { uri = first }, new tblSend { uri = second }));

            Assert.True(result.Item1, result.Item2);
            Assert.Equal("<UniversalShipment/>", File.ReadAllText(Path.Combine(first, "file.xml")));
            Assert.Equal("<UniversalShipment/>", File.ReadAllText(Path.Combine(second, "file.xml")));
        }
    }
}
