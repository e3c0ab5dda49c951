using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace AppUninstaller
{
    /// <summary>
    /// Console tool that lists provisioned Store apps with DISM, keeps a few and removes the rest,
    /// passing the lists between steps through two files in C:\Windows\Temp.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The order matters: each step reads the file the step before it wrote.
        /// </summary>
        static void Main()
        {
            GetApps();
            TidyUpFile();
            KillApps();
        }

        static void GetApps()
        {
            // FileMode.Create truncates any list left over from an earlier run.
            var AppsFile = new FileStream(Path.Combine(@"C:\Windows\Temp", "InstalledAppsTemp.txt"), FileMode.Create, FileAccess.ReadWrite);
            string TaskCommand = "Dism /online /Get-ProvisionedAppxPackages"; //DISM command to get the apps
            ProcessStartInfo TaskInfo = new ProcessStartInfo("cmd", "/c " + TaskCommand);
            TaskInfo.RedirectStandardOutput = true;
            TaskInfo.UseShellExecute = false;
            TaskInfo.CreateNoWindow = true;
            Process Task = new Process();
            Task.StartInfo = TaskInfo;
            Task.Start();
            // ReadToEnd returns only once DISM closes its output, so the whole listing is captured
            // before it is written.
            string AllApps = Task.StandardOutput.ReadToEnd();
            StreamWriter wApps = new StreamWriter(AppsFile);
            wApps.Write(AllApps);               //Write the apps to a file
            wApps.Flush();
            wApps.Close();
            AppsFile.Close();
        }

        /// <summary>
        /// Substring match, so any package whose name contains one of these words is kept, whatever
        /// its version or publisher suffix.
        /// </summary>
        static bool IsKept(string packageName)
        {
            return packageName.Contains("WindowsStore") || packageName.Contains("Calculator") || packageName.Contains("DesktopAppInstaller");
        }

        static void TidyUpFile()
        {
            var AppsFile = new FileStream(Path.Combine(@"C:\Windows\Temp", "InstalledAppsTemp.txt"), FileMode.OpenOrCreate, FileAccess.ReadWrite); //Open file with all the apps
            var TidiedUpAppsFile = new FileStream(Path.Combine(@"C:\Windows\Temp", "InstalledApps.txt"), FileMode.Create, FileAccess.ReadWrite); //Open a new file to just put the paths of the apps into
            StreamReader reader = new StreamReader(AppsFile);
            StreamWriter writer = new StreamWriter(TidiedUpAppsFile);
            while (!reader.EndOfStream) //While it is not the end of the file
            {
                string TrackLine = reader.ReadLine(); //Read  a line
                if (TrackLine.Contains("PackageName")) //Check if it contains the title "PackageName" - the app path
                {
                    // "PackageName : " is 11 letters plus " : ", 14 characters, so only the
                    // package name is left.
                    TrackLine = TrackLine.Remove(0, 14); //Remove the "PackageName" and space after it
                    if (!IsKept(TrackLine)) //Make sure it isn't the Windows Store, Calculator or DesktopAppInstaller
                        writer.WriteLine(TrackLine); //Write it in the file
                }
                // "Paketname : " is 9 letters plus " : ", 12 characters.
                if (TrackLine.Contains("Paketname")) //Same as before, but for non-English and non-US systems
                {
                    TrackLine = TrackLine.Remove(0, 12);
                    if (!IsKept(TrackLine))
                        writer.WriteLine(TrackLine);
                }
            }
            reader.Close();
            writer.Close();
            AppsFile.Close();
            TidiedUpAppsFile.Close();
        }

        static void KillApps()
        {
            var TidiedApps = new FileStream(Path.Combine(@"C:\Windows\Temp", "InstalledApps.txt"), FileMode.OpenOrCreate, FileAccess.ReadWrite); //Opens the file with the app paths
            StreamReader reader = new StreamReader(TidiedApps);
            string temp;
            List<string> Packages = new List<string>(); //Var for storing package names in for main run
            string CleanupCommands = ""; //Var for storing commands in for additional cleanup run
            while (!reader.EndOfStream)
            {
                temp = reader.ReadLine();
                // Quotes are stripped here because the removal command adds its own quotes around
                // the name.
                Packages.Add(temp.Replace("\"", "")); //For each path in the file, remember the package to remove
                Console.WriteLine("Going to remove " + temp + "...");
            }
            Console.WriteLine("Cleaning up...");
            ProcessStartInfo TaskInfo2 = new ProcessStartInfo("cmd", "/c " + CleanupCommands);
            TaskInfo2.RedirectStandardOutput = true;
            TaskInfo2.UseShellExecute = false;
            TaskInfo2.CreateNoWindow = false;
            Process Task2 = new Process();
            Task2.StartInfo = TaskInfo2;
            Task2.Start();
            Task2.WaitForExit();
            foreach (string Package in Packages)
            {
                ProcessStartInfo TaskInfo = new ProcessStartInfo("dism", "/online /Remove-ProvisionedAppxPackage /PackageName:\"" + Package + "\"");
                TaskInfo.RedirectStandardOutput = true;
                TaskInfo.UseShellExecute = false;
                TaskInfo.CreateNoWindow = false;
                Process Task = new Process();
                Task.StartInfo = TaskInfo;
                Task.Start(); //Run the DISM removal command for this app
                // Reading the redirected output before waiting keeps DISM from blocking on a full
                // output pipe.
                Task.StandardOutput.ReadToEnd();
                Task.WaitForExit();
                Task.Dispose();
            }
            Console.WriteLine("Cleaning up again...");
            reader.Close();
            TidiedApps.Close();
            // Both lists are deleted only after every removal has finished.
            File.Delete(Path.Combine(@"C:\Windows\Temp", "InstalledAppsTemp.txt"));
            File.Delete(Path.Combine(@"C:\Windows\Temp", "InstalledApps.txt"));
        }
    }
}
