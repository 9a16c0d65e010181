/*
 * Copies the built launcher into a fresh temporary folder beside a stale file, runs it under mono
 * with one argument, and checks which files are left. The constructor prepares the folder and
 * Dispose removes it. RunLauncher blocks until the process exits, so the assertions see the final
 * state. One test supplies the updater zip locally, and the other serves it over HTTP.
 */
namespace Ralbenex.Winfic.Starter.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;
    using Xunit;

    // Each test runs the built launcher in a folder of its own, as users do; under Mono it stops at
    // the updater's launch (no WPF), so the tests read the folder.
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp path keeps test instances from sharing files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public LauncherTests()
        {
            Directory.CreateDirectory(this._folder);
            File.Copy("Ralbenex.Winfic.Starter.exe", this.InFolder("Ralbenex.Winfic.Starter.exe"));
            // Marker file that both tests expect the launcher to remove.
            File.WriteAllText(this.InFolder("stale.txt"), "stale");
        }

        public void Dispose()
        {
            Directory.Delete(this._folder, true);
        }

        [Fact]
        public void LocalStartUnpacksTheZipBesideTheLauncher()
        {
            File.Copy("eWinficUpdater.zip", this.InFolder("eWinficUpdater.zip"));

            this.RunLauncher("VCOMPTA");

            Assert.False(File.Exists(this.InFolder("stale.txt")));
            Assert.True(File.Exists(this.InFolder("Ralbenex.Winfic.Starter.exe")));
            Assert.True(File.Exists(this.InFolder("eWinficUpdater.zip")));
            Assert.True(File.Exists(this.InFolder("eWinficUpdater.dll")));
        }

        [Fact]
        public void PortalStartDownloadsTheZipFromTheHostInTheArgument()
        {
            // This is not a real zip, so the unpacked dll can only come from the download.
            File.WriteAllText(this.InFolder("eWinficUpdater.zip"), "no zip");
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:80/EWinfic/");
                listener.Start();
                // Serves a single request in the background, and only the zip path gets the real
                // bytes.
                Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = context.Request.Url.AbsolutePath == "/EWinfic/eWinficUpdater.zip" ? File.ReadAllBytes("eWinficUpdater.zip") : new byte[0];
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                // Only the host root is passed, and the listener expects the EWinfic path beneath
                // it.
                this.RunLauncher("http://127.0.0.1/");
            }

            Assert.False(File.Exists(this.InFolder("stale.txt")));
            Assert.True(File.Exists(this.InFolder("eWinficUpdater.dll")));
        }

        private string InFolder(string fileName)
        {
            return Path.Combine(this._folder, fileName);
        }

        private void RunLauncher(string argument)
        {
            // Shell execute must be off for the environment variable below to apply.
            var startInfo = new ProcessStartInfo("mono", "Ralbenex.Winfic.Starter.exe " + argument) { WorkingDirectory = this._folder, UseShellExecute = false };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process.Start(startInfo).WaitForExit();
        }
    }
}
