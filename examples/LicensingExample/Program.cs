/*
 * Drives LicenseManager end to end from the command line. It creates both folders and builds the
 * manager with the first folder given twice and the second as the user folder. It then saves two
 * licences with different features and prints each saved one. Last, it prints the licence in force
 * before and after an export to the user folder and an import back.
 */
using System;
using System.IO;
using LisensGen;
using Textpilot.Licensing;
using TPNetwork;

// Usage: LicensingExample.exe COMMON_FOLDER USER_FOLDER
// Saves two licences, lists them, loads the merged licence in force, and exports and imports it.
class Program
{
    static void Main(string[] args)
    {
        // Fewer than two arguments throw IndexOutOfRangeException here, before anything is
        // written.
        Directory.CreateDirectory(args[0]);
        Directory.CreateDirectory(args[1]);
        var manager = new LicenseManager(args[0], args[0], new NetworkClient(), args[1]);

        // Both licences leave Time at 0, which MergeLicenseKeys treats as unlimited, and both
        // share major version 2.
        manager.SaveNewLicense("school", "Example School", new LicenseOptions { Correct = true, Predict = true, MajorVersion = 2, LicenseNo = 1 });
        manager.SaveNewLicense("reader", "Example Reader", new LicenseOptions { Reader = true, SpeechWhileTyping = true, MajorVersion = 2, LicenseNo = 2 });

        foreach (LicenseForUser license in manager.GetLicenses())
            Console.WriteLine("Saved: {0} ({1}) {2}", license.LicenseName, license.Tag, license.LicenseKey);

        Print("Loaded", manager.LoadLicense());

        string exportFile = Path.Combine(args[1], "exported.tpl");
        manager.ExportLicense(exportFile);
        Console.WriteLine("Imported {0}: {1}", exportFile, manager.ImportLicense(exportFile));
        Print("Loaded after import", manager.LoadLicense());
    }

    static void Print(string what, LoadedLicense license)
    {
        LicenseOptions o = license.Options;
        Console.WriteLine("{0}: {1}, valid {2}; Correct {3}, Predict {4}, Reader {5}, SpeechWhileTyping {6}, Time {7}, version {8}",
            what, license.LicenseName, license.Valid, o.Correct, o.Predict, o.Reader, o.SpeechWhileTyping, o.Time, o.MajorVersion);
    }
}
