/*
 * Runs helper executables from the install folder's bin directory to list and change Winsock
 * catalog entries. GetCatalogIDs runs the listing tool, then parses its text output into the IDs
 * of the matching base TCP, UDP and RAW providers plus the ID of the "ForceInterface" entry. It
 * reports any failure by returning false. InstallLSP runs a separate tool to install or uninstall.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace QUALAREN
{
    public class LSPHelper
    {
        public static string GetInstalledLSPs(String ixriraInstallPath)
        {
            var process = new Process();
            process.StartInfo.FileName = ixriraInstallPath + @"\bin\InstallLSP.exe";
            process.StartInfo.Arguments = "-p";
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // Read the output
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();

            return output;
        }

        /// <summary>
        /// Adds IDs to the caller's list and leaves strOurLSPID unchanged when no "ForceInterface"
        /// line is found.
        /// </summary>
        public static void GetLSPCatalogIDs(string InstalledLSPs,List<string> catalogIDs, ref string strOurLSPID)
        {
            // Multiline lets $ match each line's end. A line matches when it has a number, " - ",
            // one of the listed MSAFD Tcpip spellings, then a [TCP/IP], [UDP/IP] or [RAW/IP] tag,
            // with no later "]" on the line.
            String pattern = @"(?<CatalogueID>[0-9]+) *\- (MSAFD[- ]?Tcp[/-]?ip|TCP/?IP MSAFD) *(\[TCP/IP\]|\[UDP/IP\]|\[RAW/IP\])[^\]]*$";
            Regex reg = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Match match = reg.Match(InstalledLSPs);
            while (match.Success)
            {
                catalogIDs.Add(match.Groups["CatalogueID"].Value);
                match = match.NextMatch();
            } 

            // Only the first match is used, and this search is case-sensitive, unlike the one
            // above.
            reg = new Regex("(?<CatalogueID>[0-9]+) - ForceInterface");
            match = reg.Match(InstalledLSPs);
            if (match.Success)
            {
                strOurLSPID = match.Groups["CatalogueID"].Value;
            }
        }

        /// <summary>
        /// Both out values are set before the try, so callers always get a list and a string, even
        /// when false is returned.
        /// </summary>
        public static bool GetCatalogIDs(String ixriraInstallPath, out List<string> catalogIDs, out String strOurLSPID)
        {
            catalogIDs = new List<string>();
            strOurLSPID = string.Empty;

            try
            {
                String installedLSPs = GetInstalledLSPs(ixriraInstallPath);
                GetLSPCatalogIDs(installedLSPs, catalogIDs, ref strOurLSPID);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public static void InstallLSP(String ixriraInstallPath, bool install)
        {
            var process = new Process();
            process.StartInfo.FileName = ixriraInstallPath + @"\bin\InstallIPBinding.exe";
            var inst = install ? "-install" : "-uninstall";
            // The install path is quoted so that paths with spaces reach the tool as a single
            // argument.
            process.StartInfo.Arguments = inst + " \"" + ixriraInstallPath + "\"";
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();

            process.WaitForExit();
            process.Close();
        }
    }
}
