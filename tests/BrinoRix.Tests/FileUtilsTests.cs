/*
 * Checks FileUtils' read and write results on a file in a fresh TempFolder: reading before the
 * file exists reports FILE_NOT_FOUND, and written text reads back unchanged with SUCCESS.
 */
using BrinoRix.Utilities;
using Xunit;

namespace BrinoRix.Tests
{
    public class FileUtilsTests
    {
        [Fact]
        public void WrittenTextIsReadBackAndAMissingFileIsReported()
        {
            using (TempFolder folder = new TempFolder())
            {
                string path = folder.File("protocol.txt");

                Assert.Equal(FileActionState.FILE_NOT_FOUND, FileUtils.ReadAllText(path).Item2);
                Assert.Equal((true, FileActionState.SUCCESS), FileUtils.WriteAllText(path, "Step 1"));
                Assert.Equal(("Step 1", FileActionState.SUCCESS), FileUtils.ReadAllText(path));
            }
        }
    }
}
