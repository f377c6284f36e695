// The host example: loads the plugin assemblies through the BepInEx stand-in, lets the game
// initialise, then plays a script, one action a line, printing what happens.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using NS_KingModUtilities;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;

/// <summary>
/// Main reads the script one action per line and hands each action to Play. Play drives the game
/// and input stubs, and Show prints catalog and scene state. Between script lines, the only state
/// the program keeps itself is partner.
/// </summary>
static class Program
{
    /// <summary>
    /// Set by a spawn action whose sixth word is partner, and read by the partner action to request
    /// a duo from that body.
    /// </summary>
    static CharacterBody partner;

    /// <summary>
    /// Parsing uses the invariant culture, so "0.5" reads as one half whatever the machine's
    /// locale.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    /// <summary>
    /// Reads three floats starting at word i. With fewer than three words from i on, it gives the
    /// zero vector: "aim 0 0 1" with i = 1 has length 4 &gt; 3 and yields (0, 0, 1), while a bare
    /// "aim" yields zero.
    /// </summary>
    static Vector3 V(string[] a, int i) => a.Length > i + 2 ? new Vector3(F(a[i]), F(a[i + 1]), F(a[i + 2])) : Vector3.zero;
    /// <summary>
    /// The ultimate slot lives on CharacterModSkillsHandler. Any other name is read by reflection
    /// as the public SkillLocator field of exactly that name, so "primary" works and a misspelt
    /// slot finds no field.
    /// </summary>
    static GenericSkill Slot(CharacterBody body, string slot) => slot == "ultimate" ? body.GetComponent<CharacterModSkillsHandler>().ultimate
        : (GenericSkill)typeof(SkillLocator).GetField(slot).GetValue(body.GetComponent<SkillLocator>());
    /// <summary>
    /// The order matters: press and release turn the index into button names, so primary is skill1
    /// and special is skill4.
    /// </summary>
    static readonly string[] Slots = { "primary", "secondary", "utility", "special" };

    static int Main(string[] args)
    {
        // Exactly one argument is accepted, a script path or "-" for standard input; anything else
        // prints usage and exits with code 2.
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example <play script | ->");
            return 2;
        }
        TextReader script = args[0] == "-" ? Console.In : File.OpenText(args[0]);
        // Content is loaded before the first script line, so every action in the script runs after
        // it.
        RoR2Application.LoadContent();
        for (string line; (line = script.ReadLine()) != null;)
        {
            // Anything after a # is dropped and blank lines are skipped. Each kept line is echoed
            // with "> " first, so its effects print beneath it.
            line = line.Split('#')[0].Trim();
            if (line.Length == 0) continue;
            Console.WriteLine("> " + line);
            // Empty entries are removed, so repeated spaces still give a[0] as the action and the
            // following words as its arguments.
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
                // Each name becomes a dll beside the executable. Naming several in one load line
                // passes them to the chainloader together, so it can order their plugins by
                // dependency across all of them.
                Chainloader.LoadPlugins(a.Skip(1).Select(n => Assembly.LoadFrom(Path.Combine(dir, n + ".dll"))));
                break;
            case "without":
                // Registers null under the body prefab path built from the second word.
                Resources.Register("prefabs/characterbodies/" + a[1], null);
                break;
            case "init":
                RoR2Application.Init();
                break;
            case "show":
                Show(a);
                break;
            case "select":
                // First throws when no survivor def carries the given name.
                CharacterSelectController.SelectSurvivor(SurvivorCatalog.allSurvivorDefs.First(d => d.name == a[1]));
                break;
            case "ready":
                CharacterSelectController.ReadyUp();
                break;
            case "run":
                Run.Start();
                break;
            case "survivor":
                Run.SpawnSurvivor(a[1], V(a, 2));
                break;
            case "spawn":
                // Words 2 to 4 are the position, so any sixth word puts the body on the player
                // team. "spawn X 0 0 0 partner" has length 6, giving a player-team body that is
                // also kept as partner.
                CharacterBody spawned = Run.Spawn(a[1], V(a, 2), a.Length > 5 ? TeamIndex.Player : TeamIndex.Monster);
                if (a.Length > 5 && a[5] == "partner") partner = spawned;
                break;
            case "partner":
                partner.GetComponent<DuoSkillHandler>().RequestDuo();
                break;
            case "aim":
                // Takes the aim direction from words 1 to 3; fewer words set a zero vector.
                Run.player.GetComponent<InputBankTest>().aimDirection = V(a, 1);
                break;
            case "press":
            case "release":
                // Skill slot names press the matching skill button, so "press secondary" gives
                // index 1 and button skill2. Any other word is parsed as a KeyCode name, and
                // Enum.Parse throws on a name it does not know.
                int slot = Array.IndexOf(Slots, a[1]);
                if (slot >= 0) Run.player.GetComponent<InputBankTest>().SetButton("skill" + (slot + 1), a[0] == "press");
                else Input.SetKey(Enum.Parse<KeyCode>(a[1]), a[0] == "press");
                break;
            case "loadout":
                // Sets the variant index directly on the slot's GenericSkill, e.g. "loadout
                // utility 1".
                Slot(Run.player, a[1]).selectedVariant = int.Parse(a[2]);
                break;
            case "wait":
                // Passes the seconds given as the second word to Engine.Run.
                Engine.Run(F(a[1]));
                break;
            case "power":
                Run.player.GetComponent<PowerLevelHandler>().SetPowerLevel(F(a[1]));
                break;
            case "choose":
                // A transformation name may contain spaces, so every word after the action is
                // joined back with single spaces before the lookup.
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex(string.Join(" ", a.Skip(1))));
                break;
            case "hurt":
                // The damage info sets only an amount and BypassArmor, with no attacker.
                Run.player.healthComponent.TakeDamage(new DamageInfo { damage = F(a[1]), damageType = DamageType.BypassArmor });
                break;
            case "ki":
                // KiHandler clamps the value to between zero and its maximum, so "ki 900" with a
                // maximum of 500 leaves 500.
                Run.player.GetComponent<KiHandler>().SetCurrentKi(F(a[1]));
                break;
            default:
                Console.WriteLine("unknown action: " + a[0]);
                break;
        }
    }

    /// <summary>
    /// The second word picks the report. An unknown report prints nothing, unlike an unknown action
    /// in Play.
    /// </summary>
    static void Show(string[] a)
    {
        switch (a[1])
        {
            case "skins":
                GameObject body = BodyCatalog.FindBodyPrefab(a[2]);
                // Inactive renderers are included, so the indices printed below count every
                // renderer. A skin renderer outside this array prints -1.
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
                // Prints the catalog's skin names for the same body, to compare with the list read
                // from its ModelSkinController.
                Console.WriteLine("catalog lists: " + string.Join(", ", BodyCatalog.GetBodySkins(BodyCatalog.FindBodyIndex(a[2])).Select(s => s.name)));
                break;
            case "body":
                // With a third word, the body is found by name among scene objects, and First
                // throws if none matches; otherwise the player's body is shown.
                CharacterBody b = a.Length > 2 ? Engine.SceneObjects.Select(g => g.GetComponent<CharacterBody>()).First(x => x != null && x.name == a[2]) : Run.player;
                KiHandler ki = b.GetComponent<KiHandler>();
                Console.WriteLine($"{b.name} level {b.level} health {b.healthComponent.health:0.#}/{b.maxHealth:0.#} regen {b.regen:0.##} armor {b.armor:0.#} damage {b.damage:0.##} "
                    + $"speed {b.moveSpeed:0.##} attack speed {b.attackSpeed:0.##} jump {b.jumpPower:0.#} x{b.maxJumpCount} at {b.transform.position} state {b.GetComponent<EntityStateMachine>().state?.GetType().Name}"
                    + (ki != null ? $" Ki {ki.GetCurrentKi():0.#}/{ki.GetMaxKi():0.#} power {b.GetComponent<PowerLevelHandler>().GetPowerLevel():n0} form {b.GetComponent<TransformationHandler>().GetCurrentTransformation()?.GetName() ?? "Base Form"}" : ""));
                Console.WriteLine("  components: " + string.Join(", ", b.GetComponents<Component>().Select(c => c.GetType().Name)));
                break;
            case "survivors":
                foreach (SurvivorDef d in SurvivorCatalog.allSurvivorDefs)
                {
                    CharacterBody body2 = d.bodyPrefab.GetComponent<CharacterBody>();
                    Console.WriteLine($"survivor {d.name} body {d.bodyPrefab.name} ({Language.GetString(body2.baseNameToken, "en")}) icon {body2.portraitIcon?.name} display {d.displayPrefab.name}");
                    Console.WriteLine("  body components: " + string.Join(", ", d.bodyPrefab.GetComponents<Component>().Select(c => c.GetType().Name)));
                    Console.WriteLine("  display components: " + string.Join(", ", d.displayPrefab.GetComponents<Component>().Select(c => c.GetType().Name)));
                    Console.WriteLine($"  stats: health {body2.baseMaxHealth} +{body2.levelMaxHealth} regen {body2.baseRegen} +{body2.levelRegen} armor {body2.baseArmor} damage {body2.baseDamage} +{body2.levelDamage} speed {body2.baseMoveSpeed} jump {body2.baseJumpPower} x{body2.baseJumpCount}");
                }
                break;
            case "skills":
                // With a body name, the prefab's skills are shown; otherwise those of the player's
                // live body.
                CharacterBody sb = a.Length > 2 ? BodyCatalog.FindBodyPrefab(a[2]).GetComponent<CharacterBody>() : Run.player;
                SkillLocator.PassiveSkill passive = sb.GetComponent<SkillLocator>().passiveSkill;
                Console.WriteLine($"passive {passive.skillNameToken} icon {passive.icon?.name}: {passive.skillDescriptionToken}");
                foreach (string slotName in Slots.Append("ultimate"))
                {
                    GenericSkill gs = Slot(sb, slotName);
                    // Prints "none" when the slot has no skill def, as after SetUltimateSkill with
                    // a name no variant has, which selects index -1.
                    Console.WriteLine($"{slotName}: {gs.skillFamily.variants.Length} variants, selected {gs.skillDef?.skillName ?? "none"}");
                    foreach (SkillFamily.Variant v in gs.skillFamily.variants)
                        Console.WriteLine($"  {v.skillDef?.skillName} icon {v.skillDef?.icon?.name} Ki {(v.skillDef as CharacterModSkillDef)?.kiCost} state {v.skillDef?.activationState.stateType?.Name}: {v.skillDef?.skillDescriptionToken}");
                }
                break;
            case "projectile":
                GameObject p = ProjectileCatalog.GetProjectilePrefab(ProjectileCatalog.FindProjectileIndex(a[2]));
                // A name missing from the catalog ends the report before any component is read.
                if (p == null) { Console.WriteLine($"projectile {a[2]}: not in the catalog"); break; }
                ProjectileImpactExplosion impact = p.GetComponent<ProjectileImpactExplosion>();
                Console.WriteLine($"projectile {a[2]} index {(int)ProjectileCatalog.FindProjectileIndex(a[2])}: collision radius {p.GetComponent<SphereCollider>().radius} blast radius {impact.blastRadius} "
                    + $"ghost {p.GetComponent<ProjectileController>().ghostPrefab?.name} impact {impact.impactEffect?.name} on destroy {(p.GetComponent<OnProjectileDestroyComponent>()?.ExplosionFX?.name ?? "nothing")}");
                break;
            case "transformations":
                CharacterModData cmd = CharacterModDataManager.GetCharacterNameData(a[2]);
                Console.WriteLine($"valid ({cmd.ValidMainTransformationsIndexes.Count}): " + string.Join(", ", cmd.ValidMainTransformationsIndexes.Select(i => TransformationBank.GetLoadedTransformation(i).GetName())));
                // The defaults line reads the chosen list only after
                // SetupDefaultRuntimeTransformationIndexes has run for that character.
                TransformationBank.SetupDefaultRuntimeTransformationIndexes(a[2]);
                Console.WriteLine($"defaults ({TransformationBank.ChosenRuntimeTransformationIndexes.Count}): " + string.Join(", ", TransformationBank.ChosenRuntimeTransformationIndexes.Select(i => TransformationBank.GetLoadedTransformation(i).GetName())));
                break;
            case "registrations":
                // Each handler is printed as Type.Method, in invocation order.
                Console.WriteLine("run reset: " + string.Join(", ", MainPlugin.s_delegate_ResetStaticCharacterValues.GetInvocationList().Select(d => d.Method.DeclaringType.Name + "." + d.Method.Name)));
                Console.WriteLine("HUD elements: " + string.Join(", ", UIManager.s_delegate_AddAdditionalUIElements.GetInvocationList().Select(d => d.Method.DeclaringType.Name + "." + d.Method.Name)));
                Console.WriteLine("duo skills: " + string.Join(", ", DuoSkillManager.Registrations.Select(r => $"{r.skillName} for {r.characterName}: {r.state.Name}")));
                break;
            case "hud":
                foreach (UI_Element e in UIManager.Get().Elements)
                {
                    // For each HUD element, finds its Main child to report whether it is shown,
                    // and the colour of the MajinImage image beneath it.
                    Transform main = MainPlugin.FindTransformRecursive(e.GetGameObject().transform, "Main");
                    Console.WriteLine($"{e.GetType().Name} in {e.GetGameObject().transform.parent.name}: shown {main.gameObject.activeSelf}, image {MainPlugin.FindTransformRecursive(main, "MajinImage").GetComponent<UnityEngine.UI.Image>().color}");
                }
                break;
            case "overlay":
                // Lists each drawn texture with its alpha to two decimals, or "nothing" when the
                // list is empty.
                Console.WriteLine("overlay: " + (GUI.Drawn.Count == 0 ? "nothing" : string.Join(", ", GUI.Drawn.Select(d => $"{d.texture.name} alpha {d.color.a:0.##}"))));
                break;
            case "display":
                Console.WriteLine($"display {CharacterSelectController.display.name} turned {CharacterSelectController.display.transform.rotation}");
                break;
            case "object":
                // Searches the player's swapped-in model recursively for the transform named by
                // the third word.
                Transform found = MainPlugin.FindTransformRecursive(Run.player.GetComponent<CharacterModelSwapBase>().GetModel().transform, a[2]);
                Console.WriteLine($"{a[2]} shown {found.gameObject.activeSelf}");
                break;
            case "camera":
                Console.WriteLine($"camera at {CameraRigController.instance.localCameraPos}");
                break;
            case "fx":
                Animator animator = Run.player.GetComponent<CharacterDirection>().modelAnimator;
                // Prints both hand bones, then every scene object whose name ends in FX(Clone), so
                // effects can be checked against the hands.
                Console.WriteLine($"hands at {animator.GetBoneTransform(HumanBodyBones.LeftHand).position} and {animator.GetBoneTransform(HumanBodyBones.RightHand).position}");
                foreach (GameObject g in Engine.SceneObjects.Where(g => g.name.EndsWith("FX(Clone)")))
                    Console.WriteLine($"  {g.name} at {g.transform.position}");
                break;
            case "token":
                // Without a fourth word, Language.AllLanguages is used; an empty language prints
                // as "default".
                string language = a.Length > 3 ? a[3] : Language.AllLanguages;
                Console.WriteLine($"{a[2]} ({(language == "" ? "default" : language)}): {Language.GetString(a[2], language)}");
                break;
        }
    }
}
