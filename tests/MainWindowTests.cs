using System;
using System.Windows.Forms;

using Xunit;

// The window and the export tests write the same KML file, so no two of them run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelvaVik.Tests
{
    /// <summary>
    /// The main window under Xvfb, driven by its buttons as a person would.
    /// </summary>
    public class MainWindowTests
    {
        public MainWindowTests()
        {
            ProgramSettings.Load();
        }

        private static T Find<T>(Form window, string name) where T : Control
        {
            return (T)window.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Pumps the window's messages, as Application.Run would, until the condition holds.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            DateTime limit = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < limit)
                Application.DoEvents();
            Assert.True(condition(), "the window did not change within 30 s");
        }

        [Fact]
        public void StartShowsTheTimeOfTheLastRunAndStopEnablesStartAgain()
        {
            using (melvaVik window = new melvaVik())
            {
                Button start = Find<Button>(window, "btnStartExportKml");
                Button stop = Find<Button>(window, "btnStopExportKML");
                Label status = Find<Label>(window, "lblExportKML");
                window.Show();

                Assert.Equal("KML from Rotas", Find<GroupBox>(window, "grpExport").Text);
                Assert.Equal(20, Find<NumericUpDown>(window, "nupTimeExport").Value);
                Assert.NotNull(Find<PictureBox>(window, "pictureBox1").Image);
                Assert.True(start.Enabled);
                Assert.False(stop.Enabled);

                start.PerformClick();
                WaitFor(() => !start.Enabled && stop.Enabled && status.Text != "-");
                DateTime stamp;
                Assert.True(DateTime.TryParse(status.Text, out stamp), status.Text);

                stop.PerformClick();
                WaitFor(() => start.Enabled && !stop.Enabled);
                window.Close();
            }
        }
    }
}
