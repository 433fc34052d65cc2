/*
 * Checks that CommonListDataSource lists saved under different titles stay apart when read back,
 * and that a name of only blanks is not read back.
 */
using System.IO;
using System.Linq;
using MelviRix.WPF.Controls.Monitor;
using Xunit;

namespace MelviRix.WPF.Controls.Monitor.Tests
{
    public class CommonListDataSourceTests
    {
        [Fact]
        public void SaveKeepsEachTitlesListApartInOneFile()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // SettingDataPath is static, so the saves and reloads all go to a fresh temporary
            // folder, which finally deletes.
            CommonListDataSource.SettingDataPath = dir;
            try
            {
                var other = new CommonListDataSource("Other");
                other.dataList.Add(new CommonListDataItem { Name = "X" });
                // Saving "Other" first lets the test check that the later "TestPoint" save neither
                // overwrites its items nor takes them in.
                other.Save();

                var points = new CommonListDataSource("TestPoint");
                points.dataList.Add(new CommonListDataItem { Name = "A" });
                // This item does not come back: the reload gives only A and B.
                points.dataList.Add(new CommonListDataItem { Name = " " });
                points.dataList.Add(new CommonListDataItem { Name = "B" });
                points.Save();

                // New instances read what was saved rather than reuse the saved objects.
                Assert.Equal(new[] { "A", "B" }, new CommonListDataSource("TestPoint").dataList.Select(i => i.Name));
                Assert.Equal(new[] { "X" }, new CommonListDataSource("Other").dataList.Select(i => i.Name));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
