/*
 * Shows a WPF window that loads project settings from a PHP script and launches external tools
 * with them. GenerateConfig runs generate-config.php and deserializes its JSON output into the
 * shared config field, which RefreshConfig then shows in labels. Each button handler reads config
 * when clicked and starts one tool: a MySQL console, Composer in a command window, a TortoiseSVN
 * copy, or an in-process MySqlBackup dump. Config is read only once, at startup, so changes need a
 * restart.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using MySqlConnector;
using Newtonsoft.Json;
using Microsoft.Win32;

namespace AppToolset
{
    public partial class MainWindow : System.Windows.Window
    {
        private const string APP_VERSION = "0.3";

        /**
         * @var Configuration $config
         */
        Configuration config;

        public MainWindow()
        {
            // Must come first, because RefreshConfig writes to labels that InitializeComponent
            // creates.
            InitializeComponent();
            RefreshConfig();

            // UI Fields
            FieldToolsetVersion.Content = "Toolset v" + APP_VERSION;
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void RefreshConfig()
        {
            // Forces refreshing of configuration
            GenerateConfig();

            // Update fields
            FieldDBName.Content = config.DBName;
            FieldDBUser.Content = config.DBUser;
            FieldAppVersion.Content = config.AppVersion;
            FieldAppName.Content = config.ComposerName + " [" + config.SVNBranch + "]";
        }

        private void GenerateConfig()
        {
            var process = new Process();
            string configJson = "";

            string phpPath = AppDomain.CurrentDomain.BaseDirectory;

            process.EnableRaisingEvents = false;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.FileName = "php.exe";
            // The script path comes from the executable's folder, so generate-config.php must sit
            // beside it; php.exe is found by the normal executable search.
            process.StartInfo.Arguments = String.Format("-f \"{0}\\generate-config.php\" gen_conf", phpPath);
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();

            StreamReader readStream = process.StandardOutput;
            // Waits at most 20 seconds. If the script is still running then, it is killed and
            // configJson stays empty.
            process.WaitForExit(20000);
            if (process.HasExited)
                configJson = readStream.ReadToEnd();
            else
                process.Kill();
            process.Dispose();

            // JSON keys are matched to Configuration fields by name. Keys the script does not emit
            // leave their fields at null or false, and empty output leaves them all so.
            config = JsonConvert.DeserializeObject<Configuration>(configJson) ?? new Configuration();
        }

        /// <summary>
        /// Quotes one argument by the usual Windows command-line parsing rules. Backslashes before
        /// a quote are doubled and the quote is escaped, and trailing backslashes are doubled so
        /// they cannot escape the closing quote. For example, a\"b becomes "a\\\"b" and C:\dir\
        /// becomes "C:\dir\\"; null gives "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
                return "\"\"";

            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        private void BTN_DBConsole_Click(object sender, RoutedEventArgs e)
        {
            var process = new Process();

            process.EnableRaisingEvents = false;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.RedirectStandardOutput = false;
            process.StartInfo.FileName = "mysql.exe";
            // The placeholders are numbered out of order so the host comes first; every value is
            // quoted, and a null setting becomes an empty argument.
            process.StartInfo.Arguments = String.Format("--host={3} --user={0} --password={1} --default-character-set utf8 {2}", QuoteArgument(config.DBUser), QuoteArgument(config.DBPass), QuoteArgument(config.DBName), QuoteArgument(config.DBHost));
            process.Start();
        }

        private void BTN_ComposerInstall_Click(object sender, RoutedEventArgs e)
        {
            var process = new Process();

            process.EnableRaisingEvents = false;
            process.StartInfo.LoadUserProfile = true;
            // UseShellExecute must be false for the EnvironmentVariables assignment below to take
            // effect.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = false;
            process.StartInfo.WorkingDirectory = config.AppPath;
            process.StartInfo.EnvironmentVariables["COMPOSER"] = "composer-devel.json";
            process.StartInfo.FileName = "cmd.exe";
            // /K keeps the window open after Composer ends. COMPOSER is set again inside the cmd
            // line, pointing Composer at composer-devel.json instead of composer.json.
            process.StartInfo.Arguments = "/K echo Welcome %username% & echo. & set COMPOSER=composer-devel.json & composer install";
            process.Start();
        }

        private void BTN_ComposerUpdate_Click(object sender, RoutedEventArgs e)
        {
            var process = new Process();

            process.EnableRaisingEvents = false;
            process.StartInfo.LoadUserProfile = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = false;
            process.StartInfo.WorkingDirectory = config.AppPath;
            process.StartInfo.EnvironmentVariables["COMPOSER"] = "composer-devel.json";
            process.StartInfo.FileName = "cmd.exe";
            // Same as the install handler, except that it runs composer update.
            process.StartInfo.Arguments = "/K echo Welcome %username% & echo. & set COMPOSER=composer-devel.json & composer update";
            process.Start();
        }

        private void BTN_CreateTag_Click(object sender, RoutedEventArgs e)
        {
            // With SVNURL U, branch trunk and version 1.2, this copies U/trunk to U/tags/1.2 with
            // the message "Tagged v1.2 release from trunk".
            string strBranchSource = config.SVNURL + "/" + config.SVNBranch;
            string strBranchTarget = config.SVNURL + "/tags/" + config.AppVersion;
            string strMessage = "Tagged v" + config.AppVersion + " release from " + config.SVNBranch;

            var process = new Process();

            process.EnableRaisingEvents = false;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.RedirectStandardOutput = false;
            // Start returns as soon as TortoiseProc launches, and no result is read back.
            process.StartInfo.FileName = "tortoiseproc";
            process.StartInfo.Arguments = String.Format("/command:copy /path \"{0}\" /url \"{1}\" /logmsg \"{2}\"", strBranchSource, strBranchTarget, strMessage);
            process.Start();
        }

        private void BTN_DBDump_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            // Allows a name that does not exist yet, since the export creates the file.
            dialog.CheckFileExists = false;
            dialog.DefaultExt = ".sql";
            dialog.Filter = "SQL files (*.sql)|*.sql";

            // Show open file dialog box
            bool? result = dialog.ShowDialog();

            // Process open file dialog box results
            if (result != true)
                return;

            // Open document
            string filename = dialog.FileName;

            var csBuilder = new MySqlConnectionStringBuilder();
            // Null settings become empty strings before they go into the connection string.
            csBuilder.Server = config.DBHost ?? "";
            csBuilder.UserID = config.DBUser ?? "";
            csBuilder.Password = config.DBPass ?? "";
            csBuilder.Database = config.DBName ?? "";
            csBuilder.CharacterSet = "utf8";
            // Reads MySQL zero dates as DateTime.MinValue instead of failing the export.
            csBuilder.ConvertZeroDateTime = true;

            using (MySqlConnection conn = new MySqlConnection(csBuilder.ConnectionString))
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    using (MySqlBackup mb = new MySqlBackup(cmd))
                    {
                        // The command must have its connection attached and open before
                        // MySqlBackup can export through it.
                        cmd.Connection = conn;
                        conn.Open();
                        mb.ExportToFile(filename);
                        conn.Close();
                    }
                }
            }

            // Opens Explorer with the dump file selected; this is reached only if the export did
            // not throw.
            Process.Start("explorer.exe", "/select, \"" + filename + "\"");
        }
    }
}
