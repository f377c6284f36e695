// Stand-in for the game's generated hook assembly: events that wrap a game method, each hook
// receiving the original (or the next hook) to call; the last hook added runs first.
using System;
using System.Collections.Generic;

namespace On.RoR2
{
    public static class BodyCatalog
    {
        public delegate void orig_Init();
        public delegate void hook_Init(orig_Init orig);
        static readonly List<hook_Init> hooks = new List<hook_Init>();

        public static event hook_Init Init { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Run(orig_Init original)
        {
            orig_Init call = original;
            foreach (hook_Init hook in hooks) { orig_Init inner = call; call = () => hook(inner); }
            call();
        }
    }

    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        static readonly List<hook_RecalculateStats> hooks = new List<hook_RecalculateStats>();

        public static event hook_RecalculateStats RecalculateStats { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Run(orig_RecalculateStats original, global::RoR2.CharacterBody self)
        {
            orig_RecalculateStats call = original;
            foreach (hook_RecalculateStats hook in hooks) { orig_RecalculateStats inner = call; call = s => hook(inner, s); }
            call(self);
        }
    }
}
