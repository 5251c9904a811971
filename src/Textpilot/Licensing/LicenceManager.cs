/*
 * Keeps a user's licences as small text files and syncs them with a server through NetworkClient.
 * Each .lic file holds a name line and a key line. Keys are written to a per-user write directory,
 * while licences are read from either the common data folder or the user folder, whichever
 * Initialize picks. LoadLicense takes the licence from the server login, from an imported .sli
 * file, or by merging every local file through LisensValidator. Two marker files control this:
 * saving or deleting a licence removes them so the next SyncLicense uploads the merged key.
 * Initialize is re-run after files are added or moved, because the read directory and the school
 * flag come from what is on disk.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Collections.Generic;
using System.Xml.Linq;
using CryptoIO;
using LisensGen;
using TPNetwork;

namespace Textpilot.Licensing
{
    #region public class LicenseForUser
    /// <summary>
    /// Pairs a licence name with its key. Tag is set only by ReadLocalLicenses, to the file name
    /// the licence came from, and DeleteLicense takes that value to find the file.
    /// </summary>
    public class LicenseForUser
    {
        public string LicenseName;
        public string LicenseKey;
        public string Tag;

        private object name;
        private object key;

        public LicenseForUser(string licenseName, string licenseKey)
        {
            LicenseName = licenseName;
            LicenseKey = licenseKey;
        }
    }
    #endregion

    public class LicenseManager
    {
        private string _textpilotCommonDataFolder;
        private string _ixrarelCommonDataFolder;
        private string _usersDirectory;
        /// <summary>
        /// Licences are always written to _usersDirectory, but may be read from the common folder.
        /// DetermineLicenseDirectory sets both.
        /// </summary>
        private string _licenseReadDirectory;
        private string _licenseWriteDirectory;
        private LisensValidator _licenseValidator = new LisensValidator();
        private NetworkClient _networkClient;
        private bool _isSchoolInstall;

        /// <summary>
        /// Set by LoadLicense and read by ExportLicense, so LoadLicense must have returned a
        /// licence before an export.
        /// </summary>
        private LoadedLicense _loadedLicense;

        /// <summary>
        /// Base location for InfoLinks.xml. The environment variable overrides the built-in
        /// default.
        /// </summary>
        private string TPREDIRECTSURL = Environment.GetEnvironmentVariable("TPREDIRECTSURL") ?? "http://www.product-site.example/redirects/";

        /// <summary>
        /// Marker file: while it exists in the write directory, SyncLicense does not upload again.
        /// SaveNewLicense and DeleteLicense remove it.
        /// </summary>
        private string _LICENSE_IS_SYNCED_FILE = "license_is_synced";
        /// <summary>
        /// Marker file: while it exists and the user is offline, LoadLicense reads the imported
        /// licence instead of merging local .lic files.
        /// </summary>
        private string _SLI_UP_TO_DATE_FILE = "sli_up_to_date";
        /// <summary>
        /// Shared by the encrypted export/import and the time-left file. SaveTimeLeftFile uses its
        /// ASCII bytes as both the DES key and the IV, and DES accepts only 8 bytes for each.
        /// </summary>
        private string _ENCRYPTION_KEY = "CHANGEME";
        /// <summary>
        /// Name of the imported licence file. Its extension is not .lic, so GetLicFiles and the
        /// merge in LoadLocalLicense never include it.
        /// </summary>
        private string _IMPORTED_LIC_FILE = "TPLic.sli";

        /// <summary>
        /// Construction scans the licence directories and then downloads the info links, both
        /// synchronously.
        /// </summary>
        public LicenseManager(string ixrarelCommonDataFolder, string textpilotCommonDataFolder, NetworkClient networkClient, string usersDirectory)
        {
            _ixrarelCommonDataFolder = ixrarelCommonDataFolder;
            _textpilotCommonDataFolder = textpilotCommonDataFolder;
            _networkClient = networkClient;
            _usersDirectory = usersDirectory;

            Initialize();
            InitUpgradeInfoLink();
        }

        /// <summary>
        /// DetermineLicenseDirectory must run first, because InitIsSchoolInstall scans
        /// _licenseReadDirectory.
        /// </summary>
        private void Initialize()
        {
            DetermineLicenseDirectory();
            InitIsSchoolInstall();
        }

        /// <summary>
        /// Loads InfoLinks.xml and keeps the url of the last Link whose id is "2". If the XML loads
        /// but has no such link, the property stays empty. Any failure uses the fallback link, even
        /// if a matching link was found earlier, for example when a later Link has no id attribute
        /// and throws.
        /// </summary>
        private void InitUpgradeInfoLink()
        {
            Version10To20UpgradeInfoLink = "";
            try
            {
                XElement allInfoLinks = XElement.Load(TPREDIRECTSURL + "InfoLinks.xml");

                foreach (var element in allInfoLinks.Elements("Link"))
                {
                    if (element.Attribute("id").Value.Equals("2"))
                    {
                        Version10To20UpgradeInfoLink = element.Element("url").Value;
                    }
                }
            }
            catch (Exception e)
            {
                Version10To20UpgradeInfoLink = "http://www.product-site.example/support/1-2/";
            }

        }

        #region license reading, writing and syncing
        /// <summary>
        /// The key is decoded first so its options, including Time, can be passed on. After the new
        /// file is written, the synced marker is removed so SyncLicense uploads the merged key. The
        /// .sli marker is removed so an offline LoadLicense merges the local files again.
        /// </summary>
        public void SaveNewLicense(LicenseForUser license)
        {
            LicenseOptions options = _licenseValidator.PopulateFromLicenseKey(license.LicenseName, license.LicenseKey);
            SaveNewLocalLicense(license, options);

            DeleteLicenseSyncedFile();
            SyncLicense();
            File.Delete(_licenseWriteDirectory + "\\" + _SLI_UP_TO_DATE_FILE);
        }
        /// <summary>
        /// Generates a key with LisensGen for the given options. The caller chooses the file name,
        /// so if a file with that name already exists, the method returns without writing or
        /// syncing, and saving the same name twice has no effect.
        /// </summary>
        public void SaveNewLicense(string filename, string licenseName, LicenseOptions options)
        {
            var licenseGenerator = new LisensGen.LisensGen();
            var licenseKey = licenseGenerator.GetLicenseKey(licenseName, options);

            if (File.Exists(_licenseWriteDirectory + "\\" + filename + ".lic"))
                return;

            SaveLicenseFile(new LicenseForUser(licenseName, licenseKey), filename + ".lic", _licenseWriteDirectory);
            DeleteLicenseSyncedFile();
            SyncLicense();
            File.Delete(_licenseWriteDirectory + "\\" + _SLI_UP_TO_DATE_FILE);
        }

        public void DeleteLicenseSyncedFile()
        {
            File.Delete(_licenseWriteDirectory + "\\" + _LICENSE_IS_SYNCED_FILE);
        }

        /// <summary>
        /// Saves under a random name, then re-runs Initialize so the read directory and school flag
        /// include the new file. Initialize runs before SaveTimeLeftFile because that file goes
        /// into _licenseReadDirectory. A timed licence stores Time * 600, so Time 3 stores 1800.
        /// </summary>
        private void SaveNewLocalLicense(LicenseForUser license, LicenseOptions licenseOptions)
        {
            string fileName = GenerateLicenseName(".lic");
            SaveLicenseFile(license, fileName, _licenseWriteDirectory);
            Initialize();

            if (licenseOptions.Time > 0)
                SaveTimeLeftFile(licenseOptions.Time * 10 * 60);
        }

        /// <summary>
        /// The file is rewritten only when the key differs from the one on disk. The time-left file
        /// is created only if none exists, so importing the same timed licence again does not reset
        /// it. SaveLicenseFile writes into _licenseWriteDirectory whatever directory is passed.
        /// </summary>
        private void SaveImportedLicense(LicenseForUser license, string licenseDirectory)
        {
            var licenseOptions = _licenseValidator.PopulateFromLicenseKey(license.LicenseName, license.LicenseKey);

            if (!IsImportedLicenseIdenticalOnFile(license))
            {
                SaveLicenseFile(license, _IMPORTED_LIC_FILE, licenseDirectory);
                if (licenseOptions.Time > 0 & !TimeLeftFileExists())
                    SaveTimeLeftFile(licenseOptions.Time * 10 * 60);
            }
        }

        /// <summary>
        /// Only keys are compared. A missing or unreadable imported file counts as different, so it
        /// gets written.
        /// </summary>
        private bool IsImportedLicenseIdenticalOnFile(LicenseForUser license)
        {
            LicenseForUser fromFile = ReadImportedLicense();
            if (fromFile == null) { return false; }

            return fromFile.LicenseKey.Equals(license.LicenseKey);
        }

        private LicenseForUser ReadImportedLicense()
        {
            return ReadLicenseFile(_licenseWriteDirectory + "\\" + _IMPORTED_LIC_FILE);
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file. The format is the name line, then the key
        /// line, in UTF-8, which is what ReadLicenseFile and ReadLocalLicenses expect.
        /// </summary>
        private void SaveLicenseFile(LicenseForUser license, string fileName, string licenseDirectory)
        {
            FileStream fs = new FileStream(_licenseWriteDirectory + "\\" + fileName,
                                            FileMode.Create,
                                            FileAccess.Write);

            StreamWriter writer = new StreamWriter(fs, Encoding.UTF8);
            writer.WriteLine(license.LicenseName);
            writer.WriteLine(license.LicenseKey);
            writer.Flush();

            CloseIO(writer, fs);
        }

        /// <summary>
        /// Returns null for an empty list. Otherwise LisensValidator combines all names and keys,
        /// in list order, into one licence.
        /// </summary>
        public LicenseForUser MergeLicenses(List<LicenseForUser> licenses)
        {
            if (licenses.Count == 0) { return null; }

            List<string> licenseNames = new List<string>();
            List<string> licenseKeys = new List<string>();

            foreach (LicenseForUser license in licenses)
            {
                licenseNames.Add(license.LicenseName);
                licenseKeys.Add(license.LicenseKey);
            }

            string mergedLicenseName = null;
            string mergedLicenseKey = null;
            _licenseValidator.MergeLicenseKeys(licenseNames.ToArray(), licenseKeys.ToArray(),
                                               out mergedLicenseName, out mergedLicenseKey);

            return new LicenseForUser(mergedLicenseName, mergedLicenseKey);
        }

        /// <summary>
        /// Does nothing when offline, so SyncLicense creates its marker only after a call made
        /// while logged in.
        /// </summary>
        private void SaveLicenseOnServer(LicenseForUser license)
        {
            if (!_networkClient.LoggedIn) { return; }
            _networkClient.SetUserLicense(license.LicenseName, license.LicenseKey);
        }

        /// <summary>
        /// Path.GetRandomFileName returns a name such as "abcdefgh.xyz". Only the part before the
        /// dot is kept, giving "TPLicabcdefgh.lic". The extension argument is not used.
        /// </summary>
        private string GenerateLicenseName(string extension)
        {
            string filename = Path.GetRandomFileName();
            return "TPLic" + filename.Split('.')[0] + ".lic";
        }

        /// <summary>
        /// Reads from the write directory (user folder), not the read directory, so licences found
        /// only in the common folder are left out.
        /// </summary>
        public List<LicenseForUser> GetLicenses()
        {
            return ReadLocalLicenses(GetLicFiles(_licenseWriteDirectory));
        }

        /// <summary>
        /// A plus licence has both Reader and SpeechWhileTyping set. Each plus licence is inserted
        /// at index 0, so plus licences come out in reverse order and the others keep theirs: [A,
        /// P1, B, P2] becomes [P2, P1, A, B].
        /// </summary>
        private List<LicenseForUser> SortPlusLicenseFirst(List<LicenseForUser> licenses)
        {
            List<LicenseForUser> sorted = new List<LicenseForUser>();
            foreach (LicenseForUser license in licenses)
            {
                if (IsPlussLicense(license))
                    sorted.Insert(0, license);
                else
                    sorted.Add(license);
            }

            return sorted;
        }

        public string[] GetLicFiles(string directory)
        {
            return Directory.GetFiles(directory, "*.lic", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Shared licences in the common folder, used by LoadLocalLicense only when the read
        /// directory has no .lic files.
        /// </summary>
        public string[] GetSharedLicFiles()
        {
            return Directory.GetFiles(_textpilotCommonDataFolder, "*.shl", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// A file that cannot be opened, or has fewer than two lines, is skipped: ReadLine returns
        /// null and Trim throws into the catch. Each licence is tagged with its file name.
        /// </summary>
        private List<LicenseForUser> ReadLocalLicenses(string[] filenames)
        {
            var result = new List<LicenseForUser>();

            foreach (var filename in filenames)
            {
                LicenseForUser license = null;
                FileStream fs = null;
                StreamReader reader = null;
                try
                {
                    fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    reader = new StreamReader(fs);

                    var name = reader.ReadLine().Trim();
                    var key = reader.ReadLine().Trim();

                    license = new LicenseForUser(name, key);
                    license.Tag = Path.GetFileName(filename);
                }
                catch (Exception e)
                {
                    CloseIO(reader, fs);
                    continue;
                }
                CloseIO(reader, fs);

                result.Add(license);

            }

            return SortPlusLicenseFirst(result);
        }

        /// <summary>
        /// Any failure during the deletes is swallowed, and SyncLicense still runs. Because the
        /// synced marker is gone, the merged key of the remaining licences is uploaded when logged
        /// in.
        /// </summary>
        public void DeleteLicense(string tag)
        {
            try
            {
                File.Delete(_licenseWriteDirectory + "\\" + tag);
                File.Delete(_licenseWriteDirectory + "\\" + _LICENSE_IS_SYNCED_FILE);
                File.Delete(_licenseWriteDirectory + "\\" + _SLI_UP_TO_DATE_FILE);

            }
            catch (Exception) { }
            SyncLicense();
        }

        private void CloseIO(StreamReader strReader, FileStream fs)
        {
            if (strReader != null) { strReader.Close(); }
            if (fs != null) { fs.Close(); }
        }
        private void CloseIO(StreamWriter strWriter, FileStream fs)
        {
            if (strWriter != null) { strWriter.Close(); }
            if (fs != null) { fs.Close(); }
        }

        public bool IsSchoolInstall()
        {
            return _isSchoolInstall;
        }
        /// <summary>
        /// The rules are checked in this order. More than one .lic file in the read directory gives
        /// false. No .lic file and no network.ini in either common folder gives false. No .lic file
        /// but a network.ini gives true. Exactly one file gives true only for a school or null
        /// licence. For example, one Correct+Predict licence without Reader gives true.
        /// </summary>
        private void InitIsSchoolInstall()
        {
            var networkIniCommonTP = Directory.GetFiles(_textpilotCommonDataFolder, "network.ini", SearchOption.TopDirectoryOnly);
            var networkIniCommonIxraRel = Directory.GetFiles(_ixrarelCommonDataFolder, "network.ini", SearchOption.TopDirectoryOnly);
            string[] licFilesInReadDir = GetLicFiles(_licenseReadDirectory);

            if (licFilesInReadDir.Length > 1)
            {
                _isSchoolInstall = false;
                return;
            }

            if (licFilesInReadDir.Length == 0 && networkIniCommonTP.Length == 0 && networkIniCommonIxraRel.Length == 0)
            {
                _isSchoolInstall = false;
                return;
            }

            if (licFilesInReadDir.Length == 0)
            {
                _isSchoolInstall = true;
                return;
            }

            if (IsNullOrSchoolLicense(licFilesInReadDir[0]))
                _isSchoolInstall = true;
            else
                _isSchoolInstall = false;
        }
        /// <summary>
        /// A school licence has Correct and Predict but neither Reader nor SpeechWhileTyping; a
        /// null licence also counts. If the file cannot be read, ReadLicenseFile returns null and
        /// the dereference throws out of Initialize.
        /// </summary>
        private bool IsNullOrSchoolLicense(string filepath)
        {
            LicenseForUser licenseForUser = ReadLicenseFile(filepath);
            LicenseOptions licenseOptions = _licenseValidator.PopulateFromLicenseKey(
                licenseForUser.LicenseName, licenseForUser.LicenseKey);

            return (licenseOptions.Correct && licenseOptions.Predict && !licenseOptions.Reader && !licenseOptions.SpeechWhileTyping)
                   || licenseOptions.IsNullLicense();
        }

        private bool IsPlussLicense(LicenseForUser license)
        {
            LicenseOptions licenseOptions = _licenseValidator.PopulateFromLicenseKey(license.LicenseName, license.LicenseKey);
            return licenseOptions.Reader && licenseOptions.SpeechWhileTyping;
        }
        private object IsPlussLicense(string filepath)
        {
            LicenseForUser licenseForUser = ReadLicenseFile(filepath);
            return IsPlussLicense(licenseForUser);
        }

        /// <summary>
        /// Returns null when the file is missing, cannot be opened, or has fewer than two lines.
        /// Lines after the second are not read.
        /// </summary>
        private LicenseForUser ReadLicenseFile(string filepath)
        {
            LicenseForUser license = null;
            FileStream fs = null;
            StreamReader readStream = null;
            try
            {
                fs = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                readStream = new StreamReader(fs);
                var name = readStream.ReadLine().Trim();
                var key = readStream.ReadLine().Trim();

                license = new LicenseForUser(name, key);
            }

            catch (Exception e)
            {
                CloseIO(readStream, fs);
                return null;
            }
            CloseIO(readStream, fs);

            return license;
        }
        /// <summary>
        /// The common folder is read only when it has .lic files and the user folder has none. The
        /// non-short-circuit &amp; scans both folders every time.
        /// </summary>
        private void DetermineLicenseDirectory()
        {
            _licenseWriteDirectory = _usersDirectory;
            if (IsLicensesInDirectory(_textpilotCommonDataFolder) & !IsLicensesInDirectory(_usersDirectory))
                _licenseReadDirectory = _textpilotCommonDataFolder;
            else
                _licenseReadDirectory = _usersDirectory;
        }

        private bool IsLicensesInDirectory(string directory)
        {
            string[] licFilesInDirectory = Directory.GetFiles(directory, "*.lic", SearchOption.TopDirectoryOnly);
            return licFilesInDirectory.Length > 0;
        }

        /// <summary>
        /// Merges every .lic file in the read directory and falls back to the .shl files in the
        /// common folder. Returns null when neither has a readable licence or when the merge
        /// throws. The merge also produces the LicenseOptions stored in LoadedLicense.
        /// </summary>
        public LoadedLicense LoadLocalLicense()
        {
            var localLicenses = ReadLocalLicenses(GetLicFiles(_licenseReadDirectory));

            if (localLicenses.Count == 0)
            {
                localLicenses = ReadLocalLicenses(GetSharedLicFiles());
                if (localLicenses.Count == 0)
                    return null;
            }

            var licenseNames = new List<string>();
            var licenseKeys = new List<string>();
            LicenseOptions options = default(LicenseOptions);

            foreach (LicenseForUser license in localLicenses)
            {
                licenseNames.Add(license.LicenseName);
                licenseKeys.Add(license.LicenseKey);
            }

            string loadedName = null;
            string loadedKey = null;

            try
            {
                _licenseValidator.MergeLicenseKeys(licenseNames.ToArray(), licenseKeys.ToArray(),
                    out loadedName, out loadedKey, out options);
                return new LoadedLicense(loadedName, loadedKey, options);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when TPLic.sli is missing or unreadable. Only the name and key are passed
        /// on, unlike LoadLocalLicense, which also passes options.
        /// </summary>
        public LoadedLicense LoadImportedLicense()
        {
            LicenseForUser importedLicense = ReadImportedLicense();
            if (importedLicense == null) { return null; }
            return new LoadedLicense(importedLicense.LicenseName, importedLicense.LicenseKey);
        }

        /// <summary>
        /// School installs keep their licences in the common folder. Otherwise each .lic file and
        /// the time-left file are moved to the user folder. A failed move, for example when a file
        /// of that name already exists there, is ignored and that file stays. Initialize then
        /// recomputes the read directory from the new layout.
        /// </summary>
        public void MoveLicenseFromCommon()
        {
            if (IsSchoolInstall()) { return; }
            var commonFiles = Directory.GetFiles(_textpilotCommonDataFolder, "*.lic", SearchOption.TopDirectoryOnly);


            foreach (string licenseFile in commonFiles)
            {
                try
                {
                    string filename = Path.GetFileName(licenseFile);
                    File.Move(licenseFile, (_licenseWriteDirectory + "\\" + filename));
                }
                catch (Exception) { }
            }
            try
            {
                // Move file containing "time left"
                string timeFile = "emiftelt.tsc";
                File.Move(_textpilotCommonDataFolder + "\\" + timeFile, (_licenseWriteDirectory + "\\" + timeFile));

            }
            catch (Exception) { }

            Initialize();
        }


        //
        // Sync with server
        // ---------------------------------------------------------------

        public bool SyncLicense()
        {
            if (_networkClient.LoggedIn && !File.Exists(_licenseWriteDirectory + "\\" + _LICENSE_IS_SYNCED_FILE))
            {
                LicenseForUser merged = MergeLicenses(GetLicenses());

                if (merged == null) { return false; }
                if (!_licenseValidator.IsNotDemo(merged.LicenseName, merged.LicenseKey, InstalledMajorVersion)) { return false; }
                SaveLicenseOnServer(merged);

                var file = File.Create(_licenseWriteDirectory + "\\" + _LICENSE_IS_SYNCED_FILE);
                file.Close();

                return true;
            }
            else return false;
        }


        //
        // Getter for license information
        // ---------------------------------------------------------------

        public LoadedLicense LoadLicense()
        {
            if (_networkClient.LoggedIn)
            {
                _loadedLicense = new LoadedLicense(_networkClient.LoginInfo.userLicenseName,
                                                   _networkClient.LoginInfo.userLicenseCode);
                if (_loadedLicense.Valid)
                    SaveServerLicenseAsSli(_loadedLicense);
            }
            else if (File.Exists(_licenseWriteDirectory + "\\" + _SLI_UP_TO_DATE_FILE))
            {
                _loadedLicense = LoadImportedLicense();
            }
            else
            {
                _loadedLicense = LoadLocalLicense();
            }
            return _loadedLicense;
        }
        /// <summary>
        /// Storing the licence and creating the .sli marker lets LoadLicense, when offline, return
        /// the last licence received from the server.
        /// </summary>
        private void SaveServerLicenseAsSli(LoadedLicense loadedLicense)
        {
            LicenseForUser license = new LicenseForUser(
                loadedLicense.LicenseName,
                loadedLicense.LicenseKey);

            SaveImportedLicense(license, _licenseWriteDirectory);

            var file = File.Create(_licenseWriteDirectory + "\\" + _SLI_UP_TO_DATE_FILE);
            file.Close();
        }

        /// <summary>
        /// The plain text is a three-digit name length, then the name, then the key: name "Ola"
        /// with key "K1" gives "003OlaK1". ImportLicense reads exactly three digits, so this
        /// round-trips only for names up to 999 characters.
        /// </summary>
        public void ExportLicense(string filePath)
        {
            var nameLengthStr = _loadedLicense.LicenseName.Length.ToString("D3"); // zero padded to length 3
            var plainText = nameLengthStr + _loadedLicense.LicenseName + _loadedLicense.LicenseKey;

            cEncryptionIOClass.WriteTextToEncryptedFile(_ENCRYPTION_KEY, filePath, plainText);
        }

        /// <summary>
        /// Parses the export format: "003OlaK1" gives name "Ola" (3 characters after the prefix)
        /// and key "K1" (the rest). Any decryption or parse failure returns false, with nothing
        /// written. On success the licence becomes TPLic.sli, and the marker makes offline
        /// LoadLicense use it.
        /// </summary>
        public bool ImportLicense(string filePath)
        {
            try
            {
                var plainText = cEncryptionIOClass.ReadTextFromEncryptedFile(_ENCRYPTION_KEY, filePath);
                Int16 nameLength = Int16.Parse(plainText.Substring(0, 3));
                var name = plainText.Substring(3, nameLength);
                var key = plainText.Substring(nameLength + 3);

                var license = new LicenseForUser(name, key);

                SaveImportedLicense(license, _licenseWriteDirectory);
                var flag = File.Create(_licenseWriteDirectory + "\\" + _SLI_UP_TO_DATE_FILE);
                flag.Close();

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// True whenever TPLic.sli exists, whatever licence it contains.
        /// </summary>
        public bool IsSchoolLicenseImported()
        {
            return File.Exists(_licenseWriteDirectory + "\\" + _IMPORTED_LIC_FILE);
        }

        /// <summary>
        /// Fixed at 2. SyncLicense checks against this version to refuse uploading a demo licence.
        /// </summary>
        public int InstalledMajorVersion
        {
            get { return _installedMajorVersion; }
        }

        public string Version10To20UpgradeInfoLink { get; set; }

        private int _installedMajorVersion = 2;

        /// <summary>
        /// Nothing is written unless CheckLicense accepts the key for majorVersion. Unlike
        /// SaveNewLicense, this leaves both marker files in place, so no upload is triggered.
        /// </summary>
        public void SaveLicense(string name, string key, int majorVersion)
        {

            if (_licenseValidator.CheckLicense(name, key, majorVersion))
            {
                LicenseOptions it = _licenseValidator.PopulateFromLicenseKey(name, key);
                SaveLicenseFile(name, key, it.LicenseNo.ToString());
                Initialize();
                if (it.Time > 0)
                {
                    SaveTimeLeftFile(it.Time * 10 * 60);
                }
            }
        }

        /// <summary>
        /// The major version passed to SaveLicense comes from the key itself.
        /// </summary>
        public void SaveLicenseToFile(string username, string licensekey)
        {
            try
            {
                LicenseOptions options = _licenseValidator.PopulateFromLicenseKey(username, licensekey);
                SaveLicense(username, licensekey, options.MajorVersion);
            }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// Writes a third line with the licence number. ReadLicenseFile and ReadLocalLicenses read
        /// only the first two lines, so it has no effect on loading.
        /// </summary>
        private void SaveLicenseFile(string name, string key, string licenseNo)
        {
            try
            {
                FileStream fs = null;
                StreamWriter sw = null;
                var filename = GenerateLicenseName(".lic");

                fs = new FileStream(_licenseWriteDirectory + "\\" + filename, FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(fs, Encoding.UTF8);
                sw.WriteLine(name);
                sw.WriteLine(key);
                sw.WriteLine(licenseNo);
                sw.Flush();
                sw.Close();
                fs.Close();

            }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// Writes the value as decimal text through a DES encryptor into the read directory,
        /// overwriting any earlier file. On Windows NT it then grants full control to the
        /// well-known World SID. The SID is translated to an account name first because the access
        /// rule is given by name. Other platforms skip the permission step.
        /// </summary>
        private void SaveTimeLeftFile(int time)
        {
            try
            {
                // This provider only holds the key and IV; the encryptor is created from the
                // second provider with those same values.
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                des.Key = Encoding.ASCII.GetBytes(_ENCRYPTION_KEY);
                des.IV = Encoding.ASCII.GetBytes(_ENCRYPTION_KEY);

                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                FileStream fsWriter = new FileStream(_licenseReadDirectory + "\\emiftelt.tsc", FileMode.Create, FileAccess.Write);

                CryptoStream cs = new CryptoStream(fsWriter, provider.CreateEncryptor(des.Key, des.IV), CryptoStreamMode.Write);
                StreamWriter sw = new StreamWriter(cs);
                sw.Write(time);
                sw.Flush();
                sw.Close();
                cs.Close();
                fsWriter.Close();

                if (Environment.OSVersion.Platform != PlatformID.Win32NT) { return; }
                FileSecurity fsSecurity = File.GetAccessControl(_licenseReadDirectory +
                                                                "\\emiftelt.tsc");
                SecurityIdentifier sid =
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                NTAccount acc = (NTAccount)sid.Translate(typeof(NTAccount));
                string worldAccount = acc.ToString();

                fsSecurity.AddAccessRule(
                    new FileSystemAccessRule(worldAccount,
                    FileSystemRights.FullControl,
                    AccessControlType.Allow));

                File.SetAccessControl(_licenseReadDirectory +
                                      "\\emiftelt.tsc", fsSecurity);
            }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// Looks only in the current read directory, so the answer depends on what Initialize last
        /// chose.
        /// </summary>
        public bool TimeLeftFileExists()
        {
            return File.Exists(_licenseReadDirectory + "\\emiftelt.tsc");
        }

        #endregion
    }
}
