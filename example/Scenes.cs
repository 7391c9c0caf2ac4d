/*
 * Open sets the game type, publishes the scene list, registers Build with Host and runs a
 * zero-length frame so the queued load happens at once. Build makes MainMenu for that name and
 * GameScene for any other, filling the game scripts' public fields with objects, sprites and clips
 * made here. Make queues each object meant to be on in toActivate, which Build switches on in
 * creation order and then empties; objects made with active false stay off until game code turns
 * them on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds the main menu scene and GameScene from the game's classes, with the
/// objects and fields that their scripts use, as the engine loads them. Objects are made inactive
/// and switched on at the end, so each Awake sees the whole scene.
/// </summary>
public static class Scenes
{
    static readonly string[] names = { "MainMenu", "GameScene", "FreeDrive" };

    // The game type of the game scenes that get loaded from now on.
    static SceneVehicleSpawner.GameType gameType;
    static readonly List<GameObject> toActivate = new List<GameObject>();

    /// <summary>
    /// The type stays in force for later loads too, such as a GameScene loaded from the menu, until
    /// Open is called again.
    /// </summary>
    public static void Open(string name, SceneVehicleSpawner.GameType type = SceneVehicleSpawner.GameType.freeRideMode)
    {
        gameType = type;
        Application.levelNames = names;
        Host.buildScene = Build;
        Application.LoadLevel(name);
        // No game time passes at deltaTime 0; the load runs at the end of this frame, and the new
        // scene's Start calls wait for the next one, as this frame's behaviours were gathered
        // before it.
        Host.Frame(0);
    }

    static void Build(string name)
    {
        if (name == "MainMenu") MainMenu();
        else GameScene();
        foreach (GameObject go in toActivate) go.SetActive(true);
        toActivate.Clear();
    }

    static GameObject Make(string name, GameObject parent = null, bool active = true, string tag = "Untagged")
    {
        GameObject go = new GameObject(name) { tag = tag };
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent.transform);
        if (active) toActivate.Add(go);
        return go;
    }

    static T Add<T>(string name, GameObject parent = null, bool active = true) where T : Component =>
        Make(name, parent, active).AddComponent<T>();

    static void MainMenu()
    {
        MenuHandlerMainMenu menu = Add<MenuHandlerMainMenu>("MainMenu");
        GameObject ui = menu.gameObject;
        menu.coinsLabel = Add<Text>("Coins", ui);
        menu.backgroundMenu = Make("Background", ui);
        menu.entranceMenu = Make("Entrance", ui);
        menu.logoTitle = Make("Logo", ui);
        menu.optionsMenu = Make("Options", ui, false);
        menu.exitMenu = Make("Exit", ui, false);
        menu.graphicsMenu = Make("Graphics", ui, false);
        menu.gameTypeMenu = Make("GameType", ui, false);
        menu.selectVehicleMenu = Make("SelectVehicle", ui, false);
        menu.freeRideStagesMenu = Make("FreeRideStages", ui, false);
        menu.parkingStagesMenu = Make("ParkingStages", ui, false);
        menu.getCoinsMenu = Make("GetCoins", ui, false);
        menu.loadingMenu = Make("Loading", ui, false);
        menu.achievementsMenu = Make("Achievements", ui, false);
        menu.soundSprite = Add<Image>("Sound", ui);
        menu.soundsONSprite = new Sprite { name = "SoundOn" };
        menu.soundsOFFSprite = new Sprite { name = "SoundOff" };
        menu.musicSource = Add<AudioSource>("Music");
        menu.musicSource.gameObject.AddComponent<Soundtracks>();

        menu.showroom = Make("Showroom", null, false);
        Showroom showroom = menu.showroom.AddComponent<Showroom>();
        // The showroom starts off while its cars are queued; SpawnCar later keeps only
        // vehicles[CarIndex] on, so a stored index of 1 shows Car 1 and an index outside 0 to 1
        // shows neither.
        showroom.vehicles = new[] { Make("Car 0", menu.showroom), Make("Car 1", menu.showroom) };
    }

    static void GameScene()
    {
        GameManager manager = Add<GameManager>("GameManagers");
        manager.takenPointsSpawned = Make("Taken Points", null, false);
        Add<Text>("Text", manager.takenPointsSpawned);
        manager.passableRings = manager.gameObject.AddComponent<PassableRings>();
        manager.passableRings.passedTex = new Texture();
        manager.detonationPrefab = Make("Detonation", null, false);
        // Counts left, not collected: two DeductCoins calls take 2 to 0 and end the run with
        // EndGame("Win"); rings work the same way.
        manager.coinsNumber = 2;
        manager.ringsNumber = 2;
        manager.maxImpactSpeed = 100;
        manager.impactPenalty = 50;

        // The levels are on before SimulatorManager wakes and picks one.
        GameObject[] levels = new GameObject[5];
        // Named Level 1 to Level 5; a stored name of Level 4 leaves only levels[3] on, and a name
        // matching none turns all five off.
        for (int i = 0; i < 5; i++) levels[i] = Make("Level " + (i + 1));
        Add<SimulatorManager>("SimulatorManager").levels = levels;

        MenuHandlerGameplay menu = Add<MenuHandlerGameplay>("Canvas");
        GameObject hud = menu.gameplayCanvas = Make("HUD", menu.gameObject);
        hud.AddComponent<CanvasElements>();
        menu.totalEnergyBar = Add<Slider>("Energy", hud);
        menu.totalHPBar = Add<Slider>("HP", hud);
        menu.totalPointsLabel = Add<Text>("Points", hud);
        menu.coinsNumberLabel = Add<Text>("CoinsLeft", hud);
        menu.ringsNumberLabel = Add<Text>("RingsLeft", hud);
        menu.overSpeedBar = Add<Animator>("OverSpeed", hud);
        Add<Text>("OverSpeedCoins", menu.overSpeedBar.gameObject);
        menu.soundSprite = Add<Image>("Sound", hud);
        menu.soundsONSprite = new Sprite { name = "SoundOn" };
        menu.soundsOFFSprite = new Sprite { name = "SoundOff" };
        // GameManager.EndGame opens GameOver for a "Fail" result and GameWin for any other.
        menu.gameoverCanvas = Make("GameOver", menu.gameObject, false);
        Add<Text>("Total", menu.gameoverCanvas).gameObject.AddComponent<DisplayTotal>();
        menu.gamewinCanvas = Make("GameWin", menu.gameObject, false);
        menu.loadingCanvas = Make("Loading", menu.gameObject, false);
        menu.exitMenu = Make("Exit", menu.gameObject, false);
        menu.optionsMenu = Make("Options", menu.gameObject, false);
        menu.batterySFX = new AudioClip("BatterySound", 1);
        menu.coinsSFX = new AudioClip("CoinSound", 1);
        menu.lowBatterySFX = new AudioClip("LowBatterySound", 10);
        menu.analytics = Add<Analytics>("Analytics");
        Add<AudioSource>("Music").gameObject.AddComponent<Soundtracks>();

        Add<Animator>("Intro Camera");
        GameObject box = Make("MagicBox", null, true, "MagicBox");
        box.AddComponent<Collider>();
        box.AddComponent<Animator>();
        box.AddComponent<MagicBox>();
        Add<Text>("Score", box);

        HighwayHandler highway = Add<HighwayHandler>("HighwayHandler");
        highway.crashTexts = new[] { "Crash!" };
        highway.nearMissTexts = new[] { "Near miss!" };
        highway.nearMissClips = new[] { new AudioClip("NearMiss", 1) };
        highway.boostClip = new AudioClip("Boost", 1);
        // If TrafficCar is the first layer name asked for, it gets layer 8 and this mask is 1 << 8
        // = 256; the traffic car below gets the same layer, so a raycast with this mask can hit
        // it.
        highway.trafficCarsLayer = 1 << LayerMask.NameToLayer("TrafficCar");

        // Pickups and props, each found by its tag.
        foreach (string tag in new[] { "Battery", "TwentyFiveCoins", "FiftyCoins", "HundredCoins", "FiveHundredCoins", "DeadZone" })
            Make(tag, null, true, tag).AddComponent<Collider>();
        foreach (string tag in new[] { "RingBigPassCollider", "RingMediumPassCollider", "RingSmallPassCollider" })
        {
            // The argument runs first, so each ring is a Ring object with a MeshRenderer and a
            // tagged collider child.
            Collider ring = Add<Collider>(tag, Add<MeshRenderer>("Ring").gameObject);
            ring.tag = tag;
        }
        Add<Oil>("Oil");
        GameObject traffic = Make("Traffic Car", null, true, "TrafficCar");
        traffic.layer = LayerMask.NameToLayer("TrafficCar");
        traffic.AddComponent<Collider>();
        // With scale 1 its box spans x 0.5 to 1.5 and z 29.5 to 30.5, so a ray along z from (1, 0,
        // 10) hits it at 19.5 and one from x = 0 misses.
        traffic.transform.position = new Vector3(1, 0, 30);

        SceneVehicleSpawner spawner = Add<SceneVehicleSpawner>("Spawner");
        spawner._gameType = gameType;
        spawner.transform.position = new Vector3(0, 0, 10);
        // Start indexes this array with the stored CarIndex, so 0 and 1 are valid; a missing key
        // reads 0 and spawns Car 0 at (0, 0, 10).
        spawner.vehicles = new[] { Car("Car 0"), Car("Car 1") };
    }

    /// <summary>
    /// Builds a car prototype that is never switched on itself; its child objects are queued, so
    /// their own flags turn on at the end of Build.
    /// </summary>
    static GameObject Car(string name)
    {
        GameObject car = Make(name, null, false, "Player");
        car.AddComponent<Rigidbody>();
        car.AddComponent<AudioSource>();
        car.AddComponent<RCCCarControllerV2>();
        car.AddComponent<PlayerHealth>().damagePerHit = 25;
        car.AddComponent<PlayerHandler>();
        for (int i = 0; i < 4; i++)
        {
            GameObject wheel = Make("Wheel", car);
            wheel.AddComponent<WheelCollider>().sidewaysFriction = new WheelFrictionCurve { stiffness = 1 };
            wheel.AddComponent<RCCWheelSkidmarks>();
        }
        Make("Chasis", car, true, "Chasis").AddComponent<Collider>();
        Add<ProjectorRotation>("Projector", car);
        return car;
    }
}
