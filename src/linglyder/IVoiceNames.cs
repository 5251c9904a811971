using System.Collections.Generic;

namespace Scilene.Objects
{
    /// <summary>The installed voices, and the choice of one by name.</summary>
    public interface IVoiceNames
    {
        List<string> GetInstalledVoices();

        void SelectVoiceByName(string lyderVoice);
    }
}
