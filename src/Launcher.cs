/*
 * Prepares and starts an updater that ships as a zip beside the launcher. Launch clears the
 * launcher's directory, gets the zip either from a host named by the first command-line argument
 * or from that directory, extracts it there, then loads the updater DLL and shows its splash
 * window. IsUpdaterLocal reads UpdaterDownloadUri to tell whether the zip is its own source.
 */
namespace Ralbenex.Winfic.Starter
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Reflection;
    using System.Windows;

    public class Launcher
    {
        private Assembly _currentAssembly;

        public Launcher()
        {
            this._currentAssembly = Assembly.GetExecutingAssembly();
        }

        private string LauncherPath
        {
            get
            {
                return this._currentAssembly.Location;
            }
        }

        private string LauncherDirectory
        {
            get
            {
                return Path.GetDirectoryName(this.LauncherPath);
            }
        }

        private string UpdaterName
        {
            get
            {
                return "eWinficUpdater";
            }
        }

        private string UpdaterLocalZipPath
        {
            get
            {
                return Path.Combine(this.LauncherDirectory, this.UpdaterName + ".zip");
            }
        }

        private string UpdaterDllPath
        {
            get
            {
                return Path.Combine(this.LauncherDirectory, this.UpdaterName + ".dll");
            }
        }

        private string UpdaterDownloadUri
        {
            get
            {
                if (Environment.GetCommandLineArgs().Length > 1 && Environment.GetCommandLineArgs()[1] != "VCOMPTA")
                {
                    var host = new Uri(Environment.GetCommandLineArgs()[1]).Host;
                    return "http://" + host + "/EWinfic/" + this.UpdaterName + ".zip";
                }
                return this.LauncherDirectory + "\\" + this.UpdaterName + ".zip";
            }
        }

        public void Launch()
        {
            foreach (string fileName in Directory.GetFiles(this.LauncherDirectory))
            {
                // Keeps files whose name contains the launcher's name, and keeps the zip when it
                // is the local source. Everything else is removed, including files from an earlier
                // extraction, so the extraction below doesn't hit existing files.
                if (!fileName.Contains(Path.GetFileNameWithoutExtension(this.LauncherPath)) && !this.IsUpdaterLocal(fileName))
                {
                    File.Delete(fileName);
                }
            }

            if (!this.IsUpdaterLocal(this.UpdaterLocalZipPath))
            {
                using (var client = new WebClient())
                {
                    File.Delete(this.UpdaterLocalZipPath);
                    client.DownloadFile(this.UpdaterDownloadUri, this.UpdaterLocalZipPath);
                }
            }

            // This overload throws rather than overwrite a file that already exists, which is why
            // the deletion pass runs first.
            ZipFile.ExtractToDirectory(this.UpdaterLocalZipPath, this.LauncherDirectory);

            this.LaunchUpdater();
        }

        private void LaunchUpdater()
        {
            Assembly updaterAssembly = Assembly.LoadFrom(this.UpdaterDllPath);
            // Only the major versions must match. A mismatch shows an error asking for a fresh
            // installer and returns without the splash.
            if (updaterAssembly.GetName().Version.Major != this._currentAssembly.GetName().Version.Major)
            {
                MessageBox.Show("Lancement d'eWinfic impossible, veuillez télécharger à nouveau l'installateur sur le portail", "Exécution d'eWinfic impossible", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Ralbenex.Winfic.Updater.Splash splash = new Ralbenex.Winfic.Updater.Splash();
            splash.ShowDialog();
        }

        /// <summary>
        /// True only when the download location isn't a well-formed URI string and its full path
        /// equals that of filePath, ignoring case.
        /// </summary>
        private bool IsUpdaterLocal(string filePath)
        {
            if (Uri.IsWellFormedUriString(this.UpdaterDownloadUri, UriKind.RelativeOrAbsolute))
            {
                return false;
            }

            if (!string.Equals(Path.GetFullPath(this.UpdaterDownloadUri), Path.GetFullPath(filePath), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }
    }
}
