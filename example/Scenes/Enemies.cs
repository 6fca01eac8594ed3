// The enemies as their prefabs would hold them (dog, duck, kollie, spider, zombie): the enemy script,
// its NavMeshAgent, an AudioSource, the damage model with its body parts (a sphere and an
// EnemyBodyPartHandler on each part's bone, one model per phase and a stump), a model with the
// Animator and an AnimatorEventTransmitter sending the clip events to the enemy, an align point at
// the feet and, for enemies with executions, a sphere on the Execution layer that the execution
// HUD looks for. Also the effect prefabs they spawn.
using System.Collections.Generic;
using Metro2.Enemies;
using UnityEngine;
using UnityEngine.AI;

namespace Metro2.Example
{
    public static partial class Scenes
    {
        // Assets shared by the scenes: made once, copied by Instantiate.
        private static readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();

        /// <summary>One enemy standing Idle (an enemy chain wakes it with Activate); kind Dog, Duck, Kollie, Spider or Zombie.</summary>
        internal static GameObject Enemy(string kind, Transform parent, Vector3 position)
        {
            switch (kind)
            {
                case "Dog":
                    return Dog(parent, position);
                case "Duck":
                    return Duck(parent, position);
                case "Kollie":
                    return Kollie(parent, position);
                case "Spider":
                    return Spider(parent, position);
                case "Zombie":
                    return Zombie(parent, position);
            }
            throw new System.ArgumentException("No enemy kind " + kind);
        }

        private static GameObject Asset(string name, System.Func<GameObject> make)
        {
            if (!assets.TryGetValue(name, out GameObject prefab))
            {
                prefab = make();
                assets[name] = prefab;
            }
            return prefab;
        }

        /// <summary>An effect prefab: particles, a sound played once per enable and a flash of light put out after a moment.</summary>
        private static GameObject Effect(string name, string sound, float flash)
        {
            return Asset(name, () =>
            {
                GameObject fx = EngineHost.Prefab(name);
                fx.AddComponent<ParticleSystem>();
                if (sound != null)
                    Build.Add<SoundEffect>(fx, "soundEffect", sound, "playLocal", true);
                if (flash > 0f)
                {
                    GameObject light = Build.Obj("Flash", fx, Vector3.up);
                    Build.Add<Light>(light, "intensity", 3f, "range", 6f);
                    Build.Add<DelayedDeactivator>(light, "delay", flash);
                }
                return fx;
            });
        }

        private static GameObject EnemyExplosion()
        {
            return Effect("EnemyExplosion", "EnemyExplosion", 0.2f);
        }

        /// <summary>A broken-off piece of a body part: the handler pushes its rigidbody away and removes it after 5 s.</summary>
        private static GameObject Fragment(string kind, string effect)
        {
            return Asset(kind + "Fragment", () =>
            {
                GameObject piece = EngineHost.Prefab(kind + "Fragment");
                piece.AddComponent<MeshRenderer>();
                Build.Add<Rigidbody>(piece, "mass", 0.5f);
                Build.Add<SpawnParticleEffect>(piece, "particleEffect", Effect(effect, null, 0f), "lifeTime", 1f);
                return piece;
            });
        }

        private static EnemyBodyPart Part(string name, int multiplier, bool critical, string[] related, params (int hp, string[] executions)[] phases)
        {
            EnemyBodyPart part = new EnemyBodyPart
            {
                partName = name,
                damageMultiplier = multiplier,
                critical = critical,
                phases = new List<EnemyBodyPartPhase>(),
                relatedBodyParts = new List<string>(related ?? new string[0])
            };
            foreach (var phase in phases)
                part.phases.Add(new EnemyBodyPartPhase { hp = phase.hp, relatedExecutions = new List<string>(phase.executions ?? new string[0]) });
            return part;
        }

        private static (int, string[]) Phase(int hp, params string[] executions)
        {
            return (hp, executions);
        }

        /// <summary>A body part's bone: its sphere, its handler, a model for each phase and the stump left when it is destroyed.</summary>
        private static GameObject Bone(EnemyBodyPart part, Transform parent, Vector3 position, float radius, GameObject fragment)
        {
            GameObject bone = Build.Obj(part.partName, parent, position, "Enemy");
            SphereCollider sphere = Build.Sphere(bone, radius);
            List<GameObject> phaseObjects = new List<GameObject>();
            List<GameObject> phasePrefabs = new List<GameObject>();
            for (int i = 0; i < part.phases.Count; i++)
            {
                phaseObjects.Add(Build.Model(part.partName + (i == 0 ? "Intact" : "Damaged" + i), bone.transform));
                phasePrefabs.Add(fragment);
            }
            phaseObjects.Add(Build.Model(part.partName + "Stump", bone.transform));
            Build.Add<EnemyBodyPartHandler>(bone, "partName", part.partName, "phaseBodyObjects", phaseObjects,
                "phaseBodyPrefabs", phasePrefabs, "relatedColliders", new List<Collider> { sphere });
            return bone;
        }

        /// <summary>The root every enemy shares: agent, audio source and damage model.</summary>
        private static GameObject EnemyRoot(string name, Transform parent, Vector3 position, float height, int hp, int instantDestroy, List<EnemyBodyPart> parts)
        {
            GameObject root = Build.Obj(name, parent, position);
            Build.Add<NavMeshAgent>(root, "height", height, "stoppingDistance", 0.5f, "speed", 0f);
            root.AddComponent<AudioSource>();
            Build.Add<EnemyDamageModel>(root, "hp", hp, "insantDestroyThreshold", instantDestroy, "comfortModeHP", hp / 2, "bodyParts", parts);
            return root;
        }

        /// <summary>The model (the root's first child, which the enemy tilts to the ground) with its animator.</summary>
        private static GameObject EnemyModel(string name, Transform parent, GameObject eventTarget, AnimatorController controller)
        {
            GameObject model = Build.Obj(name, parent);
            Animator animator = model.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            Build.Add<AnimatorEventTransmitter>(model, "eventTarget", eventTarget);
            return model;
        }

        /// <summary>What the execution HUD's ray looks for: a trigger on the Execution layer, which the weapons' aim skips.</summary>
        private static void ExecutionSphere(GameObject root, Vector3 center, float radius)
        {
            GameObject go = Build.Obj("ExecutionTrigger", root, center);
            go.layer = Game.ExecutionLayer;
            Build.Sphere(go, radius, true);
        }

        /// <summary>Ground-walker states: Idle, Walk, Run, Jump (left when its clip ends), Attack and the deaths.</summary>
        private static AnimatorController WalkerController(string name, float jump, string attackSound, (float, string, string)[] jumpEvents, params (string state, float length, string sound)[] deaths)
        {
            AnimatorController c = new AnimatorController(name, "Idle")
                .State("Walk", 1.2f, null, true)
                .State("Run", 0.8f, null, true)
                .State("Jump", jump, "Run", false, null, jumpEvents)
                .State("Attack", 1.2f, null, false, null, (0.1f, "AnimPlaySound", attackSound));
            foreach (var death in deaths)
            {
                if (death.sound != null)
                    c.State(death.state, death.length, null, false, null, (0.05f, "AnimPlaySound", death.sound));
                else
                    c.State(death.state, death.length);
                c.Trigger(death.state, death.state);
            }
            return c.Trigger("Attack", "Attack")
                .Bool("Jump", true, "Jump", "Idle", "Walk", "Run")
                .Bool("Run", true, "Run", "Idle", "Walk")
                .Bool("Walk", true, "Walk", "Idle", "Run")
                .Bool("Run", false, "Idle", "Run")
                .Bool("Walk", false, "Idle", "Walk");
        }

        private static GameObject Dog(Transform parent, Vector3 position)
        {
            List<EnemyBodyPart> parts = new List<EnemyBodyPart>
            {
                Part("Head", 2, true, null, Phase(30, "DogExecution1"), Phase(30)),
                Part("Body", 1, false, null, Phase(60, "DogExecution2"), Phase(40)),
                Part("FrontLegs", 1, false, new[] { "RearLegs" }, Phase(30)),
                Part("RearLegs", 1, false, new[] { "FrontLegs" }, Phase(30))
            };
            GameObject root = EnemyRoot("Dog", parent, position, 1f, 100, 80, parts);
            AnimatorController controller = WalkerController("DogController", 0.8f, "DogBark",
                new[] { (0.05f, "AnimPlaySound", "DogJump") }, ("Death1", 0.6f, null), ("Death2", 0.6f, null), ("Death3", 0.6f, null));
            GameObject model = EnemyModel("DogModel", root.transform, root, controller);
            GameObject fragment = Fragment("Dog", "Sparks");
            GameObject head = Bone(parts[0], model.transform, new Vector3(0f, 0.75f, 0.55f), 0.2f, fragment);
            Bone(parts[1], model.transform, new Vector3(0f, 0.6f, 0f), 0.35f, fragment);
            Bone(parts[2], model.transform, new Vector3(0f, 0.3f, 0.35f), 0.15f, fragment);
            Bone(parts[3], model.transform, new Vector3(0f, 0.3f, -0.35f), 0.15f, fragment);
            GameObject align = Build.Obj("AlignPoint", root, new Vector3(0f, 0.05f, 0.8f));
            ExecutionSphere(root, new Vector3(0f, 0.6f, 0f), 0.55f);
            Build.Add<EnemyDog>(root, "head", head, "animator", model, "nma", root, "viewDistance", 30f, "viewAngle", 60f,
                "attackDistance", 2f, "startState", EnemyStates.Idle, "executionRange", new Vector2(2f, 12f), "alignPoint", align,
                "walkSpeed", 2f, "runSpeed", 5.5f, "walkOnEasyMode", true,
                "destroyExplosion", EnemyExplosion(), "engineSound", "DogEngine");
            return root;
        }

        private static GameObject Zombie(Transform parent, Vector3 position)
        {
            // The damage model lists the executions without the prefix; the zombie puts its
            // actionPrefix ("Male") in front of them and of its kill, MaleZombieKill.
            List<EnemyBodyPart> parts = new List<EnemyBodyPart>
            {
                Part("Head", 3, true, null, Phase(40, "ZombieExecution2"), Phase(20)),
                Part("Torso", 1, false, null, Phase(80, "ZombieExecution1"), Phase(60)),
                Part("LeftArm", 1, false, null, Phase(30)),
                Part("RightArm", 1, false, null, Phase(30))
            };
            GameObject root = EnemyRoot("Zombie", parent, position, 1.8f, 120, 60, parts);
            AnimatorController controller = WalkerController("ZombieController", 0.8f, "ZombieAttack", new (float, string, string)[0],
                ("Death1", 1f, "ZombieDeath"), ("Death2", 2f, "ZombieDeath"));
            GameObject model = EnemyModel("ZombieModel", root.transform, root, controller);
            GameObject fragment = Fragment("Zombie", "BloodBurst");
            GameObject head = Bone(parts[0], model.transform, new Vector3(0f, 1.65f, 0.05f), 0.15f, fragment);
            Bone(parts[1], model.transform, new Vector3(0f, 1.2f, 0f), 0.3f, fragment);
            Bone(parts[2], model.transform, new Vector3(-0.35f, 1.25f, 0.15f), 0.12f, fragment);
            Bone(parts[3], model.transform, new Vector3(0.35f, 1.25f, 0.15f), 0.12f, fragment);
            GameObject align = Build.Obj("AlignPoint", root, new Vector3(0f, 0.05f, 0.5f));
            ExecutionSphere(root, new Vector3(0f, 1.2f, 0f), 0.6f);
            // Dusty tunnel floor: a footprint every 0.7 m, left and right in turn.
            GameObject leftFoot = Build.Obj("LeftFootprints", root, new Vector3(-0.15f, 0.01f, 0f));
            GameObject rightFoot = Build.Obj("RightFootprints", root, new Vector3(0.15f, 0.01f, 0f));
            Build.Add<FootprintHandler>(root, "leftFootEmitter", leftFoot.AddComponent<ParticleSystem>(),
                "rightFootEmitter", rightFoot.AddComponent<ParticleSystem>(), "footprintDistance", 0.7f, "enableFootprints", true);
            Build.Add<EnemyZombie>(root, "head", head, "animator", model, "nma", root, "viewDistance", 25f, "viewAngle", 60f,
                "attackDistance", 1.5f, "startState", EnemyStates.Idle, "executionRange", new Vector2(2f, 10f), "alignPoint", align,
                "walkSpeed", 1f, "runSpeed", 2.5f, "walkOnEasyMode", true,
                "destroyExplosion", EnemyExplosion(), "actionPrefix", "Male", "zombieSound", "ZombieGroan", "randomDeathAnim", true);
            return root;
        }

        private static GameObject Kollie(Transform parent, Vector3 position)
        {
            List<EnemyBodyPart> parts = new List<EnemyBodyPart>
            {
                Part("Head", 2, true, null, Phase(60), Phase(40)),
                Part("Torso", 1, false, null, Phase(100, "KollieExecution3"), Phase(80)),
                Part("LeftArm", 1, false, null, Phase(50, "KollieExecution1")),
                Part("RightArm", 1, false, null, Phase(50, "KollieExecution2")),
                Part("LeftLeg", 1, false, new[] { "RightLeg" }, Phase(60)),
                Part("RightLeg", 1, false, new[] { "LeftLeg" }, Phase(60))
            };
            GameObject root = EnemyRoot("Kollie", parent, position, 2.4f, 200, 100, parts);
            AnimatorController controller = WalkerController("KollieController", 0.8f, "KollieRoar", new (float, string, string)[0],
                ("Death1", 0.8f, null), ("Death2", 0.8f, null), ("Death3", 0.8f, null))
                .State("Threatening", 1.6f, "Run", false, null, (0.3f, "AnimPlaySound", "KollieRoar"))
                .State("Throw", 1.2f, "Run", false, null, (0.3f, "AnimEnable", "Debris"), (0.85f, "AnimPlaySound", "KollieThrow"), (0.9f, "AnimDisable", "Debris"))
                .Trigger("Threatening", "Threatening", "Run")
                .Bool("Throw", true, "Throw", "Run");
            GameObject model = EnemyModel("KollieModel", root.transform, root, controller);
            GameObject fragment = Fragment("Kollie", "Sparks");
            GameObject head = Bone(parts[0], model.transform, new Vector3(0f, 2.2f, 0.1f), 0.22f, fragment);
            Bone(parts[1], model.transform, new Vector3(0f, 1.6f, 0f), 0.45f, fragment);
            Bone(parts[2], model.transform, new Vector3(-0.6f, 1.6f, 0.1f), 0.2f, fragment);
            GameObject rightArm = Bone(parts[3], model.transform, new Vector3(0.6f, 1.6f, 0.1f), 0.2f, fragment);
            Bone(parts[4], model.transform, new Vector3(-0.25f, 0.6f, 0f), 0.2f, fragment);
            Bone(parts[5], model.transform, new Vector3(0.25f, 0.6f, 0f), 0.2f, fragment);
            // The piece of debris it holds up to throw: shown by the Throw clip, thrown (or blown up
            // when shot) by EnemyRangedAttack.
            GameObject debris = Build.Model("DebrisInHand", rightArm.transform, new Vector3(0.1f, 0.6f, 0f));
            Build.Sphere(debris, 0.3f);
            debris.tag = "Metal";
            GameObject align = Build.Obj("AlignPoint", root, new Vector3(0f, 0.05f, 0.7f));
            ExecutionSphere(root, new Vector3(0f, 1.5f, 0f), 0.8f);
            Build.Add<EnemyKollie>(root, "head", head, "animator", model, "nma", root, "viewDistance", 40f, "viewAngle", 60f,
                "attackDistance", 2.5f, "startState", EnemyStates.Idle, "executionRange", new Vector2(3f, 15f), "alignPoint", align,
                "walkSpeed", 1.5f, "runSpeed", 2.5f, "walkOnEasyMode", true,
                "debrisInHand", debris, "destroyExplosion", EnemyExplosion(), "rangedAttackDistance", new Vector2(15f, 30f),
                "rangedAttackForce", 5f, "engineSound", "KollieEngine");
            // Added after the kollie, which it looks for when enabled.
            Build.Add<EnemyRangedAttack>(debris, "throwablePrefab", ThrownDebris(), "explosion", DebrisExplosion());
            return root;
        }

        private static GameObject DebrisExplosion()
        {
            return Effect("DebrisExplosion", "DebrisExplosion", 0.2f);
        }

        /// <summary>The debris in flight: knocks the player into the debris kill on contact, blows up on any hit.</summary>
        private static GameObject ThrownDebris()
        {
            return Asset("ThrownDebris", () =>
            {
                GameObject debris = EngineHost.Prefab("ThrownDebris");
                debris.tag = "Metal";
                debris.AddComponent<MeshRenderer>();
                // Mass so that the throw (the kollie's force 5 times the way to a point 2-3 m above
                // the player) comes down onto the player's chest in about 0.55 s.
                Build.Add<Rigidbody>(debris, "mass", 2.75f);
                Build.Sphere(debris, 0.4f);
                Build.Add<AddForce>(debris, "mode", ForceMode.Impulse, "torque", new Vector3(4f, 0f, 2f));
                Build.Add<EnemyThrowableDebris>(debris, "lifeTime", 5f, "explosion", DebrisExplosion());
                return debris;
            });
        }

        private static GameObject Spider(Transform parent, Vector3 position)
        {
            List<EnemyBodyPart> parts = new List<EnemyBodyPart>
            {
                Part("Head", 2, true, null, Phase(30)),
                Part("Body", 1, true, null, Phase(50, "SpiderExecution1"), Phase(30)),
                Part("Legs", 1, false, null, Phase(40))
            };
            GameObject root = EnemyRoot("Spider", parent, position, 0.8f, 80, 60, parts);
            // The first child (tilted to the ground) holds the two anchors the body hangs from: the
            // floor and the ceiling (upside down, 3.6 m up); a link jump swaps them on landing.
            GameObject anchors = Build.Obj("Anchors", root);
            GameObject ground = Build.Obj("GroundAnchor", anchors);
            GameObject ceiling = Build.Obj("CeilingAnchor", anchors, new Vector3(0f, 3.6f, 0f));
            ceiling.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
            AnimatorController controller = WalkerController("SpiderController", 0.9f, "SpiderHiss",
                new[] { (0.05f, "AnimPlaySound", "SpiderJump"), (0.85f, "AnimLand", (string)null) },
                ("Death1", 0.5f, null), ("Death2", 0.5f, null), ("Death3", 0.5f, null));
            GameObject body = EnemyModel("SpiderBody", ground.transform, root, controller);
            GameObject fragment = Fragment("Spider", "Sparks");
            GameObject head = Bone(parts[0], body.transform, new Vector3(0f, 0.35f, 0.45f), 0.15f, fragment);
            Bone(parts[1], body.transform, new Vector3(0f, 0.35f, 0f), 0.3f, fragment);
            Bone(parts[2], body.transform, new Vector3(0f, 0.15f, -0.1f), 0.2f, fragment);
            GameObject align = Build.Obj("AlignPoint", root, new Vector3(0f, 0.05f, 0.8f));
            // Under the body, so that it follows it onto the ceiling.
            ExecutionSphere(body, new Vector3(0f, 0.35f, 0f), 0.35f);
            Build.Add<EnemySpider>(root, "head", head, "animator", body, "nma", root, "viewDistance", 30f, "viewAngle", 90f,
                "attackDistance", 2f, "startState", EnemyStates.Idle, "executionRange", new Vector2(2f, 10f), "alignPoint", align,
                "walkSpeed", 2f, "runSpeed", 4f, "walkOnEasyMode", true,
                "destroyExplosion", EnemyExplosion(), "spider", body, "groundTransform", ground, "ceilTransform", ceiling,
                "onCeil", false, "engineSound", "SpiderEngine", "landSound", "SpiderLand");
            return root;
        }

        private static GameObject Duck(Transform parent, Vector3 position)
        {
            // A flying drone: no executions, and a lost wing brings it down (Death1 left, Death2 right).
            List<EnemyBodyPart> parts = new List<EnemyBodyPart>
            {
                Part("Body", 1, true, null, Phase(40), Phase(20)),
                Part("LeftWing", 1, true, null, Phase(20)),
                Part("RightWing", 1, true, null, Phase(20))
            };
            GameObject root = EnemyRoot("Duck", parent, position, 1f, 60, 50, parts);
            AnimatorController controller = new AnimatorController("DuckController", "Idle")
                .State("Patrol", 0.5f, null, true)
                .State("Chase", 0.5f, null, true)
                .State("Death1", 0.5f, null, false, null, (0f, "AnimEnable", "Smoke"))
                .State("Death2", 0.5f, null, false, null, (0f, "AnimEnable", "Smoke"))
                .Trigger("Death1", "Death1").Trigger("Death2", "Death2")
                .Bool("Patrol", true, "Patrol", "Idle", "Chase")
                .Bool("Chase", true, "Chase", "Idle", "Patrol")
                .Bool("Patrol", false, "Idle", "Patrol")
                .Bool("Chase", false, "Idle", "Chase");
            // Flying height, then the hover object the drone sways about its centre, then the model.
            GameObject height = Build.Obj("FlyHeight", root, new Vector3(0f, 2f, 0f));
            GameObject hover = Build.Obj("Hover", height);
            GameObject model = EnemyModel("DuckModel", hover.transform, root, controller);
            GameObject fragment = Fragment("Duck", "Sparks");
            Bone(parts[0], model.transform, Vector3.zero, 0.3f, fragment);
            Bone(parts[1], model.transform, new Vector3(-0.45f, 0f, 0f), 0.18f, fragment);
            Bone(parts[2], model.transform, new Vector3(0.45f, 0f, 0f), 0.18f, fragment);
            GameObject smoke = Build.Obj("Smoke", model);
            smoke.AddComponent<ParticleSystem>();
            smoke.SetActive(false);
            Build.Add<EnemyDuck>(root, "head", model, "animator", model, "nma", root, "viewDistance", 30f, "viewAngle", 90f,
                "attackDistance", 2.5f, "startState", EnemyStates.Idle, "executionRange", Vector2.zero,
                "walkSpeed", 1.5f, "runSpeed", 3f, "walkOnEasyMode", true,
                "destroyExplosion", EnemyExplosion(), "duckObject", hover, "flyDistanceFromCenter", new Vector2(0.5f, 0.3f),
                "smoke", smoke, "rotorSound", "DuckRotor");
            return root;
        }
    }
}
