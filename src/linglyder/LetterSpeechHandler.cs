/*
 * Speaks a key press through the native lyder function in libLydering.dll, passing the currently
 * selected voice name and the letter-sound flag. Voices are the subfolders of data/voices next to
 * the executable.
 */
using System;
using System.Collections.Generic;
using Scilene.Objects;
using System.Runtime.InteropServices;
using System.IO;

using System.Windows.Forms;

namespace linglyder
{
    public class LetterSpeechHandler : IVoiceNames
    {
        /// <summary>
        /// Entry point is looked up by its exact name, and the voice is passed as a UTF-16 string.
        /// Speak ignores the returned int.
        /// </summary>
        [DllImport("libLydering.dll", SetLastError = false, ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int lyder([MarshalAs(UnmanagedType.LPWStr)]String voice, int vkey, bool wantsLettersound);

        private string _lyderVoice;
        /// <summary>
        /// Defaults to false until SetSpeakLetter is called. It is passed as the third argument of
        /// every lyder call.
        /// </summary>
        private bool _wantsLetter;

        public LetterSpeechHandler(string lyderVoice)
        {
            SelectVoiceByName(lyderVoice);
        }
        public void Speak(int characterKey)
        {
            lyder(_lyderVoice, characterKey, _wantsLetter);
        }

        public void SetSpeakLetter(bool wantsLetter)
        {
            _wantsLetter = wantsLetter;
        }

        public void SelectVoiceByName(string lyderVoice)
        {
            _lyderVoice = lyderVoice;
        }

        /// <summary>
        /// Each voice name is a folder name with any extension removed, so a folder named "nb.v2"
        /// is listed as "nb". A missing or unreadable folder shows a message box and rethrows. An
        /// empty list comes back only when the executable path has no directory.
        /// </summary>
        public List<string> GetInstalledVoices()
        {
            var result = new List<string>();
            var executingAssemblyPath = Path.GetDirectoryName(Application.ExecutablePath);
            if (executingAssemblyPath != null)
            {
                var pathToVoices = Path.Combine(executingAssemblyPath, "data/voices");
                try
                {
                    var voiceDataFolders = new List<string>(Directory.GetDirectories(pathToVoices));

                    foreach (var dataFolder in voiceDataFolders)
                    {
                        var voice = Path.GetFileNameWithoutExtension(dataFolder);

                        if (!String.IsNullOrEmpty(voice))
                            result.Add(voice);
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("Could not find data folder.", "Linglyder error:");
                    throw;
                }
            }
            return result;
        }
    }
}
