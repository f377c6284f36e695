// The host example: loads the plugin assemblies through the BepInEx stand-in, lets the game
// initialise, then plays a script, one action a line, printing what happens.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example <play script | ->");
            return 2;
        }
        TextReader script = args[0] == "-" ? Console.In : File.OpenText(args[0]);
        RoR2Application.LoadContent();
        for (string line; (line = script.ReadLine()) != null;)
        {
            line = line.Split('#')[0].Trim();
            if (line.Length == 0) continue;
            Console.WriteLine("> " + line);
            Play(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }
        return 0;
    }

    static void Play(string[] a)
    {
        switch (a[0])
        {
            case "load":
                string dir = AppContext.BaseDirectory;
                Chainloader.LoadPlugins(a.Skip(1).Select(n => Assembly.LoadFrom(Path.Combine(dir, n + ".dll"))));
                break;
            case "without":
                Resources.Register("prefabs/characterbodies/" + a[1], null);
                break;
            case "init":
                RoR2Application.Init();
                break;
            case "show":
                Show(a);
                break;
            default:
                Console.WriteLine("unknown action: " + a[0]);
                break;
        }
    }

    static void Show(string[] a)
    {
        switch (a[1])
        {
            case "skins":
                GameObject body = BodyCatalog.FindBodyPrefab(a[2]);
                Renderer[] renderers = body.GetComponentsInChildren<Renderer>(true);
                SkinDef[] skins = body.GetComponentInChildren<ModelSkinController>().skins;
                for (int i = 0; i < skins.Length; i++)
                {
                    SkinDef s = skins[i];
                    Console.WriteLine($"skin {i} {s.name} token {s.nameToken} icon {s.icon?.name ?? "none"}");
                    foreach (CharacterModel.RendererInfo r in s.rendererInfos)
                        Console.WriteLine($"  material {r.defaultMaterial?.name} shader {r.defaultMaterial?.shader?.name ?? "none"} on renderer {Array.IndexOf(renderers, r.renderer)}");
                    foreach (SkinDef.MeshReplacement m in s.meshReplacements)
                        Console.WriteLine($"  mesh {m.mesh?.name} on renderer {Array.IndexOf(renderers, m.renderer)}");
                    foreach (SkinDef.MinionSkinReplacement m in s.minionSkinReplacements)
                        Console.WriteLine($"  minion {m.minionBodyPrefab?.name} wears {m.minionSkin?.name}");
                }
                Console.WriteLine("catalog lists: " + string.Join(", ", BodyCatalog.GetBodySkins(BodyCatalog.FindBodyIndex(a[2])).Select(s => s.name)));
                break;
            case "token":
                string language = a.Length > 3 ? a[3] : Language.AllLanguages;
                Console.WriteLine($"{a[2]} ({(language == "" ? "default" : language)}): {Language.GetString(a[2], language)}");
                break;
        }
    }
}
