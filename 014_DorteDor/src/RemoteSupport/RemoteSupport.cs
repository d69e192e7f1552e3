/*
 * Keeps a vendor's remote support tool current in the user's application data folder and launches
 * it. StartRemoteSupport picks the download locations for the vendor. It compares the Version
 * attribute of the local version file before and after the remote copy is downloaded over it, and
 * fetches the executable again when that number rose or the executable is absent. A customer key,
 * when one is found, is passed as a /Name argument. Any failure on this path opens the vendor's
 * web page instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Xml;
using Microsoft.Win32;

namespace DorteDor.RemoteSupport;

public class RemoteSupport
{
    public static void StartRemoteSupport(string vendor)
    {
        var hyperLink = string.Empty;
        if (vendor.ToLower() == "manager-software")
        {
            hyperLink = "https://www.quaviro.example/fernwartung/";
        }
        else if (vendor.ToLower() == "britenia")
        {
            hyperLink = "https://www.britenia.example/fernwartung/";
        }

        try
        {
            var customerKey = string.Empty;
            customerKey = SupportRequest.SupportRequest.GetCustomerKey(vendor);

            var onlineExecutableFilePath = string.Empty;
            var onlineVersionFilePath = string.Empty;
            var executableName = string.Empty;
            var versionFileName = string.Empty;
            var rsInstallationDirectory = string.Empty;

            if (vendor.ToLower() == "manager-software")
            {
                onlineExecutableFilePath = "https://links.quaviro.example/download/RemoteSupport/SMSRemoteSupport.exe";
                onlineVersionFilePath = "https://links.quaviro.example/download/RemoteSupport/SMSRemoteSupport.xml";
                executableName = "SMSRemoteSupport.exe";
                versionFileName = "SMSRemoteSupport.config";
                rsInstallationDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), vendor, "RemoteSupport");
            }
            else if (vendor.ToLower() == "britenia")
            {
                onlineExecutableFilePath = "https://links.quaviro.example/download/RemoteSupport/GSRemoteSupport.exe";
                onlineVersionFilePath = "https://links.quaviro.example/download/RemoteSupport/GSRemoteSupport.xml";
                executableName = "GSRemoteSupport.exe";
                versionFileName = "SMSRemoteSupport.config";
                rsInstallationDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), vendor, "RemoteSupport");
            }
            else
            {
                // Vendor names match regardless of case, and an unrecognized vendor leaves here
                // without downloading or launching anything.
                return;
            }

            if (!Directory.Exists(rsInstallationDirectory))
            {
                Directory.CreateDirectory(rsInstallationDirectory);
            }

            var localConfigFilePath = Path.Combine(rsInstallationDirectory, versionFileName);
            var localExecutableFilePath = Path.Combine(rsInstallationDirectory, executableName);
            // This is read before the download below overwrites the file. A missing or unreadable
            // file yields -1, so any valid downloaded version counts as newer.
            var localConfigFileVersion = getVersionFromConfigFile(localConfigFilePath);
            using (var wclient = new WebClientWithTimeout())
            {
                wclient.Proxy = WebRequest.GetSystemWebProxy();
                wclient.DownloadFile(onlineVersionFilePath, localConfigFilePath);
            }

            // For example, local Version 3 and downloaded Version 4 give 4 > 3, so the old
            // executable is deleted and fetched again; equal versions keep it unless the file is
            // missing.
            if (getVersionFromConfigFile(localConfigFilePath) > localConfigFileVersion || !File.Exists(localExecutableFilePath))
            {
                if (File.Exists(localExecutableFilePath)) File.Delete(localExecutableFilePath);
                using (var wclient = new WebClientWithTimeout())
                {
                    wclient.Proxy = WebRequest.GetSystemWebProxy();
                    wclient.DownloadFile(onlineExecutableFilePath, localExecutableFilePath);
                }
            }

            var processParams = string.Empty;
            // Quotes are stripped from the key so it cannot close the quoted /Name argument early.
            if (!string.IsNullOrEmpty(customerKey)) processParams += " \"/Name " + customerKey.Replace("\"", string.Empty) + "\"";
            Process.Start(localExecutableFilePath, processParams);
        }
        catch
        {
            // Any exception from the key lookup, folder creation, downloads or launch lands here
            // and opens the vendor's support page instead.
            Process.Start(hyperLink);
        }
    }

    /// <summary>
    /// Reads customerkey from the default profile's Software\&lt;vendor&gt; key, then from the
    /// current user's Software\&lt;vendor&gt;\TALTANOR key. A missing key or value throws inside
    /// each try and is swallowed, so the next source is tried, and an empty string is returned when
    /// neither yields a key.
    /// </summary>
    internal static string getCustomerKey(string vendor)
    {
        try
        {
            var vendor_key = Registry.Users.OpenSubKey(".Default", false).OpenSubKey("Software", false).OpenSubKey(vendor, false);
            if (vendor_key is not null && !string.IsNullOrEmpty(vendor_key.GetValue("customerkey").ToString())) return vendor_key.GetValue("customerkey").ToString();
            vendor_key.Close();
        }
        catch
        {
        }

        try
        {
            var taltanorKey = Registry.CurrentUser.OpenSubKey("Software", false).OpenSubKey(vendor, false).OpenSubKey("TALTANOR", false);
            if (taltanorKey is not null) return taltanorKey.GetValue("customerkey").ToString();
            taltanorKey.Close();
        }
        catch
        {
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the integer Version attribute of the root Settings element, or -1 when the file is
    /// missing, not XML, lacks the attribute or holds a non-integer.
    /// </summary>
    private static int getVersionFromConfigFile(string versionFile)
    {
        if (!File.Exists(versionFile)) return -1;
        try
        {
            var config = new XmlDocument();
            config.Load(versionFile);
            var xmlRoot = config.SelectSingleNode("/Settings");
            return int.Parse(xmlRoot.Attributes["Version"].Value); // remote support version
        }
        catch
        {
            return -1;
        }
    }
}
