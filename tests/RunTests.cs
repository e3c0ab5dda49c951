/*
 * Runs the built uninstaller as a child dotnet process in a new scratch folder, once for each LANG
 * value. A stubs folder comes first on PATH, and DISM_IMAGE names a text file of package names.
 * The test then checks the exit code, that only the kept names remain in the file and in order,
 * that each removed name was announced, and that the temp subfolder is empty.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace AppUninstaller.Tests
{
    public class RunTests
    {
        static readonly string[] KeptApps =
        {
            "Microsoft.WindowsStore_22204.1401.3.0_neutral_~_8wekyb3d8bbwe",
            "Microsoft.WindowsCalculator_2021.2210.0.0_neutral_~_8wekyb3d8bbwe",
            "Microsoft.DesktopAppInstaller_2022.1101.1926.0_neutral_~_8wekyb3d8bbwe",
        };

        static readonly string[] RemovedApps =
        {
            "Microsoft.BingWeather_4.25.20211.0_neutral_~_8wekyb3d8bbwe",
            "Microsoft.ZuneMusic_11.2202.46.0_neutral_~_8wekyb3d8bbwe",
        };

        /// <summary>
        /// Runs the built program as a user does, with the DISM stand-in in English and in German.
        /// </summary>
        [Theory]
        [InlineData("en_US.UTF-8")]
        [InlineData("de_DE.UTF-8")]
        public void RemovesAllButTheKeptApps(string lang)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // On Unix the backslashes are ordinary characters, so this names one subfolder of
            // folder rather than a rooted Windows path.
            string tempFolder = Path.Combine(folder, @"C:\Windows\Temp");
            Directory.CreateDirectory(tempFolder);
            string image = Path.Combine(folder, "image.txt");
            File.WriteAllLines(image, [.. KeptApps, .. RemovedApps]);
            string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs"));

            var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "AppUninstaller.dll") + "\"");
            info.WorkingDirectory = folder;
            info.RedirectStandardOutput = true;
            // Putting stubs ahead of the inherited PATH makes its tools win the lookup.
            info.Environment["PATH"] = stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            info.Environment["DISM_IMAGE"] = image;
            info.Environment["LANG"] = lang;
            using Process program = Process.Start(info)!;
            // Reading all output before WaitForExit keeps a full pipe buffer from blocking the
            // child.
            string output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();

            Assert.Equal(0, program.ExitCode);
            Assert.Equal(KeptApps, File.ReadAllLines(image));
            foreach (string app in RemovedApps)
                Assert.Contains("Going to remove " + app + "...", output);
            Assert.Empty(Directory.GetFileSystemEntries(tempFolder));
            // This is reached only when every assertion passed, so a failing run leaves its folder
            // behind.
            Directory.Delete(folder, true);
        }
    }
}
