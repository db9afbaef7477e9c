/*
 * Builds the level scenes and their shared prefabs in code. RegisterAssets must run before any
 * level loads: it makes the star, arrow, explosion and particle prefabs and the tutorial hands,
 * keeps them in static fields, and registers a pool configuration for the pooled ones. Level then
 * builds the ground, walls, roof, ninja, camera, canvas and music. It fills the shaft from the
 * Shaft table cut to the level's height, or builds the bonus targets instead. Only full levels get
 * the lightning and seeker, and only dojos get a tutorial. The builder methods each make one piece
 * and hand its script the prefabs and objects it references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The level scenes: one shaft layout serves every level.</summary>
public static class LevelScenes
{
    /// <summary>
    /// The walls' inner faces sit at ±HalfWidth. The roof sits at LevelHeight, or at DojoHeight in
    /// dojos. StartX puts the ninja beside the left wall.
    /// </summary>
    const float HalfWidth = 2.5f, LevelHeight = 58f, DojoHeight = 21f, StartX = -2.1f;
    /// <summary>
    /// Set only by RegisterAssets and read when levels are built, so they are null until
    /// RegisterAssets has run.
    /// </summary>
    static GameObject _playerStar, _enemyStar, _arrow, _explosion, _wallHit, _tap, _singleTap, _singleHold;

    /// <summary>What the shaft holds, bottom to top. A full jump from wall to wall climbs 6 units: the ninja grips
    /// the right wall at 6.5 and 18.5, the left one at 12.5 and 24.5, rides the chain wall up from 30, grips the
    /// left wall at 36 (the button), the right one at 42, the flying wall at 47, then 53 and the roof at 58.</summary>
    static readonly (string Kind, float X, float Y)[] Shaft =
    {
        ("Coil", 1.9f, 0.2f), ("Saw", -1.9f, 4.5f), ("PowerUpShuriken", 2.1f, 6.5f), ("Enemy", -1.9f, 9.2f), ("Guard", 0f, 10.9f),
        ("PowerUpArrow", -2.1f, 12.5f), ("Enemy", 1.9f, 15.5f), ("PowerUpSmokeBomb", 2.1f, 18.5f),
        ("Saw", -1.9f, 21.5f), ("ChainWall", 2.2f, 31f), ("Enemy", -1.9f, 33f), ("Button", -2.35f, 36.5f),
        ("Kusarigama", -1.8f, 41f), ("Enemy", 1.9f, 45f), ("FlyingWall", -2.2f, 46.5f), ("Enemy", -1.9f, 53f),
    };

    /// <summary>The demo of each dojo: the hand's drags (x, y, seconds; the first at a time), its taps and holds (x, y, time).</summary>
    static readonly Dictionary<int, (Vector3[] Drags, Vector3[] Taps, Vector3[] Holds)> Demos = new Dictionary<int, (Vector3[], Vector3[], Vector3[])>
    {
        // Keys are the dojo number parsed from the scene name, so Dojo001 uses entry 1. The z of
        // each point holds seconds or a time.
        [1] = (Jumps(1.2f, 1f), new Vector3[0], new Vector3[0]),
        [2] = (Jumps(1.2f, 1f), new[] { new Vector3(0, 10.9f, 1.8f) }, new Vector3[0]),
        [3] = (Jumps(2f, 1f), new[] { new Vector3(-1.9f, 9.2f, 2f) }, new Vector3[0]),
        [4] = (Jumps(1.2f, 2.5f), new Vector3[0], new[] { new Vector3(2.5f, 17.8f, 3f) }),
        [5] = (Jumps(1.2f, 2.5f), new Vector3[0], new[] { new Vector3(-1f, 13f, 2.5f) }),
        [6] = (Jumps(1.2f, 1f), new[] { new Vector3(0, 10.9f, 1.8f) }, new Vector3[0]),
    };

    /// <summary>Two drags: to the right wall, then after the given seconds to the left one, then a pause.</summary>
    static Vector3[] Jumps(float second, float pause) =>
        new[] { new Vector3(StartX, 1, 0.5f), new Vector3(StartX + 1, 3, 0.6f), new Vector3(StartX, 5, second), new Vector3(StartX, 5, pause) };

    /// <summary>Assets outside the scenes: the pool configuration with its prefabs, the tutorial's hands.</summary>
    public static void RegisterAssets()
    {
        _playerStar = Star("ShurikenPlayer");
        _enemyStar = Star("ShurikenEnemy");
        _arrow = Prefab("Arrow", go =>
        {
            Body(go, true);
            Make.Add<BoxCollider2D>(go, c => { c.isTrigger = true; c.size = new Vector2(0.3f, 0.3f); });
            go.AddComponent<AudioSource>();
            Clips(Make.Add<ArrowController>(go));
        });
        _explosion = Prefab("Explosion", go => { go.AddComponent<ParticleSystem>(); go.AddComponent<ExplosionController>(); });
        _wallHit = Prefab("WallHitParticles", go =>
        {
            go.AddComponent<ParticleSystem>().duration = 0.5f;
            go.AddComponent<WallHitParticlesController>();
        });
        _tap = Prefab("TutorialTap", go => go.AddComponent<GhostSprites>());
        _singleTap = Prefab("TutorialSingleTap", null);
        _singleHold = Prefab("TutorialSingleHold", null);
        var cfg = ScriptableObject.CreateInstance<PoolConfiguration>();
        cfg.name = "PoolConfiguration";
        // Every pooled prefab starts with 6 instances and grows by 4 at a time.
        cfg.Pools = new[] { _playerStar, _enemyStar, _arrow, _explosion, _wallHit }
            .Select(p => new Pool { Prefab = p, InitialQuantity = 6, IncreaseQuantity = 4 }).ToList();
        Engine.RegisterAsset("PoolConfiguration", cfg);
    }

    /// <summary>A prefab with a sprite called name: built inactive so its scripts do not wake, then kept outside the scenes.</summary>
    static GameObject Prefab(string name, Action<GameObject> build)
    {
        var go = Make.Sprite(name);
        go.SetActive(false);
        // `build` may be null: the two single tutorial hands are bare sprites.
        build?.Invoke(go);
        Engine.Prefab(go);
        // Active again after Engine.Prefab, so the returned prefab is active.
        go.SetActive(true);
        return go;
    }

    static GameObject Star(string name) => Prefab(name, go =>
    {
        // The star is a kinematic body with a small trigger circle of radius 0.2, so it detects
        // hits without being pushed by physics.
        Body(go, true);
        Make.Add<CircleCollider2D>(go, c => { c.isTrigger = true; c.radius = 0.2f; });
        go.AddComponent<AudioSource>();
        go.AddComponent<GhostSprites>();
        Clips(Make.Add<ShurikenController>(go));
    });

    static Rigidbody2D Body(GameObject go, bool kinematic, float gravity = 0f) =>
        Make.Add<Rigidbody2D>(go, b => { b.isKinematic = kinematic; b.gravityScale = gravity; });

    /// <summary>Gives every public AudioClip field of a script a silent clip named after the field.</summary>
    static T Clips<T>(T script)
    {
        // Only public instance fields whose type is exactly AudioClip are filled, found through
        // the type argument T.
        foreach (var f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType == typeof(AudioClip)))
            f.SetValue(script, Make.Clip(f.Name));
        return script;
    }

    /// <summary>A sprite with a box collider, sized by its scale.</summary>
    static GameObject Block(string name, Transform parent, float x, float y, float w, float h, string layer = null, bool trigger = false)
    {
        var go = Make.Sprite(name, parent, x, y);
        go.transform.localScale = new Vector3(w, h, 1);
        // With no layer given, the object keeps the layer Make.Sprite gave it.
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        Make.Add<BoxCollider2D>(go, c => c.isTrigger = trigger);
        return go;
    }

    /// <summary>Builds a level: the shaft (short for the dojos), the ninja, camera, canvas and what the shaft holds;
    /// the bonus level has the floating ninja among moving targets instead.</summary>
    public static void Level(string name)
    {
        // The name's prefix picks the kind of level. Any name starting with neither Dojo nor Bonus
        // builds a full level.
        bool dojo = name.StartsWith("Dojo"), bonus = name.StartsWith("Bonus");
        float height = dojo ? DojoHeight : LevelHeight;

        // The ground is 7 wide and centred at -0.5, so its top face is y = 0.
        Block("Ground", null, 0, -0.5f, 2 * HalfWidth + 2, 1, "Ground").tag = "Ground";
        foreach (var side in new[] { -1, 1 })
            Block(side < 0 ? "LeftWall" : "RightWall", null, side * (HalfWidth + 0.5f), height / 2 + 2, 1, height + 6, "Wall");
        // The roof is a trigger spanning the inner width just above the level's height.
        var roof = Block("Roof", null, 0, height + 0.5f, 2 * HalfWidth, 1, null, true);
        roof.tag = "Roof";
        roof.AddComponent<RoofController>();

        // The ninja's box is 1 unit tall, so at y = 0.51 its bottom sits just above the ground's
        // top at 0. In the bonus level it floats at (0, 4).
        var ninja = Ninja(bonus ? 0 : StartX, bonus ? 4f : 0.51f);
        // The camera's starting height is taken from the ninja's.
        Camera(ninja.transform.position.y);
        var canvas = Canvas();
        var music = Make.Obj("Music");
        music.tag = "Music";
        music.AddComponent<AudioSource>().clip = Make.Clip("LevelMusic");

        if (bonus)
        {
            Item("PowerUpShuriken", 0, 4, ninja);
            // Ten targets alternate sides at heights 6 to 10.5, 0.5 apart. Even ones start at -1.8
            // moving +3.6, odd ones at 1.8 moving -3.6. Each target's movement and duration come
            // from its index i.
            for (int i = 0; i < 10; i++)
                Enemy(i % 2 == 0 ? -1.8f : 1.8f, 6 + i * 0.5f, ninja, e =>
                {
                    e.ActivateShurikens = false;
                    e.MovementDirection = new Vector2(i % 2 == 0 ? 3.6f : -3.6f, 0);
                    e.MovementDuration = 1.5f + i * 0.2f;
                });
        }
        else
        {
            // In Dojo001 every Enemy in the table becomes a Guard, which is an enemy whose
            // shurikens are off.
            bool shooting = name != "Dojo001";
            // Entries must lie below height - 1. A dojo (height 21) keeps everything up to the
            // smoke bomb at 18.5 and drops the saw at 21.5 and everything above it.
            foreach (var item in Shaft.Where(i => i.Y < height - 1))
                Item(item.Kind == "Enemy" && !shooting ? "Guard" : item.Kind, item.X, item.Y, ninja);
        }
        if (!dojo && !bonus)
        {
            // The lightning starts 8 below the ground and the seeker at the ninja's start. Both
            // target the ninja.
            Item("Lightning", 0, -8, ninja);
            Item("Seeker", StartX, 0.51f, ninja);
        }
        if (dojo) Tutorial(name, canvas);
    }

    static void Item(string kind, float x, float y, NinjaController ninja)
    {
        switch (kind)
        {
            case "PowerUpShuriken":
            case "PowerUpArrow":
            case "PowerUpSmokeBomb":
                var p = Block(kind, null, x, y, 0.6f, 0.6f, null, true);
                p.tag = kind;
                p.AddComponent<PowerUpController>();
                break;
            case "Enemy":
            case "Guard":
                Enemy(x, y, ninja, e => e.ActivateShurikens = kind == "Enemy");
                break;
            case "Kusarigama":
                // The kusarigama is a child sprite of a non-shooting enemy, with its own trigger
                // circle of radius 0.7.
                var k = Make.Sprite("Kusarigama", Enemy(x, y, ninja, e => e.ActivateShurikens = false).transform);
                Make.Add<CircleCollider2D>(k, c => { c.isTrigger = true; c.radius = 0.7f; });
                k.AddComponent<KusarigamaController>();
                break;
            case "Saw":
                var saw = Make.Sprite("Saw", null, x, y);
                saw.layer = LayerMask.NameToLayer("Obstacle");
                Make.Add<CircleCollider2D>(saw, c => c.radius = 0.5f);
                saw.AddComponent<ObstacleSawController>();
                saw.AddComponent<FadeSpriteOutCamera>();
                break;
            case "Coil":
                // At rest scale 1 in y, so the squash to 0.5 halves it; the collider is the coil's height.
                var coil = Block("Coil", null, x, y, 0.8f, 1f);
                coil.GetComponent<BoxCollider2D>().size = new Vector2(1f, 0.4f);
                // The coil's collider is resized after Block made it, which overrides Block's
                // default.
                coil.AddComponent<CoilController>().Power = 700;
                break;
            case "ChainWall":
                SpecialWall("ChainWall", x, y, 0.6f, 6f, 1.5f);
                break;
            case "FlyingWall":
                Make.Add<FlyingSpecialWallController>(SpecialWall("FlyingWall", x, y, 0.6f, 3f, 0f), f =>
                {
                    f.MovementDirection = new Vector2(0, 1.5f);
                    f.MovementDuration = 2;
                    f.EaseType = Ease.InOutSine;
                });
                break;
            case "Button":
                // The gate is built 4 units above the button at x 1.2. The button shifts it by
                // (2.6, 0) over 1 s.
                var gate = Block("Gate", null, 1.2f, y + 4, 2.6f, 0.4f, "NeutralObstacle");
                var button = Block("Button", null, x, y, 0.3f, 2f, null, true);
                Make.Add<ButtonController>(button, b =>
                {
                    b.Base = Make.Sprite("ButtonBase", null, x - 0.15f, y);
                    b.Trigger = Make.Sprite("ButtonTrigger", null, x + 0.15f, y);
                    b.Target = gate;
                    b.ActionOnTarget = new Vector2(2.6f, 0);
                    b.DurationOfAction = 1;
                    b.RefreshAfterTrigger = true;
                });
                break;
            case "Lightning":
                // The lightning spans the shaft's inner width on the Obstacle layer. Its speed
                // moves from Speed to Speed2 at ShiftSpeedTime1 and to Speed3 at ShiftSpeedTime2.
                var bolt = Block("Lightning", null, 0, y, 2 * HalfWidth, 0.5f, "Obstacle");
                bolt.AddComponent<AudioSource>().clip = Make.Clip("Thunder");
                Make.Add<LightningController>(bolt, l =>
                {
                    l.Target = ninja.gameObject;
                    l.Speed = 0.5f; l.Speed2 = 0.8f; l.Speed3 = 1.2f;
                    l.ShiftSpeedTime1 = 30; l.ShiftSpeedTime2 = 60;
                    l.OffsetToShow = 14; l.OffsetToActivate = 18;
                });
                break;
            case "Seeker":
                var seeker = Make.Sprite("Seeker", null, x, y);
                seeker.layer = LayerMask.NameToLayer("Obstacle");
                Body(seeker, true);
                Make.Add<CircleCollider2D>(seeker, c => c.radius = 0.4f);
                // The weapon is a child 0.5 above the seeker. Both are kinematic bodies on the
                // Obstacle layer.
                var weapon = Block("SeekerWeapon", seeker.transform, 0, 0.5f, 0.2f, 0.8f, "Obstacle");
                Body(weapon, true);
                Make.Add<SeekerEnemyController>(seeker, s =>
                {
                    // The seeker fires the enemy star prefab, so RegisterAssets must already have
                    // run.
                    s.Delay = 10; s.Target = ninja.gameObject; s.Weapon = weapon; s.Shuriken = _enemyStar;
                });
                break;
        }
    }

    static EnemyController Enemy(float x, float y, NinjaController ninja, Action<EnemyController> init)
    {
        var go = Make.Sprite("Enemy", null, x, y);
        go.tag = "Destructible";
        Body(go, true);
        Make.Add<BoxCollider2D>(go, c => { c.isTrigger = true; c.size = new Vector2(0.8f, 1f); });
        go.AddComponent<FadeSpriteOutCamera>();
        return Make.Add<EnemyController>(go, e =>
        {
            e.Shuriken = _enemyStar;
            e.ActivateShurikens = true;
            e.ShurikensFrequency = 4;
            e.Red = Make.Art("EnemyRed");
            e.Blue = Make.Art("EnemyBlue");
            // The side decides the colour: any x below 0 is red, anything else blue.
            e.Color = x < 0 ? EnemyController.SpriteColor.Red : EnemyController.SpriteColor.Blue;
            e.EaseType = Ease.InOutSine;
            // `init` runs after all defaults are set, so callers can override any of them,
            // ActivateShurikens included.
            init?.Invoke(e);
        });
    }

    /// <summary>A wall of chains on the SpecialWall layer: speed moves its chains and what stands on it.</summary>
    static GameObject SpecialWall(string name, float x, float y, float w, float h, float speed)
    {
        var wall = Block(name, null, x, y, w, h, "SpecialWall");
        var chains = Make.Obj("Chains", wall.transform);
        // Makes ceil(h / 1.08) + 2 links: for h = 6 that is 6 + 2 = 8. Local y is (i - h/2) / h
        // because the wall's y scale is h, so link 0 sits at -0.5, the wall's bottom, and the
        // links are 1 world unit apart.
        var links = Enumerable.Range(0, Mathf.CeilToInt(h / 1.08f) + 2)
            .Select(i => Make.Sprite("Chain", chains.transform, 0, (i - h / 2) / h).GetComponent<SpriteRenderer>()).ToArray();
        Make.Add<SpecialWallController>(wall, s =>
        {
            s.Speed = speed;
            s.Chains = chains;
            s.ChainsList = links;
            // Top and Bottom sit at local ±0.5, which is the wall's two ends after scaling.
            s.Top = Make.Sprite("Top", wall.transform, 0, 0.5f).GetComponent<SpriteRenderer>();
            s.Bottom = Make.Sprite("Bottom", wall.transform, 0, -0.5f).GetComponent<SpriteRenderer>();
        });
        return wall;
    }

    /// <summary>The ninja with every part its script uses. Colliders stay axis-aligned, so the sword's reach over a
    /// whole swing is a trigger circle; its box is the body that falls when the ninja dies.</summary>
    static NinjaController Ninja(float x, float y)
    {
        var go = Make.Sprite("Ninja", null, x, y);
        go.GetComponent<SpriteRenderer>().sprite = Make.Art("NinjaBlack_0");
        go.tag = "Player";
        // The ninja is the only dynamic body with gravity in a level; the roof, ground and walls
        // stop it.
        Body(go, false, 1f);
        Make.Add<BoxCollider2D>(go, c => c.size = new Vector2(0.8f, 1f));
        go.AddComponent<Animator>();
        go.AddComponent<AudioSource>();
        go.AddComponent<GhostSprites>();
        var t = go.transform;
        // Makes a child sprite of the ninja, active unless told otherwise. The eyes, tattoo and
        // belt parts start active; the weapons and effects start hidden.
        GameObject Part(string name, float px = 0, float py = 0, bool active = true)
        {
            var part = Make.Sprite(name, t, px, py);
            part.SetActive(active);
            return part;
        }
        // The sword starts hidden, with a kinematic body of mass 5, a solid box and a reach circle
        // of radius 1.2.
        var sword = Part("sword", 0, 0, false);
        sword.tag = "Weapon";
        Body(sword, true).mass = 5;
        Make.Add<BoxCollider2D>(sword, c => c.size = new Vector2(0.2f, 1.2f));
        Make.Add<CircleCollider2D>(sword, c => { c.isTrigger = true; c.radius = 1.2f; });
        sword.AddComponent<AudioSource>();
        sword.AddComponent<GhostSprites>();
        Clips(sword.AddComponent<SwordController>());
        // Each colour gets a hidden set of four dynamic pieces, arranged top, left, right and
        // bottom around the ninja.
        GameObject Fragments(string color)
        {
            var set = Part("NinjaFragments" + color, 0, 0, false);
            foreach (var (fx, fy) in new[] { (0f, 0.35f), (-0.25f, 0f), (0.25f, 0f), (0f, -0.35f) })
            {
                var piece = Make.Sprite("Fragment", set.transform, fx, fy);
                piece.tag = "Fragment";
                Body(piece, false, 1f).mass = 5;
                Make.Add<BoxCollider2D>(piece, c => c.size = new Vector2(0.25f, 0.25f));
            }
            return set;
        }
        // The prediction dots live under their own root object, not under the ninja. The ten dots
        // start inactive.
        var dots = Make.Obj("PredictionLine");
        return Clips(Make.Add<NinjaController>(go, n =>
        {
            n.Sword = sword;
            n.Bow = Part("Bow", 0.2f, 0, false);
            n.Explosion = _explosion;
            n.Shuriken = _playerStar;
            n.Arrow = _arrow;
            n.HitWallParticle = _wallHit;
            n.SpiralParticle = Part("Spiral", 0, 0, false);
            n.SpiralParticle.AddComponent<ParticleSystem>();
            n.SmokeActiveIndicator = Part("SmokeActiveIndicator", 0, 0.6f, false);
            n.NinjaFragmentsBlack = Fragments("Black");
            n.NinjaFragmentsGreen = Fragments("Green");
            n.NinjaFragmentsWhite = Fragments("White");
            n.NinjaFragmentsPink = Fragments("Pink");
            n.EyesDefault = Part("EyesDefault", 0.1f, 0.3f);
            n.EyesSpecialTatics = Part("EyesSpecialTatics", 0.1f, 0.3f);
            n.EyesRage = Part("EyesRage", 0.1f, 0.3f);
            n.EyesHeartGlasses = Part("EyesHeartGlasses", 0.1f, 0.3f);
            n.Injuries = Part("Injuries");
            n.TatooYinYang = Part("TatooYinYang");
            n.RedBelt = Part("RedBelt", 0, -0.1f);
            n.PredictionLineDots = Enumerable.Range(0, 10).Select(i =>
            {
                var dot = Make.Obj("PredictionDot", dots.transform);
                dot.SetActive(false);
                return dot.AddComponent<ParticleSystem>();
            }).ToList();
        }));
    }

    /// <summary>The camera following the ninja 3 units above, with the scrolling background inside out.</summary>
    static void Camera(float ninjaY)
    {
        var go = Make.Obj("MainCamera");
        go.transform.position = new Vector3(0, ninjaY + 3, -10);
        go.tag = "MainCamera";
        // An orthographic size of 5 shows 10 units of height.
        go.AddComponent<Camera>().orthographicSize = 5;
        Make.Add<CameraController>(go, c =>
        {
            c.Offset = new Vector2(0, 3);
            c.CameraSpeedOnDelay = 8;
            c.DeactivateDelayAutomatically = true;
        });
        var back = Make.Obj("Background", go.transform);
        // Local z 20 puts the background at world z 10, in front of the camera, which sits at z
        // -10.
        back.transform.localPosition = new Vector3(0, 0, 20);
        back.AddComponent<MeshFilter>().mesh = new Mesh { normals = Enumerable.Repeat(Vector3.back, 4).ToArray(), triangles = new[] { 0, 1, 2, 2, 1, 3 } };
        back.AddComponent<MeshRenderer>();
        back.AddComponent<MeshCollider>();
        back.AddComponent<UVScroller>().ScrollSpeed = 0.002f;
        back.AddComponent<ReverseNormals>();
    }

    /// <summary>The level's canvas with every panel, text and button its controller uses.</summary>
    static CanvasController Canvas()
    {
        var canvas = Make.Canvas();
        var c = canvas.gameObject.AddComponent<CanvasController>();
        var t = canvas.transform;
        // Panels made through this helper carry an Image. EndLevelMsgPanel and CorrectiveTipPanel
        // are made without one.
        Image Panel(string name, Transform parent = null) => Make.Panel(name, parent ?? t).AddComponent<Image>();
        c.MainPanel = Panel("MainPanel");
        c.LevelName = Make.Text("LevelName", c.MainPanel.transform, null, 300, 500);
        c.WelcomeText = Make.Text("WelcomeText", c.MainPanel.transform, null, 300, 400);
        c.HUDPanel = Panel("HUDPanel");
        var hud = c.HUDPanel.transform;
        c.PauseButton = Make.Button("PauseButton", hud, c.PauseGame, null, 660, 1220);
        c.WeaponCounter = Make.Text("WeaponCounter", hud, null, 80, 1220);
        c.WeaponChange = Make.Text("WeaponChange", hud, null, 80, 1170);
        // ArrowImage and ShurikenImage share one position in the HUD.
        c.ArrowImage = Make.Image("ArrowImage", hud, 30, 1220);
        c.ShurikenImage = Make.Image("ShurikenImage", hud, 30, 1220);
        c.ComboKillText = Make.Text("ComboKillText", hud, null, 360, 900);
        c.Log = Make.Text("Log", hud, null, 360, 40);
        c.TutorialPanel = Panel("TutorialPanel");
        c.PausePanel = Panel("PausePanel");
        c.PauseText = Make.Text("PauseText", c.PausePanel.transform, null, 300, 500);
        Make.Button("ResumeButton", c.PausePanel.transform, c.UnPauseGame, null, 300, 300);
        Make.Button("QuitButton", c.PausePanel.transform, c.QuitMission, null, 300, 200);
        c.EndLevelMsgPanel = Make.Panel("EndLevelMsgPanel", t);
        c.EndLevelMsgText = Make.Text("EndLevelMsgText", c.EndLevelMsgPanel.transform, null, 300, 500);
        Make.Button("NextButton", c.EndLevelMsgPanel.transform, c.AdvanceNextLevel, null, 450, 100);
        Make.Button("ReplayButton", c.EndLevelMsgPanel.transform, c.ReplayLevel, null, 300, 100);
        Make.Button("MenuButton", c.EndLevelMsgPanel.transform, c.BackToMenu, null, 150, 100);
        c.CorrectiveTipPanel = Make.Panel("CorrectiveTipPanel", t);
        c.CorrectiveTipText = Make.Text("CorrectiveTipText", c.CorrectiveTipPanel.transform, null, 300, 500);
        Make.Button("CloseTipButton", c.CorrectiveTipPanel.transform, c.CloseCorrectiveTipPanel, "UI_Close", 300, 200);
        return c;
    }

    /// <summary>The dojo's tutorial: its demo, tips, hints and skip button; dojo 5 holds to teleport, the others to shoot.</summary>
    static void Tutorial(string name, CanvasController canvas)
    {
        var panel = canvas.TutorialPanel.transform;
        Text Hidden(string textName, string key)
        {
            var text = Make.Text(textName, panel, key, 360, 640);
            text.enabled = false;
            return text;
        }
        var tutorial = Make.Obj("Tutorial").AddComponent<TutorialController>();
        // Takes the digits after "Dojo": "Dojo005" gives 5. A number with no entry in Demos throws
        // KeyNotFoundException.
        int n = int.Parse(name.Substring(4));
        var demo = Demos[n];
        tutorial.CorrectiveTip = "Tutorial_" + name + "_CorrectiveTip";
        // Only dojos 4 and up have a complementary tip.
        tutorial.ComplementaryTip = n >= 4 ? "Tutorial_" + name + "_ComplementaryTip" : null;
        tutorial.TutorialTap = _tap;
        tutorial.TutorialSingleTap = _singleTap;
        tutorial.TutorialSingleHold = _singleHold;
        // All tutorial texts are made disabled at the centre of the panel, (360, 640).
        tutorial.DragText = Hidden("DragText", "Tutorial_Drag");
        tutorial.TapText = Hidden("TapText", "Tutorial_Tap");
        tutorial.HoldText = Hidden("HoldText", "Tutorial_Hold");
        tutorial.ReleaseText = Hidden("ReleaseText", "Tutorial_Release");
        tutorial.WatchAndLearnText = Hidden("WatchAndLearnText", null);
        tutorial.WatchAndLearnSkipButton = Make.Button("SkipButton", panel, tutorial.SkipWatchAndLearn, null, 600, 100, false).gameObject;
        tutorial.Taptracker = demo.Drags.ToList();
        tutorial.SingleTapTracker = demo.Taps.ToList();
        tutorial.SingleHoldTracker = demo.Holds.ToList();
        // Dojo 5 shows the release prompt at the very end of a hold; the others show it 0.5 s
        // early.
        tutorial.SecondsBeforeHoldEndsToShowRelease = n == 5 ? 0 : 0.5f;
    }
}
