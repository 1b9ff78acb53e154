/*
 * Each test starts SyncProcess's ExportKML run, waits for the message its ChangeExportKml event
 * reports, then stops it and checks the outcome. Messages pass from the event handler to the test
 * through a blocking queue, and every wait is capped at 30 s so a run that never reports fails the
 * test instead of hanging it. One test checks the written KML file's placemarks and that the
 * uploaded copy matches it. Another checks start and stop's refusals. The last points the FTP
 * address at a closed port and checks that the upload error is the reported message.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml;

using MelvaVik.Properties;
using Xunit;

namespace MelvaVik.Tests
{
    /// <summary>
    /// The export as the main window drives it: SyncProcess and its ChangeExportKml event, against
    /// the stand-ins that stubs/with-stand-ins starts (FTP_FOLDER is the FTP server's folder).
    /// Each run is awaited before stop, so the thread ends within stop's wait.
    /// </summary>
    public class SyncProcessTests
    {
        private readonly SyncProcess syncprocess = new SyncProcess();
        /// <summary>
        /// The handler adds each reported message here and NextMessage takes them, so the test can
        /// block until a run has finished; xUnit builds a new instance per test, so the queue
        /// starts empty.
        /// </summary>
        private readonly BlockingCollection<string> messages = new BlockingCollection<string>();

        public SyncProcessTests()
        {
            // Settings.Default must be filled before the handler is attached or any test reads
            // SOURCE_FILE, FTP or login settings.
            ProgramSettings.Load();
            syncprocess.ChangeExportKml += delegate(object sender, CustomEventArgs ca)
            {
                messages.Add(ca.Message());
            };
        }

        private string NextMessage()
        {
            string message;
            // TryTake waits up to 30000 ms; on timeout it returns false and the assertion fails
            // with that text.
            Assert.True(messages.TryTake(out message, 30000), "no run was reported within 30 s");
            return message;
        }

        [Fact]
        public void ExportWritesEachUnitsLatestPositionAndUploadsItAsGprsKml()
        {
            string uploaded = Path.Combine(Environment.GetEnvironmentVariable("FTP_FOLDER"), "gprs.kml");
            // Both files are deleted first so the checks below can only pass on files written and
            // uploaded by this run.
            File.Delete(Settings.Default.SOURCE_FILE);
            File.Delete(uploaded);

            Assert.True(syncprocess.start(SyncProcess.Process.ExportKML, 5));
            string message = NextMessage();
            Assert.True(syncprocess.stop(SyncProcess.Process.ExportKML));

            DateTime stamp;
            // A successful run reports a time stamp that parses as a date, whereas the failing
            // upload in the last test reports error text instead.
            Assert.True(DateTime.TryParse(message, out stamp), message);

            // Unit 1002's latest time has two rows: the one with the larger id is exported.
            string[][] expected = {
                new[] { "1001", "ff00ff00", "-8.5987,41.1511,0.0", "2026-12-01 10:01:00", "60", "80", "9" },
                new[] { "1002", "ff0000ff", "-9.1401,38.7231,0.0", "2026-12-01 10:02:00", "0", "170", "5" },
                new[] { "1003", "ff00ff00", "-46.6333,-23.5505,0.0", "2026-12-01 10:03:00", "30", "270", "10" }
            };
            XmlDocument kml = new XmlDocument();
            kml.Load(Settings.Default.SOURCE_FILE);
            XmlNamespaceManager ns = new XmlNamespaceManager(kml.NameTable);
            ns.AddNamespace("k", "http://earth.google.com/kml/2.0");
            XmlNodeList placemarks = kml.SelectNodes("/k:kml/k:Folder/k:Placemark", ns);

            Assert.Equal(expected.Length, placemarks.Count);
            for (int i = 0; i < expected.Length; i++)
            {
                XmlNode placemark = placemarks[i];
                string description = placemark.SelectSingleNode("k:description", ns).InnerText;
                Assert.Equal(expected[i][0], placemark.SelectSingleNode("k:name", ns).InnerText);
                Assert.Equal(expected[i][1], placemark.SelectSingleNode("k:Style/k:IconStyle/k:color", ns).InnerText);
                Assert.Equal(expected[i][2], placemark.SelectSingleNode("k:Point/k:coordinates", ns).InnerText);
                Assert.Contains("<b>Participante</b>: " + expected[i][0] + "<br/>", description);
                // The expected date goes through DateTime's default ToString in the current
                // culture, so "2026-12-01 10:01:00" is compared in the machine's own format, not
                // as written here.
                Assert.Contains("<b>Data</b>: " + DateTime.Parse(expected[i][3]) + " <br/>", description);
                Assert.Contains("<b>Velocidade</b>: " + expected[i][4] + " Km/h<br/>", description);
                Assert.Contains("<b>Rumo</b>: " + expected[i][5] + "<br/>", description);
                Assert.Contains("<b>Satélites</b>: " + expected[i][6] + "<br/>", description);
            }

            // The upload is checked byte for byte against the local file.
            Assert.Equal(File.ReadAllBytes(Settings.Default.SOURCE_FILE), File.ReadAllBytes(uploaded));
        }

        [Fact]
        public void StartIsRefusedWhileRunningAndStopWhileNothingRuns()
        {
            // Nothing has been started on this fresh instance, so stop must refuse.
            Assert.False(syncprocess.stop(SyncProcess.Process.ExportKML));

            Assert.True(syncprocess.start(SyncProcess.Process.ExportKML, 5));
            // A second start of the same process while one runs must be refused.
            Assert.False(syncprocess.start(SyncProcess.Process.ExportKML, 5));
            NextMessage();
            Assert.True(syncprocess.stop(SyncProcess.Process.ExportKML));
            // After a successful stop, stopping again is refused.
            Assert.False(syncprocess.stop(SyncProcess.Process.ExportKML));

            // Stopped while it sleeps longer than stop's wait, then started again: only the new
            // thread runs, so nothing is reported before its own sleep ends.
            Assert.True(syncprocess.start(SyncProcess.Process.ExportKML, 10));
            NextMessage();
            Assert.True(syncprocess.stop(SyncProcess.Process.ExportKML));
            Assert.True(syncprocess.start(SyncProcess.Process.ExportKML, 10));
            NextMessage();
            string message;
            Assert.False(messages.TryTake(out message, 8000), "another run reported " + message);
            Assert.True(syncprocess.stop(SyncProcess.Process.ExportKML));
        }

        [Fact]
        public void UnreachableFtpServerIsReportedAndTheKmlFileIsStillWritten()
        {
            string address = Settings.Default.Endereco_FTP;
            // Nothing listens on port 1, so the upload fails while the database read and KML
            // writing still happen; finally restores the address, because Settings.Default
            // outlives this test.
            Settings.Default.Endereco_FTP = "ftp://localhost:1/";
            try
            {
                File.Delete(Settings.Default.SOURCE_FILE);

                Assert.True(syncprocess.start(SyncProcess.Process.ExportKML, 5));
                string message = NextMessage();
                Assert.True(syncprocess.stop(SyncProcess.Process.ExportKML));

                Assert.True(File.Exists(Settings.Default.SOURCE_FILE));
                string ftpError;
                // The same failing upload is made directly to obtain the error text that
                // uploadFileToFtp produces for this address, which must equal the reported
                // message.
                Assert.False(new ExportKML().uploadFileToFtp(Settings.Default.Username_ftp, Settings.Default.Password_ftp,
                    "ftp://localhost:1/gprs.kml", Settings.Default.SOURCE_FILE, out ftpError));
                Assert.Equal(ftpError, message);
            }
            finally
            {
                Settings.Default.Endereco_FTP = address;
            }
        }
    }
}
