/*
 * Runs the agent end to end: each test gets a fresh temporary run folder, writes the startup and
 * site scripts into it, and starts programs under mono with that folder as the working directory.
 * It then checks the activity log and the files left behind. RunAgent holds the shared order of
 * steps: pick a free loopback port, write scripts that point at it, seed the portal and upload
 * folders, start the portal, wait until it accepts connections, then wait for the agent to exit.
 * Dispose kills any portal started by RunAgent and deletes the run folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using WebEcs;
using Xunit;

namespace MedicaidWv.Tests
{
    /* MedicaidWv.exe runs as its own mono process in a new folder, against the portal stand-in, as stubs/wvmmis/run.sh starts it */
    public class AgentTests : IDisposable
    {
        private const string ACTIVITY_FILE = @"c:\norrimex\ecs\WebEcsActivity.txt";
        /// <summary>
        /// A new GUID-named folder for each test instance, so two tests never write into the same
        /// run folder.
        /// </summary>
        private readonly string sRun = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MedicaidWv" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string sSamples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wvmmis");
        private Process pPortal;

        public void Dispose()
        {
            // Only RunAgent sets pPortal; the abort test starts no portal, so null here is normal.
            if (pPortal != null) pPortal.Kill();
            Directory.Delete(sRun, true);
        }

        private Process Start(string sProgram, string sArguments)
        {
            // Quoting keeps a program path with spaces as one argument, and the working directory
            // makes the agent's relative file names land in sRun.
            return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sProgram) + "\" " + sArguments) { WorkingDirectory = sRun, UseShellExecute = false });
        }

        private void WriteScripts(string sTransmitMode, string sPassword, int iPort)
        {
            // TransmitMode picks the kind of run, 1 in the claims tests and 4 in the remittance
            // test; the password replaces the sample's Secret#1, so passing Wrong#1 makes the
            // agent's login differ from the portal's.
            File.WriteAllText(Path.Combine(sRun, @"c:\norrimex\ecs\WebEcsStartup.ccs"), File.ReadAllText(Path.Combine(sSamples, "WebEcsStartup.ccs"))
                .Replace("<TransmitMode>1<", "<TransmitMode>" + sTransmitMode + "<").Replace("Secret#1", sPassword));
            // The sample's port 8480 is replaced by the chosen port, so the agent talks to this
            // test's portal.
            File.WriteAllText(Path.Combine(sRun, @"c:\norrimex\ecs\MedicaidWv\MedicaidWvScript.ccs"),
                File.ReadAllText(Path.Combine(sSamples, "MedicaidWvScript.ccs")).Replace("8480", iPort.ToString()));
        }

        private string RunAgent(string sTransmitMode, string sPassword, string sPortalOption)
        {
            // Binding to port 0 lets the OS choose a free port, and the listener is stopped right
            // away so the portal can bind that port.
            TcpListener tlFree = new TcpListener(IPAddress.Loopback, 0);
            tlFree.Start();
            int iPort = ((IPEndPoint)tlFree.LocalEndpoint).Port;
            tlFree.Stop();
            WriteScripts(sTransmitMode, sPassword, iPort);
            Directory.CreateDirectory(Path.Combine(sRun, "portal"));
            Directory.CreateDirectory(Path.Combine(sRun, "upload"));
            foreach (string sFile in Directory.GetFiles(Path.Combine(sSamples, "data"))) File.Copy(sFile, Path.Combine(sRun, "portal", Path.GetFileName(sFile)));
            File.Copy(Path.Combine(sSamples, "claim837.x12"), Path.Combine(sRun, "upload", "claim837.x12"));

            // The portal always gets Secret#1, whatever password the agent's script holds;
            // sPortalOption, such as expired, changes how the portal behaves.
            pPortal = Start("WvmmisPortal.exe", iPort + " tp000123 Secret#1 portal " + sPortalOption);
            // Polls up to 100 times at 100 ms, about 10 seconds; the agent is started even if the
            // portal never answers.
            for (int iTry = 0; iTry < 100 && !Answers(iPort); iTry++) Thread.Sleep(100);
            // The agent must exit within 120000 ms, two minutes.
            Assert.True(Start("MedicaidWv.exe", "").WaitForExit(120000));
            return File.ReadAllText(Path.Combine(sRun, ACTIVITY_FILE));
        }

        private static bool Answers(int iPort)
        {
            try
            {
                // A completed connection means the port is listening, while a refused one throws
                // SocketException.
                new TcpClient("localhost", iPort).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private string[] Downloads()
        {
            // Sorting gives Assert.Equal a stable order, and GetFiles throws if the agent never
            // created the download folder.
            return Directory.GetFiles(Path.Combine(sRun, "download")).Select(Path.GetFileName).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void StartSetsUpTheAgentAndStopsOnUserAbort()
        {
            TcpListener tlSilent = new TcpListener(IPAddress.Loopback, 0);  /* accepts, never answers: the login page stays loading */
            tlSilent.Start();
            WriteScripts("1", "Secret#1", ((IPEndPoint)tlSilent.LocalEndpoint).Port);
            Process pAgent = Start("MedicaidWv.exe", "");
            // Waits up to 600 × 100 ms, 60 seconds, for the capture file as a sign the agent is
            // running, then 2 more seconds before the abort file asks it to stop.
            for (int iTry = 0; iTry < 600 && !File.Exists(Path.Combine(sRun, @"c:\norrimex\ecs\WebEcsCapture.xml")); iTry++) Thread.Sleep(100);
            Thread.Sleep(2000);
            File.WriteAllText(Path.Combine(sRun, @"c:\norrimex\ecs\WebEcsAbort.txt"), "");
            Assert.True(pAgent.WaitForExit(60000));
            tlSilent.Stop();

            string[] asActivity = File.ReadAllLines(Path.Combine(sRun, ACTIVITY_FILE));
            // Substring(20) drops the fixed 20-character prefix that comes before each activity
            // message.
            Assert.Equal(new[] { "Medicaid WV Web ECS Started", "User abort", "Medicaid WV Web ECS Stopped" }, asActivity.Select(s => s.Substring(20)));
            Assert.Contains("<Capture>", File.ReadAllText(Path.Combine(sRun, @"c:\norrimex\ecs\WebEcsCapture.xml")));
            Assert.True(Directory.Exists(Path.Combine(sRun, "upload")) && Directory.Exists(Path.Combine(sRun, "download")));
            // The agent must delete the abort file once it has acted on it.
            Assert.False(File.Exists(Path.Combine(sRun, @"c:\norrimex\ecs\WebEcsAbort.txt")));
        }

        [Fact]
        public void SiteScriptOverridesEveryWebScriptField()
        {
            // Each non-public static field of WebScript is read as a string; values with a
            // backslash are dropped as file paths, and the rest become the element names the site
            // script sets.
            string[] asElements = typeof(WebScript).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                .Select(f => (string)f.GetValue(null)).Where(s => !s.Contains(@"\")).ToArray();
            File.WriteAllText(Path.Combine(sRun, @"c:\norrimex\ecs\MedicaidWv\MedicaidWvScript.ccs"), "<?xml version=\"1.0\"?><MedicaidWvScript>" +
                string.Concat(asElements.Select(s => "<" + s + ">set " + s + "</" + s + ">")) + "</MedicaidWvScript>");
            string sCurrentDirectory = Environment.CurrentDirectory;
            // WebScript finds the script file written under sRun through the current directory, so
            // the directory is switched and then restored afterwards.
            Environment.CurrentDirectory = sRun;
            WebScript webScript = new WebScript();
            webScript.InitializeWebScript();
            Environment.CurrentDirectory = sCurrentDirectory;

            // Each public instance field must end up as "set" plus its element name; sorting both
            // sides ignores field order, and a different count also fails.
            Assert.Equal(asElements.Select(s => "set " + s).OrderBy(s => s),
                typeof(WebScript).GetFields().Select(f => (string)f.GetValue(webScript)).OrderBy(s => s));
        }

        [Fact]
        public void ClaimsRunUploadsClaimsAndDownloadsTheReportsOfTheDate()
        {
            // Mode 1 uploads the one seeded claim and downloads four files, and the portal moves
            // the uploaded file into its Uploaded folder.
            Assert.Contains("Files uploaded: 1, files downloaded: 4", RunAgent("1", "Secret#1", ""));
            Assert.True(File.Exists(Path.Combine(sRun, "portal", "Uploaded", "claim837.x12")));
            Assert.Equal(new[] { "f1.x12", "f2.x12", "f3.x12", "f7.x12" }, Downloads());
        }

        [Fact]
        public void RemittanceRunDownloadsBoth835sOfOneSender()
        {
            // Mode 4 uploads nothing and fetches only f5 and f6.
            Assert.Contains("Files uploaded: 0, files downloaded: 2", RunAgent("4", "Secret#1", ""));
            Assert.Equal(new[] { "f5.x12", "f6.x12" }, Downloads());
        }

        [Fact]
        public void WrongPasswordEndsTheRunWithThePortalsMessage()
        {
            string sActivity = RunAgent("1", "Wrong#1", "");
            Assert.Contains("Login failed: did not recognize either your Logon Name or Password", sActivity);
            // A failed login stops before the transfer summary is logged and before anything is
            // downloaded.
            Assert.DoesNotContain("Files uploaded", sActivity);
            Assert.Empty(Downloads());
        }

        [Fact]
        public void ExpiredPasswordIsChangedBeforeTheRunGoesOn()
        {
            // The expired option makes the portal require a password change, after which the run
            // reaches the same totals as the plain claims run.
            string sActivity = RunAgent("1", "Secret#1", "expired");
            Assert.Contains("Password changed", sActivity);
            Assert.Contains("Files uploaded: 1, files downloaded: 4", sActivity);
        }
    }
}
