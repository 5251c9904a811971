/*
 * Tests LicenseManager against a fresh folder tree under the temp path, which Dispose deletes,
 * with the common folder and a user folder as the manager's storage. Keys are never typed in:
 * SaveIn has a separate scratch manager write a real .lic file, and Made reads that file back as a
 * name and key pair. The tests cover saving, checking, merging, listing, deleting, load
 * precedence, export and import, sync through NetworkClient, moving licences out of the common
 * folder, school install detection and the upgrade info link.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using LisensGen;
using Textpilot.Licensing;
using TPNetwork;
using Xunit;

public class LicenseManagerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own uniquely named root.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "lictest-" + Guid.NewGuid().ToString("N"));
    private string Common { get { return Dir("common"); } }
    private string User { get { return Dir("user"); } }

    /// <summary>
    /// School's LicenseNo of 7 must survive a merge, and Timed's Time of 3 makes it time-limited.
    /// </summary>
    private static readonly LicenseOptions School = new LicenseOptions { Correct = true, Predict = true, MajorVersion = 2, LicenseNo = 7 };
    private static readonly LicenseOptions Plus = new LicenseOptions { Correct = true, Predict = true, Reader = true, SpeechWhileTyping = true, MajorVersion = 2 };
    private static readonly LicenseOptions Timed = new LicenseOptions { Reader = true, Time = 3, MajorVersion = 2 };

    public LicenseManagerTests()
    {
        // The variable is set for the whole process, with a trailing slash, so the manager looks
        // for InfoLinks.xml in this test's redirects folder.
        Environment.SetEnvironmentVariable("TPREDIRECTSURL", Dir("redirects") + "/");
    }

    public void Dispose()
    {
        // Recursive, so every folder made through Dir goes with it.
        Directory.Delete(_root, true);
    }

    private string Dir(string name)
    {
        // CreateDirectory returns the existing directory when there is one, so repeated calls with
        // one name give the same path.
        return Directory.CreateDirectory(Path.Combine(_root, name)).FullName;
    }

    private LicenseManager Manager(string user = null, NetworkClient client = null)
    {
        // Common fills both folder arguments. A test that needs login state to persist across
        // managers passes its own client, since each manager otherwise gets a new one.
        return new LicenseManager(Common, Common, client ?? new NetworkClient(), user ?? User);
    }

    /// <summary>Saves a licence in the given folder with the code's own SaveNewLicense and returns its file.</summary>
    private string SaveIn(string folder, string filename, string name, LicenseOptions options)
    {
        // The scratch manager's user folder is the target, so the file lands there as filename.lic
        // while the manager under test is left untouched.
        new LicenseManager(Dir("scratch-common"), Dir("scratch-common"), new NetworkClient(), folder).SaveNewLicense(filename, name, options);
        return Path.Combine(folder, filename + ".lic");
    }

    private LicenseForUser Made(string name, LicenseOptions options)
    {
        // A new keys folder per call keeps two Made calls from writing the same k.lic. Line one
        // holds the name and line two the key.
        string[] lines = File.ReadAllLines(SaveIn(Dir("keys-" + Guid.NewGuid().ToString("N")), "k", name, options));
        return new LicenseForUser(lines[0], lines[1]);
    }

    [Fact]
    public void SaveNewLicenseFromOptions_IsLoadedAndKeptOnceAFileExists()
    {
        var manager = Manager();
        manager.SaveNewLicense("anna", "Anna", School);
        // The same file name is already taken, so this save is dropped and Anna with School's
        // options is the only licence.
        manager.SaveNewLicense("anna", "Other", Plus);

        LoadedLicense loaded = manager.LoadLicense();
        Assert.Equal("Anna", loaded.LicenseName);
        Assert.True(loaded.Valid);
        Assert.True(loaded.Options.Correct && loaded.Options.Predict && !loaded.Options.Reader);
        Assert.Single(manager.GetLicenses());
    }

    [Fact]
    public void SaveNewLicenseForUser_TimeLimitedWritesTimeLeftFile()
    {
        var manager = Manager();
        manager.SaveNewLicense(Made("Full", School));
        Assert.False(manager.TimeLeftFileExists());

        // Only the time-limited licence writes the time-left file.
        manager.SaveNewLicense(Made("Trial", Timed));
        Assert.True(manager.TimeLeftFileExists());
        Assert.Equal(new[] { "Full", "Trial" }, manager.GetLicenses().Select(l => l.LicenseName).OrderBy(n => n));
    }

    [Fact]
    public void SaveLicense_RefusesKeysThatDoNotCheck()
    {
        var manager = Manager();
        LicenseForUser good = Made("Bea", School);
        // Replacing the first character means the key no longer checks against its name.
        string changed = "F" + good.LicenseKey.Substring(1);

        // An altered key, a good key under another name and SaveLicense with 3 must each leave no
        // file behind.
        manager.SaveLicenseToFile("Bea", changed);
        manager.SaveLicenseToFile("Someone Else", good.LicenseKey);
        manager.SaveLicense("Bea", good.LicenseKey, 3);
        Assert.Empty(manager.GetLicenses());
        Assert.True(new LisensValidator().PopulateFromLicenseKey("Someone Else", good.LicenseKey).IsNullLicense());

        manager.SaveLicenseToFile("Bea", good.LicenseKey);
        Assert.Equal("Bea", manager.GetLicenses().Single().LicenseName);
    }

    [Fact]
    public void GetLicenses_PlusFirst_AndSharedFilesListed()
    {
        var manager = Manager();
        manager.SaveNewLicense("a", "A", School);
        manager.SaveNewLicense("z", "Z", Plus);
        manager.SaveNewLicense("m", "M", School);
        // The Plus licence is listed first even though it was saved second.
        Assert.Equal("Z", manager.GetLicenses()[0].LicenseName);
        Assert.Equal(3, manager.GetLicFiles(User).Length);

        // Shared licences are .shl files in the common folder, so a .lic made elsewhere is renamed
        // into place.
        File.Move(SaveIn(Dir("shared"), "s", "Shared", School), Path.Combine(Common, "s.shl"));
        Assert.Equal("s.shl", Path.GetFileName(manager.GetSharedLicFiles().Single()));
    }

    [Fact]
    public void MergeLicenses_JoinsFeaturesAndLeavesOutKeysThatDoNotCheck()
    {
        var manager = Manager();
        LicenseForUser school = Made("School", School), reader = Made("Reader", Timed);
        // The Forged entry reuses School's key under another name and is dropped. Names join with
        // " + " in list order, features are combined, Time comes out 0 although Timed had 3, and
        // LicenseNo 7 comes from School.
        var merged = manager.MergeLicenses(new List<LicenseForUser> { school, reader, new LicenseForUser("Forged", school.LicenseKey) });

        var loaded = new LoadedLicense(merged.LicenseName, merged.LicenseKey);
        Assert.Equal("School + Reader", merged.LicenseName);
        Assert.True(loaded.Valid);
        Assert.True(loaded.Options.Correct && loaded.Options.Predict && loaded.Options.Reader);
        Assert.Equal(0, loaded.Options.Time);
        Assert.Equal(7, loaded.Options.LicenseNo);

        // Only forged input gives an invalid result, and an empty list gives null.
        var none = manager.MergeLicenses(new List<LicenseForUser> { new LicenseForUser("Forged", school.LicenseKey) });
        Assert.False(new LoadedLicense(none.LicenseName, none.LicenseKey).Valid);
        Assert.Null(manager.MergeLicenses(new List<LicenseForUser>()));
    }

    [Fact]
    public void DeleteLicense_RemovesItsFile()
    {
        var manager = Manager();
        manager.SaveNewLicense("a", "A", School);
        manager.SaveNewLicense("b", "B", Plus);
        // DeleteLicense takes the file name with its extension.
        manager.DeleteLicense("a.lic");
        Assert.Equal("B", manager.GetLicenses().Single().LicenseName);
    }

    [Fact]
    public void LoadLicense_ServerThenImportedThenLocalThenShared()
    {
        var client = new NetworkClient();
        // Precedence is built up step by step: a shared licence is used when nothing else exists,
        // local licences merge with Plus first, an import beats them, and a server licence beats
        // the import.
        File.Move(SaveIn(Dir("shared"), "s", "Shared", School), Path.Combine(Common, "s.shl"));
        Assert.Equal("Shared", Manager(client: client).LoadLicense().LicenseName);

        var manager = Manager(client: client);
        manager.SaveNewLicense("local", "Local", School);
        manager.SaveNewLicense("local2", "Local Two", Plus);
        Assert.Equal("Local Two + Local", manager.LoadLicense().LicenseName);

        string export = Path.Combine(_root, "export.tpl");
        var other = Manager(Dir("other"));
        other.SaveNewLicense("x", "Imported", Plus);
        // Both export tests load before exporting.
        other.LoadLicense();
        other.ExportLicense(export);
        Assert.True(manager.ImportLicense(export));
        Assert.Equal("Imported", manager.LoadLicense().LicenseName);

        LicenseForUser server = Made("Server", Plus);
        client.LoggedIn = true;
        client.SetUserLicense(server.LicenseName, server.LicenseKey);
        LoadedLicense loaded = manager.LoadLicense();
        Assert.Equal("Server", loaded.LicenseName);
        Assert.True(loaded.Valid);
        // After logout the server licence is still what loads.
        client.LoggedIn = false;
        Assert.Equal("Server", manager.LoadLicense().LicenseName);
    }

    [Fact]
    public void ExportAndImport_CarryTheLicence_AndAFileThatIsNoExportIsRefused()
    {
        var manager = Manager();
        manager.SaveNewLicense("a", "Exported", Plus);
        manager.LoadLicense();
        string export = Path.Combine(_root, "export.tpl");
        manager.ExportLicense(export);

        var importer = Manager(Dir("importer"));
        Assert.False(importer.IsSchoolLicenseImported());
        Assert.True(importer.ImportLicense(export));
        Assert.True(importer.IsSchoolLicenseImported());
        LoadedLicense loaded = importer.LoadLicense();
        Assert.Equal("Exported", loaded.LicenseName);
        Assert.True(loaded.Valid);

        string notExport = Path.Combine(_root, "plain.tpl");
        // A name line followed by text that is not an export is refused, and no import is
        // recorded.
        File.WriteAllText(notExport, "Exported\nnot an export file\n");
        Assert.False(Manager(Dir("third")).ImportLicense(notExport));
        Assert.False(Manager(Dir("third")).IsSchoolLicenseImported());
    }

    [Fact]
    public void SyncLicense_SendsTheMergedLicence_NeverATimeLimitedOne()
    {
        var client = new NetworkClient { LoggedIn = true };
        var manager = Manager(client: client);
        // A time-limited licence alone is never sent, so SyncLicense returns false and the client
        // holds no name.
        manager.SaveNewLicense(Made("Trial", Timed));
        Assert.False(manager.SyncLicense());
        Assert.Null(client.LoginInfo.userLicenseName);

        // Saving a full licence sends it without any SyncLicense call. The name only has to start
        // with "Full", and the sent key must validate.
        manager.SaveNewLicense("full", "Full", Plus);
        Assert.StartsWith("Full", client.LoginInfo.userLicenseName);
        Assert.True(new LoadedLicense(client.LoginInfo.userLicenseName, client.LoginInfo.userLicenseCode).Valid);
        Assert.False(manager.SyncLicense());
    }

    [Fact]
    public void MoveLicenseFromCommon_MovesUnlessSchoolInstall()
    {
        // No network.ini exists here, so the home licence is moved into the user folder.
        SaveIn(Common, "home", "Home", Plus);
        var manager = Manager();
        Assert.False(manager.IsSchoolInstall());
        manager.MoveLicenseFromCommon();
        Assert.Empty(manager.GetLicFiles(Common));
        Assert.Equal("Home", manager.GetLicenses().Single().LicenseName);

        var schoolUser = Dir("school-user");
        // With a School licence in the common folder the manager reports a school install, and the
        // file stays where it is.
        SaveIn(Common, "school", "School", School);
        var school = Manager(schoolUser);
        Assert.True(school.IsSchoolInstall());
        school.MoveLicenseFromCommon();
        Assert.Single(school.GetLicFiles(Common));
    }

    [Fact]
    public void IsSchoolInstall_FromNetworkIni()
    {
        Assert.False(Manager().IsSchoolInstall());
        // An empty network.ini is enough.
        File.WriteAllText(Path.Combine(Common, "network.ini"), "");
        Assert.True(Manager().IsSchoolInstall());
    }

    [Fact]
    public void UpgradeInfoLink_FromInfoLinksXml_ElseFallback()
    {
        // With no InfoLinks.xml the fallback link is returned.
        Assert.Equal("http://www.product-site.example/support/1-2/", Manager().Version10To20UpgradeInfoLink);

        // The Link with id 2 is chosen over id 1.
        File.WriteAllText(Path.Combine(Dir("redirects"), "InfoLinks.xml"),
            "<InfoLinks><Link id=\"1\"><url>http://one.example/</url></Link><Link id=\"2\"><url>http://two.example/</url></Link></InfoLinks>");
        Assert.Equal("http://two.example/", Manager().Version10To20UpgradeInfoLink);
    }
}
