/*
 * Clones the vanilla Lox into the CG-350 and reshapes the clone into a scooter once vanilla
 * creatures are available. Init must run first: it registers the translations and subscribes
 * AddCreature, which unsubscribes itself and registers the creature. Configure then applies the
 * config speeds and health, and strips the Lox's looks, sounds, drops and breeding. It also
 * rebuilds the hull and trample box, mounts the scooter model, and adds a driver saddle, a basket
 * container and, when the model has one, a sidecar seat and trunk. The Harmony patches below act
 * only on objects that IsScooter accepts and hand every other object back to the original method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimScooter
{
    /// <summary>
    /// Registers the CG-350 creature (body only: the rider is bound to the seat)
    /// and retunes it.
    /// </summary>
    internal static class ScooterSetup
    {
        /// <summary>
        /// Also the prefix IsScooter matches, so instances whose Unity names gain a "(Clone)"
        /// suffix still match.
        /// </summary>
        public const string PrefabName = "CG350_Scooter";
        public const string ModelAsset = "CG350";
        public const string SaddleName = "CG350_Saddle";

        /// <summary>
        /// Set by AddCreature after registration; stays null if registration threw.
        /// </summary>
        public static GameObject Prefab;

        public static void Init()
        {
            // These keys back the $cg350_* tokens used on the creature, saddle, basket and hover
            // text below.
            CustomLocalization loc = LocalizationManager.Instance.GetLocalization();
            loc.AddTranslation("English", new Dictionary<string, string>
            {
                { "cg350_name",           "Comfort-Glide CG-350 Elite" },
                { "cg350_desc",           "4-wheel mid-size mobility scooter. 4.25 mph. 300 lb capacity. Delta tiller. Front basket included." },
                { "cg350_ride",           "Ride" },
                { "cg350_pet",            "Admire" },
                { "cg350_charge",         "Charge" },
                { "cg350_basket",         "Front basket" },
                { "cg350_storage_open",   "Someone has the storage open" },
            });

            // The clone needs the vanilla Lox prefab, which is only available once this event
            // fires.
            CreatureManager.OnVanillaCreaturesAvailable += AddCreature;
        }

        /// <summary>
        /// An effect list built from vanilla prefabs, found by name in the prefab
        /// cache. A missing name is skipped with a warning, not fatal.
        /// </summary>
        internal static EffectList Effects(params string[] names)
        {
            // Example: Effects("vfx_HitSparks", "no_such_prefab") logs one warning and returns a
            // list with a single entry; with no names it returns an empty list.
            var list = new List<EffectList.EffectData>();
            foreach (string name in names)
            {
                GameObject prefab = PrefabManager.Cache.GetPrefab<GameObject>(name);
                if (prefab == null)
                {
                    Plugin.Log.LogWarning("CG-350: vanilla effect missing: " + name);
                    continue;
                }
                list.Add(new EffectList.EffectData { m_prefab = prefab, m_enabled = true });
            }
            return new EffectList { m_effectPrefabs = list.ToArray() };
        }

        private static void AddCreature()
        {
            // Unsubscribing first means a second raise of the event cannot register or configure
            // the creature twice.
            CreatureManager.OnVanillaCreaturesAvailable -= AddCreature;

            // Any exception is logged and swallowed, leaving Prefab null or half configured while
            // the game carries on without a usable scooter.
            try
            {
                Assets.ConvertMaterialsToVanilla();

                var creatureConfig = new CreatureConfig
                {
                    Name = "$cg350_name",
                };

                // Configure relies on the Lox's components: Character, MonsterAI, Tameable and the
                // root CapsuleCollider are used without null checks.
                var creature = new CustomCreature(PrefabName, "Lox", creatureConfig);
                CreatureManager.Instance.AddCreature(creature);
                Prefab = creature.Prefab;
                Configure(Prefab);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Failed to register the scooter creature: " + e);
            }
        }

        public static bool IsScooter(Component c)
        {
            // Uses transform.root, so any child component (the saddle, the basket container)
            // identifies its scooter; a null component returns false.
            return c != null && c.transform.root.name.StartsWith(PrefabName, StringComparison.Ordinal);
        }

        private static void Configure(GameObject prefab)
        {
            Character monster = prefab.GetComponent<Character>();
            monster.m_name = "$cg350_name";
            // The config values are read once here, when the prefab is built; walk and base speed
            // share the tortoise value, and the hare value is the run speed.
            monster.m_speed = ScooterConfig.TortoiseSpeed.Value;
            monster.m_walkSpeed = ScooterConfig.TortoiseSpeed.Value;
            monster.m_runSpeed = ScooterConfig.HareSpeed.Value;
            monster.m_turnSpeed = 130f;
            monster.m_runTurnSpeed = 110f;
            monster.m_acceleration = 0.25f;

            monster.m_jumpForce = 9f;
            monster.m_jumpForceForward = 2f;

            monster.m_health = ScooterConfig.Health.Value;

            // Crouching moves at the tortoise speed rather than the Lox's crouch speed.
            monster.m_crouchSpeed = monster.m_walkSpeed;
            monster.m_swimSpeed = 0.6f;

            // The catalog has no headgear or harness, only a Delta tiller, a front
            // basket, a headlight and turn signals: it wears nothing and carries
            // no weapon.
            Humanoid humanoid = prefab.GetComponent<Humanoid>();
            if (humanoid != null)
            {
                // Empty arrays rather than null, so nothing is equipped or picked at random.
                humanoid.m_defaultItems = Array.Empty<GameObject>();
                humanoid.m_randomWeapon = Array.Empty<GameObject>();
                humanoid.m_randomArmor = Array.Empty<GameObject>();
                humanoid.m_randomShield = Array.Empty<GameObject>();
            }

            MonsterAI ai = prefab.GetComponent<MonsterAI>();
            // Idle sounds are removed; a zero wander range with a long interval keeps the
            // riderless scooter in place, and an empty food list means it eats nothing.
            ai.m_idleSound = new EffectList();
            ai.m_idleSoundChance = 0f;
            ai.m_randomMoveRange = 0f;
            ai.m_randomMoveInterval = 1000f;
            ai.m_attackPlayerObjects = false;
            ai.m_consumeItems = new List<ItemDrop>();

            // Metal sparks and cart sounds replace the Lox's hit and death effects; names missing
            // from the cache are dropped by Effects.
            monster.m_hitEffects = Effects("vfx_HitSparks", "sfx_cart_hit");
            monster.m_critHitEffects = Effects("vfx_HitSparks", "sfx_cart_hit");
            monster.m_backstabHitEffects = Effects("vfx_HitSparks", "sfx_cart_hit");
            monster.m_deathEffects = Effects("vfx_damaged_cart", "vfx_HitSparks", "sfx_metalbars_break", "sfx_cart_hit");
            monster.m_hideHud = true;
            monster.m_jumpEffects = new EffectList();
            ai.m_alertedEffects = new EffectList();
            ai.m_wakeupEffects = new EffectList();
            ai.m_sleepEffects = new EffectList();

            // Tamed from spawn with zero taming time, not commandable and no saddle drop on death;
            // the "tame" hover text becomes the Admire prompt.
            Tameable tameable = prefab.GetComponent<Tameable>();
            tameable.m_tamedEffect = new EffectList();
            tameable.m_sootheEffect = new EffectList();
            tameable.m_petEffect = new EffectList();
            tameable.m_startsTamed = true;
            tameable.m_commandable = false;
            tameable.m_dropSaddleOnDeath = false;
            tameable.m_tamingTime = 0f;
            tameable.m_tameText = "$cg350_pet";

            MovementDamage md = prefab.GetComponent<MovementDamage>();
            if (md != null)
            {
                // Disabled rather than destroyed, so the component is still present on the prefab.
                md.enabled = false;
            }

            // A Lox drops hide, meat and a fang when you loot it.
            CharacterDrop drop = prefab.GetComponent<CharacterDrop>();
            if (drop != null)
            {
                // Clearing the list leaves the component in place but nothing to loot.
                drop.m_drops.Clear();
            }

            Procreation proc = prefab.GetComponent<Procreation>();
            if (proc != null)
            {
                // DestroyImmediate removes the component at once, so later GetComponent calls in
                // this method no longer see it.
                UnityEngine.Object.DestroyImmediate(proc);
            }

            // The Lox ships a saddle child; take its mount icon, then hide it.
            Sadle loxSaddle = prefab.GetComponentInChildren<Sadle>(true);
            // The icon is read before the Lox saddle is hidden and handed to the new saddle below;
            // it is null if the Lox had no saddle.
            Sprite mountIcon = loxSaddle != null ? loxSaddle.m_mountIcon : null;
            if (loxSaddle != null)
            {
                loxSaddle.gameObject.SetActive(false);
            }

            // Strip the Lox mesh; we add our own scooter model below.
            foreach (Renderer r in prefab.GetComponentsInChildren<Renderer>(true))
            {
                // Particle renderers are skipped here; their objects are deactivated by the
                // particle loop further down.
                if (r is ParticleSystemRenderer) continue;
                r.enabled = false;
            }

            FootStep step = prefab.GetComponentInChildren<FootStep>(true);
            if (step != null)
            {
                // Clearing the effect list silences hoof-step effects.
                step.m_effects.Clear();
            }

            // Lox steam and gas puffs.
            foreach (ParticleSystem ps in prefab.GetComponentsInChildren<ParticleSystem>(true))
            {
                ps.gameObject.SetActive(false);
            }

            // Collision: widen the trample box instead of deleting it. The Lox's
            // trample damages anything in the box (NotEnemy filter), so having no
            // hull means rolling into things is free. Keep the hull and pay for
            // the contact.
            CapsuleCollider hull = prefab.GetComponent<CapsuleCollider>();
            // One factor scales the hull, trample box, saddle, seat colliders and sidecar hop
            // together; changing it resizes all of them.
            float hullScale = 1.2f;

            foreach (Collider c in prefab.GetComponentsInChildren<Collider>(true))
            {
                // Root colliders are skipped: the root CapsuleCollider is kept as the hull and
                // resized below.
                if (c.gameObject == prefab) continue;
                if (c.name == "RunHitDamager" || c.name == "TrampleBox")
                {
                    foreach (Component comp in c.gameObject.GetComponents<Component>())
                    {
                        if (comp is Aoe aoe)
                        {
                            // Chop and pickaxe damage let the box hurt trees and rocks; with
                            // triggerEnterOnly false it keeps hitting while overlapping, and
                            // damageSelf 0 spares the scooter.
                            aoe.m_damage.m_chop = 90f;
                            aoe.m_damage.m_pickaxe = 30f;
                            aoe.m_triggerEnterOnly = false;
                            aoe.m_damageSelf = 0f;
                        }
                    }
                    // Both Lox damager names end up as TrampleBox.
                    c.gameObject.name = "TrampleBox";
                    if (c is BoxCollider box)
                    {
                        c.transform.localPosition = Vector3.zero;
                        c.transform.localRotation = Quaternion.identity;
                        box.center = new Vector3(0f, 0.5f * hullScale, 0f);
                        // With hullScale 1.2 the box is 2.88 x 1.2 x 1.56, centred 0.6 up from the
                        // root, which puts its bottom at ground level.
                        box.size = new Vector3(2.4f, 1.0f, 1.3f) * hullScale;
                        box.isTrigger = true;
                    }
                    else
                    {
                        // A damager that is not a box is removed rather than reshaped.
                        UnityEngine.Object.DestroyImmediate(c);
                    }
                }
                else
                {
                    // Every other child collider is removed, so the hull and trample box are the
                    // only Lox colliders left.
                    UnityEngine.Object.DestroyImmediate(c);
                }
            }

            // With hullScale 1.2: radius 0.432, height 1.44 and centre 0.72, so the capsule runs
            // from the ground to 1.44.
            hull.radius = 0.36f * hullScale;
            hull.height = 1.2f * hullScale;
            hull.center = new Vector3(0f, 0.6f * hullScale, 0f);

            Rigidbody rb = prefab.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.mass = 400f;
            }

            GameObject modelPrefab = Assets.Prefab(ModelAsset);
            // The model's own authored rotation is kept and the yaw is applied on top of it; the
            // scale multiplies the model's local scale from 1 to ModelScale.
            GameObject model = UnityEngine.Object.Instantiate(modelPrefab, prefab.transform);
            model.name = ModelAsset;
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.Euler(0f, ScooterConfig.ModelYaw, 0f) * modelPrefab.transform.localRotation;
            model.transform.localScale = Vector3.one * ScooterConfig.ModelScale;

            // The model ships colliders; a prefab's child colliders are active
            // the moment the scooter spawns, and the procedural ones sit at
            // creature scale in tiny local spaces, so they became floating blockers.
            foreach (Collider c in model.GetComponentsInChildren<Collider>(true))
            {
                // DestroyImmediate ensures no model collider survives into the registered prefab.
                UnityEngine.Object.DestroyImmediate(c);
            }

            // The seat sits between the two shrouds.
            GameObject saddle = new GameObject(SaddleName);
            saddle.transform.SetParent(prefab.transform, false);
            // With hullScale 1.2 the saddle sits 0.744 up and 0.384 toward the rear.
            saddle.transform.localPosition = new Vector3(0f, 0.62f * hullScale, -0.32f * hullScale);
            saddle.layer = LayerMask.NameToLayer("piece_nonsolid");

            // The trigger box, 0.6 x 0.54 x 0.6, is what the player aims at to use the saddle.
            BoxCollider seatCollider = saddle.AddComponent<BoxCollider>();
            seatCollider.isTrigger = true;
            seatCollider.size = new Vector3(0.5f, 0.45f, 0.5f) * hullScale;
            seatCollider.center = new Vector3(0f, 0.1f * hullScale, 0f);

            Transform attachPoint = new GameObject("attach").transform;
            attachPoint.SetParent(saddle.transform, false);
            // With hullScale 1.2 the rider sits at (0, -0.48, 0.024) from the saddle, about 0.264
            // above the root.
            attachPoint.localPosition = new Vector3(0f, ScooterConfig.SeatDrop, ScooterConfig.SeatForward) * hullScale;

            Sadle sadle = saddle.AddComponent<Sadle>();
            sadle.m_hoverText = "$cg350_name";
            sadle.m_maxUseRange = 3f;
            sadle.m_attachPoint = attachPoint;
            sadle.m_attachAnimation = ScooterConfig.SitAnimation;
            sadle.m_detachOffset = new Vector3(0f, 0.5f, 0f);
            sadle.m_maxStamina = 100f;
            sadle.m_runStaminaDrain = 3f;
            sadle.m_swimStaminaDrain = 6f;
            sadle.m_staminaRegen = 2f;
            sadle.m_staminaRegenHungry = 2f;
            sadle.m_mountIcon = mountIcon;
            // Linking the saddle makes the Tameable use this new saddle instead of the hidden Lox
            // one.
            tameable.m_saddle = sadle;

            // The basket is an inventory: a Container whose trigger box follows
            // the tub's mesh.
            Transform tub = model.GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(t => t.name == "BasketTub");
            if (tub != null)
            {
                GameObject storageObject = new GameObject("BasketStorage");
                // The storage object sits at the tub's origin, so the mesh's local bounds line up
                // with it directly; the 5% margin grows the box slightly past the mesh.
                storageObject.transform.SetParent(tub, false);
                storageObject.layer = LayerMask.NameToLayer("piece_nonsolid");

                MeshFilter tubMesh = tub.GetComponent<MeshFilter>();
                BoxCollider storageBox = storageObject.AddComponent<BoxCollider>();
                storageBox.isTrigger = true;
                if (tubMesh != null && tubMesh.sharedMesh != null)
                {
                    storageBox.center = tubMesh.sharedMesh.bounds.center;
                    storageBox.size = tubMesh.sharedMesh.bounds.size * 1.05f;
                }
                else
                {
                    storageBox.size = new Vector3(0.3f, 0.2f, 0.25f); // scooter-local fallback
                }

                Container container = storageObject.AddComponent<Container>();
                // The container works through the scooter's ZNetView instead of needing one of its
                // own.
                container.m_rootObjectOverride = prefab.GetComponent<ZNetView>();
                container.m_name = "$cg350_basket";
                // A 4 x 2 grid gives eight slots.
                container.m_width = 4;
                container.m_height = 2;
                // Guard stone checks are skipped for this container.
                container.m_checkGuardStone = false;

                // The wood chest lends its panel background and its opening and
                // closing sounds.
                GameObject chest = PrefabManager.Instance.GetPrefab("piece_chest_wood");
                Container chestContainer = chest != null ? chest.GetComponent<Container>() : null;
                // If the chest prefab or its Container is missing, the basket keeps its default
                // background and effects.
                if (chestContainer != null)
                {
                    container.m_bkg = chestContainer.m_bkg;
                    container.m_openEffects = chestContainer.m_openEffects;
                    container.m_closeEffects = chestContainer.m_closeEffects;
                }

                storageObject.AddComponent<ScooterCompartments>();
            }
            else
            {
                Plugin.Log.LogWarning("CG-350: no BasketTub in the model, no basket storage");
            }

            // The sidecar: one passenger seat at SC_SeatAttach and a trunk on
            // SC_Suitcase. The passenger is a second rider; the pod model itself
            // is hidden until the sidecar is fitted.
            Transform podRoot = model.GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(t => t.name == "SidecarRoot");
            // The chair is searched only under SidecarRoot, so a stray SC_SeatAttach elsewhere is
            // ignored.
            Transform podChair = podRoot != null ? podRoot.GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(t => t.name == "SC_SeatAttach") : null;
            if (podRoot != null && podChair != null)
            {
                // The seat and its attach point are aligned with the scooter, not the pod.
                GameObject seatObject = new GameObject("SidecarSeat");
                // Placing the seat in world space means its rotation follows the scooter root,
                // whatever the pod's orientation.
                seatObject.transform.SetParent(podRoot, true);               // the seat and its lid travel together
                seatObject.transform.SetPositionAndRotation(
                    podChair.position + Vector3.up * 0.30f * hullScale,      // a small hop into the chair
                    prefab.transform.rotation);
                seatObject.layer = LayerMask.NameToLayer("piece_nonsolid");

                BoxCollider podCollider = seatObject.AddComponent<BoxCollider>();
                podCollider.isTrigger = true;
                Vector3 podLossy = seatObject.transform.lossyScale;
                // Dividing by lossyScale keeps the box's world size fixed: with hullScale 1.2 it
                // is 0.66 x 0.66 x 0.96 world units, e.g. a local x of 0.33 when the pod's x scale
                // is 2.
                podCollider.size = new Vector3(0.55f / podLossy.x, 0.55f / podLossy.y, 0.8f / podLossy.z) * hullScale;
                Transform podAttach = new GameObject("SidecarAttach").transform;
                podAttach.SetParent(seatObject.transform, true);
                // The attach point sits exactly on the chair, 0.36 world units below the seat
                // object.
                podAttach.SetPositionAndRotation(podChair.position, prefab.transform.rotation);
                SidecarSeat seat = seatObject.AddComponent<SidecarSeat>();
                seat.m_attachPoint = podAttach;

                // The pod model is hidden until the sidecar is fitted (ScooterController shows it).
                podRoot.gameObject.SetActive(false);

                Transform suitcase = podRoot.GetComponentsInChildren<Transform>(true)
                    .FirstOrDefault(t => t.name == "SC_Suitcase");
                MeshFilter caseMesh = suitcase != null ? suitcase.GetComponent<MeshFilter>() : null;
                if (caseMesh != null && caseMesh.sharedMesh != null)
                {
                    GameObject trunkObject = new GameObject("SidecarTrunk");
                    trunkObject.transform.SetParent(suitcase, false);
                    trunkObject.layer = LayerMask.NameToLayer("piece_nonsolid");

                    BoxCollider trunkCollider = trunkObject.AddComponent<BoxCollider>();
                    trunkCollider.isTrigger = true;
                    trunkCollider.center = caseMesh.sharedMesh.bounds.center;
                    // An 8% margin makes the trunk box slightly larger than the suitcase mesh.
                    trunkCollider.size = caseMesh.sharedMesh.bounds.size * 1.08f;
                    trunkObject.AddComponent<SidecarTrunk>();

                    // The seat's box must not overlap the trunk's. The bound is
                    // measured, not guessed: push the trunk box's corners into the
                    // seat's space, take the most forward, and start the seat box
                    // just past it.
                    float lidLimit = float.MinValue;
                    for (int corner = 0; corner < 8; corner++)
                    {
                        // Bits 0, 1 and 2 of the corner index pick the x, y and z sign; corner 5
                        // (binary 101) is (+x, -y, +z).
                        Vector3 p = trunkCollider.center + Vector3.Scale(trunkCollider.size * 0.5f,
                            new Vector3((corner & 1) == 0 ? -1 : 1, (corner & 2) == 0 ? -1 : 1, (corner & 4) == 0 ? -1 : 1));
                        lidLimit = Mathf.Max(lidLimit, seatObject.transform.InverseTransformPoint(
                            trunkObject.transform.TransformPoint(p)).z);
                    }
                    // The seat box's centre starts at zero, so back and front are minus and plus
                    // half its depth.
                    float seatBack = podCollider.center.z - podCollider.size.z * 0.5f;
                    float seatFront = podCollider.center.z + podCollider.size.z * 0.5f;
                    const float lidMargin = 0.03f;                            // world units
                    // Example with unit lossy z: depth 0.96 gives back -0.48 and front 0.48;
                    // lidLimit -0.3 gives seatStart -0.27, so the box becomes centre 0.105, depth
                    // 0.75.
                    float seatStart = lidLimit + lidMargin / podLossy.z;
                    // When seatStart falls outside the box (the trunk sits entirely behind it or
                    // covers all of it) the seat box is left whole.
                    if (seatStart > seatBack && seatStart < seatFront)
                    {
                        seatBack = seatStart;
                        podCollider.center = new Vector3(podCollider.center.x, podCollider.center.y, (seatBack + seatFront) * 0.5f);
                        podCollider.size = new Vector3(podCollider.size.x, podCollider.size.y, seatFront - seatBack);
                    }
                }
                else
                {
                    Plugin.Log.LogWarning("CG-350: no SC_Suitcase in the model, no sidecar trunk");
                }

                // The ejector rig is not shown.
                Transform ejectoPod = model.GetComponentsInChildren<Transform>(true)
                    .FirstOrDefault(t => t.name == "EjectoPod");
                // The ejector rig is searched across the whole model, not just the pod.
                if (ejectoPod != null) ejectoPod.gameObject.SetActive(false);
            }
            else
                Plugin.Log.LogWarning("CG-350: no SidecarRoot/SC_SeatAttach in the model, no sidecar");

            // Runs after the basket and sidecar have been built.
            FrontBars.ConfigureModel(model);
            prefab.AddComponent<ScooterController>();
        }

        /// <summary>
        /// A scooter is always bridled for the driver.
        /// </summary>
        [HarmonyPatch(typeof(Tameable), "HaveSaddle")]
        private static class Tameable_HaveSaddle
        {
            static bool Prefix(Tameable __instance, ref bool __result)
            {
                // Non-scooters run the original method; scooters report a saddle without one being
                // checked.
                if (!IsScooter(__instance)) return true;
                __result = true;
                return false;
            }
        }

        /// <summary>No food timer: a machine is never hungry.</summary>
        [HarmonyPatch(typeof(Tameable), "IsHungry")]
        private static class Tameable_IsHungry
        {
            static bool Prefix(Tameable __instance, ref bool __result)
            {
                // A scooter never reports hunger, so the vanilla hunger check stays false for it.
                if (!IsScooter(__instance)) return true;
                __result = false;
                return false;
            }
        }

        /// <summary>
        /// Pressing Use on a scooter mounts it, or dismounts its rider; the
        /// alternate use does nothing.
        /// </summary>
        [HarmonyPatch(typeof(Sadle), "Interact")]
        private static class Sadle_Interact
        {
            static bool Prefix(Sadle __instance, Humanoid character, bool alt, ref bool __result)
            {
                if (!IsScooter(__instance)) return true;

                // Dismount is tried first, so pressing Use while riding gets off rather than
                // remounting.
                if (ScooterDrivePatches.DismountIfRider(__instance, character))
                {
                    __result = true;
                    return false;
                }
                if (alt) { __result = false; return false; }

                return true; // mount, through Tameable.Interact
            }
        }

        [HarmonyPatch(typeof(Sadle), "GetHoverText")]
        private static class Sadle_GetHoverText
        {
            static void Postfix(Sadle __instance, ref string __result)
            {
                if (!IsScooter(__instance)) return;

                // Out of range, the whole prompt is replaced by a grey too-far message.
                if (!__instance.InUseDistance(Player.m_localPlayer))
                {
                    __result = Localization.instance.Localize("<color=#888888>$piece_toofar</color>");
                    return;
                }

                // The whole result is rebuilt from the saddle's hover text, the Use key and the
                // accessory hints for this scooter.
                __result = Localization.instance.Localize(__instance.m_hoverText
                    + "\n[<color=yellow><b>$KEY_Use</b></color>] $cg350_ride"
                    + AccessoryPatches.FitHints(ScooterController.Of(__instance)));
            }
        }
    }
}
