/*
 * Checks that the PHP script, run with gen_conf, prints the settings of the config.ini beside it
 * as JSON matching Configuration. It copies the script and a sample ini into a temporary folder,
 * runs php, deserializes standard output and checks each field.
 */
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace AppToolset.Tests
{
    public class GenerateConfigTests
    {
        [Fact]
        public void PrintsConfigIniAsConfigurationJson()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string script = Path.Combine(folder, "generate-config.php");
                File.Copy(Path.Combine(AppContext.BaseDirectory, "generate-config.php"), script);
                // The quoted DBPass value must keep its semicolon and double quote, and AppVersion
                // 1.10 must stay the text "1.10" rather than becoming 1.1.
                File.WriteAllText(Path.Combine(folder, "config.ini"),
                    "; test settings\n" +
                    "DBName = app_db\n" +
                    "DBPass = 'se;cr\"et'\n" +
                    "AppVersion = 1.10\n" +
                    "SVNBranch = trunk\n");

                // Runs from another folder, as the window does, so the script must find config.ini by itself.
                var process = new Process();
                process.StartInfo.FileName = "php";
                process.StartInfo.ArgumentList.Add("-f");
                process.StartInfo.ArgumentList.Add(script);
                process.StartInfo.ArgumentList.Add("gen_conf");
                process.StartInfo.WorkingDirectory = Path.GetTempPath();
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();
                // Reading all output before WaitForExit stops a full pipe from stalling the child
                // process.
                string configJson = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                var config = JsonConvert.DeserializeObject<Configuration>(configJson);

                Assert.Equal("app_db", config.DBName);
                Assert.Equal("se;cr\"et", config.DBPass);
                Assert.Equal("1.10", config.AppVersion);
                Assert.Equal("trunk", config.SVNBranch);
                // DBUser is absent from the ini, so it must come out null.
                Assert.Null(config.DBUser);
            }
            finally
            {
                // The recursive delete clears the folder even when an assertion throws.
                Directory.Delete(folder, true);
            }
        }
    }
}
