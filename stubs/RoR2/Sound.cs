// Stand-in for the game's sound engine: banks list their event names, an event's id is the
// 32-bit FNV-1 hash of its lower-cased name, and posting an id reports the event it names.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class AkSoundEngine
{
    static readonly Dictionary<uint, string> events = new Dictionary<uint, string>();
    static uint lastPlayingId;

    public static uint GetIDFromString(string name)
    {
        uint hash = 2166136261;
        foreach (byte b in Encoding.UTF8.GetBytes(name.ToLowerInvariant())) hash = (hash * 16777619) ^ b;
        return hash;
    }

    /// <summary>Loads a bank: one event name a line.</summary>
    public static void LoadBank(byte[] bank)
    {
        foreach (string line in Encoding.UTF8.GetString(bank).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            events[GetIDFromString(line)] = line;
    }

    public static uint PostEvent(uint eventId, GameObject gameObject)
    {
        if (!events.TryGetValue(eventId, out string eventName))
        {
            Debug.LogWarning($"[sound] event id {eventId} is in no loaded bank");
            return 0;
        }
        Debug.Log($"[sound] {eventName} on {(gameObject ? gameObject.name : "nothing")}");
        return ++lastPlayingId;
    }

    public static void StopPlayingID(uint playingId) => Debug.Log($"[sound] stop #{playingId}");
}
