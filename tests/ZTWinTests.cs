using System.IO;
using System.Linq;
using Xunit;

public class ZTWinTests
{
    [Fact]
    public void Start_builds_the_window_and_logs_each_part()
    {
        using (Machine m = new Machine())
        {
            m.Host.Start();
            Assert.Equal("ZTWin Console for ZTSvc", m.Host.Title);
            m.Host.Close();
            string log = File.ReadAllText(Path.Combine(m.Temp, "ztwin.log"));
            foreach (string part in new[] { "ImageList", "MenuStrip", "ToolBar  ", "StatusBar", "TreeView ", "ListView ", "Controls " })
                Assert.Contains(part + " OK ...", log);
        }
    }
}
