// Stand-in for parts of the game that the plugins import but whose members they do not call.
namespace RoR2.Networking
{
    /// <summary>The game's network session; a single-player host here.</summary>
    public static class NetworkSession { }
}

namespace RoR2.CharacterSpeech
{
    /// <summary>The game's character speech system; nothing here speaks through it.</summary>
    public static class CharacterSpeechSystem { }
}
