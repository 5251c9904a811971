/*
 * Turns licence options into a 24-hex-digit key and back again. LisensGen packs the options into
 * eight bytes and appends four bytes of a SHA-256 hash over a fixed salt, the licence name and
 * those bytes, so a key checks only for the name it was made for. LisensValidator reverses this in
 * TryDecode, calling the same CheckValue to recompute the check bytes. Its public methods test the
 * decoded options, or join several licences and generate one new key through LisensGen.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace LisensGen
{
    /// <summary>
    /// Only the low 8 bits of MajorVersion and the low 16 bits of Time survive a round trip through
    /// a key.
    /// </summary>
    public class LicenseOptions
    {
        public int Time;
        public bool Correct;
        public bool Predict;
        public bool Reader;
        public bool SpeechWhileTyping;
        public int LicenseNo;
        public int MajorVersion;

        /// <summary>
        /// True when every field holds its default, as in what PopulateFromLicenseKey returns for a
        /// key that does not check.
        /// </summary>
        public bool IsNullLicense()
        {
            return Time == 0 && !Correct && !Predict && !Reader && !SpeechWhileTyping && LicenseNo == 0 && MajorVersion == 0;
        }
    }

    /// <summary>
    /// Makes licence keys. A key is the licence options (major version, features, time, licence
    /// number) followed by a check value that binds them to the licence name, written as hex in
    /// groups of four.
    /// </summary>
    public class LisensGen
    {
        private const string _CHECK_SALT = "LisensGen/1";
        internal const int PAYLOAD_LENGTH = 8;
        internal const int CHECK_LENGTH = 4;

        public string GetLicenseKey(string licenseName, LicenseOptions options)
        {
            // Payload layout: byte 0 is the major version and byte 1 holds the feature bits
            // (Correct 1, Predict 2, Reader 4, SpeechWhileTyping 8). Bytes 2 and 3 hold Time and
            // bytes 4 to 7 hold LicenseNo, both in BitConverter's machine byte order. The casts
            // truncate in the default unchecked context, so Time 70000 is stored as 4464.
            byte[] payload = new byte[PAYLOAD_LENGTH];
            payload[0] = (byte)options.MajorVersion;
            payload[1] = (byte)((options.Correct ? 1 : 0) | (options.Predict ? 2 : 0) | (options.Reader ? 4 : 0) | (options.SpeechWhileTyping ? 8 : 0));
            BitConverter.GetBytes((ushort)options.Time).CopyTo(payload, 2);
            BitConverter.GetBytes(options.LicenseNo).CopyTo(payload, 4);

            // Twelve bytes give 24 hex digits in six groups of four. For version 2, Correct and
            // Predict, Time 0 and LicenseNo 1 on a little-endian machine, the key starts
            // 0203-0000-0100-0000, followed by two groups of check value.
            string hex = BitConverter.ToString(Concat(payload, CheckValue(licenseName, payload))).Replace("-", "");
            var groups = new List<string>();
            for (int i = 0; i < hex.Length; i += 4)
            {
                groups.Add(hex.Substring(i, 4));
            }
            return String.Join("-", groups);
        }

        /// <summary>
        /// Changing the salt or the name changes every key, and the name counts exactly, case and
        /// spaces included.
        /// </summary>
        internal static byte[] CheckValue(string licenseName, byte[] payload)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Concat(Encoding.UTF8.GetBytes(_CHECK_SALT + "|" + licenseName + "|"), payload));
                byte[] check = new byte[CHECK_LENGTH];
                Array.Copy(hash, check, CHECK_LENGTH);
                return check;
            }
        }

        private static byte[] Concat(byte[] first, byte[] second)
        {
            byte[] result = new byte[first.Length + second.Length];
            first.CopyTo(result, 0);
            second.CopyTo(result, first.Length);
            return result;
        }
    }

    public class LisensValidator
    {
        /// <summary>
        /// The options a key carries, or options with nothing set when the key does not check for
        /// the name.
        /// </summary>
        public LicenseOptions PopulateFromLicenseKey(string licenseName, string licenseKey)
        {
            LicenseOptions options;
            return TryDecode(licenseName, licenseKey, out options) ? options : new LicenseOptions();
        }

        /// <summary>
        /// The key must carry exactly this major version, so a key for a higher version fails too.
        /// </summary>
        public bool CheckLicense(string licenseName, string licenseKey, int majorVersion)
        {
            LicenseOptions options;
            return TryDecode(licenseName, licenseKey, out options) && options.MajorVersion == majorVersion;
        }

        public bool IsNotDemo(string licenseName, string licenseKey, int majorVersion)
        {
            LicenseOptions options;
            return TryDecode(licenseName, licenseKey, out options) && options.MajorVersion == majorVersion && options.Time == 0;
        }

        public void MergeLicenseKeys(string[] licenseNames, string[] licenseKeys, out string mergedName, out string mergedKey)
        {
            LicenseOptions mergedOptions;
            MergeLicenseKeys(licenseNames, licenseKeys, out mergedName, out mergedKey, out mergedOptions);
        }

        /// <summary>
        /// Joins the features of every name and key pair that checks, leaving out the others. An
        /// unlimited licence makes the merge unlimited. The merged key checks for the names joined
        /// with " + "; with no pair left, name and key are empty and the options have nothing set.
        /// </summary>
        public void MergeLicenseKeys(string[] licenseNames, string[] licenseKeys, out string mergedName, out string mergedKey, out LicenseOptions mergedOptions)
        {
            mergedOptions = new LicenseOptions();
            var names = new List<string>();
            bool unlimited = false;

            // Pairs are read by the same index, so licenseKeys must be at least as long as
            // licenseNames. A pair whose key does not check adds neither its name nor its
            // features.
            for (int i = 0; i < licenseNames.Length; i++)
            {
                LicenseOptions options;
                if (!TryDecode(licenseNames[i], licenseKeys[i], out options)) { continue; }

                // A repeated name is listed once, so two valid "school" keys merge under "school".
                if (!names.Contains(licenseNames[i])) { names.Add(licenseNames[i]); }
                mergedOptions.Correct |= options.Correct;
                mergedOptions.Predict |= options.Predict;
                mergedOptions.Reader |= options.Reader;
                mergedOptions.SpeechWhileTyping |= options.SpeechWhileTyping;
                // Version takes the highest seen, and LicenseNo keeps the first non-zero one, so
                // keys numbered 0, 5 and 3 merge to 5.
                mergedOptions.MajorVersion = Math.Max(mergedOptions.MajorVersion, options.MajorVersion);
                mergedOptions.Time = Math.Max(mergedOptions.Time, options.Time);
                mergedOptions.LicenseNo = mergedOptions.LicenseNo == 0 ? options.LicenseNo : mergedOptions.LicenseNo;
                unlimited |= options.Time == 0;
            }

            // This is applied after the loop because Math.Max lets a timed licence outrank an
            // unlimited one: Time 30 and 0 give 30 in the loop, then 0 here.
            if (unlimited) { mergedOptions.Time = 0; }
            mergedName = String.Join(" + ", names);
            // The merged key is made for the joined name, so it checks only with that exact
            // string, such as "school + reader".
            mergedKey = names.Count == 0 ? "" : new LisensGen().GetLicenseKey(mergedName, mergedOptions);
        }

        private bool TryDecode(string licenseName, string licenseKey, out LicenseOptions options)
        {
            options = null;
            // A null key counts as empty. Dashes are removed wherever they stand, so grouping does
            // not matter, and anything other than exactly 24 hex digits is rejected.
            string hex = (licenseKey ?? "").Replace("-", "");
            int length = LisensGen.PAYLOAD_LENGTH + LisensGen.CHECK_LENGTH;
            if (hex.Length != 2 * length) { return false; }

            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                if (!Byte.TryParse(hex.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber, null, out bytes[i])) { return false; }
            }

            byte[] payload = new byte[LisensGen.PAYLOAD_LENGTH];
            Array.Copy(bytes, payload, payload.Length);
            // One differing check byte rejects the key, leaving options null.
            byte[] check = LisensGen.CheckValue(licenseName, payload);
            for (int i = 0; i < check.Length; i++)
            {
                if (check[i] != bytes[payload.Length + i]) { return false; }
            }

            // Time is read unsigned, from 0 to 65535, while LicenseNo is read signed and can come
            // back negative.
            options = new LicenseOptions
            {
                MajorVersion = payload[0],
                Correct = (payload[1] & 1) != 0,
                Predict = (payload[1] & 2) != 0,
                Reader = (payload[1] & 4) != 0,
                SpeechWhileTyping = (payload[1] & 8) != 0,
                Time = BitConverter.ToUInt16(payload, 2),
                LicenseNo = BitConverter.ToInt32(payload, 4)
            };
            return true;
        }
    }
}
