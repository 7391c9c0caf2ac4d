/*
 * Drives the game scene through its scripts and checks the rules they keep: pickups, rings and the
 * magic box adding coins and score, energy draining and refills, collisions costing score and
 * health, near misses, popups, game over, game win and oil skids. Most tests open the scene
 * through Open, which runs one 0.02 s frame so the player car exists. They then feed events by
 * Trigger, by Hit or by sending messages directly, and advance time with Host.Run to reach timed
 * results. Drive sets the car's velocity straight along z.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using GameType = SceneVehicleSpawner.GameType;

public class GameSceneTests : Play
{
    GameObject car;
    PlayerHandler player;
    GameManager manager => GameManager.I;
    MenuHandlerGameplay hud => MenuHandlerGameplay.Instance;
    /// <summary>
    /// Label of the points popup, or null when no Text is found under it.
    /// </summary>
    string popup => manager.takenPointsSpawned.GetComponentInChildren<Text>()?.text;

    /// <summary>
    /// The car is read only after one frame has run, which is when the spawner places it (see the
    /// spawn test, where a rotation set before that frame shows up on the car).
    /// </summary>
    void Open(GameType type = GameType.freeRideMode)
    {
        Scenes.Open("GameScene", type);
        Host.Frame(0.02f);
        car = manager.playerObject;
        player = car.GetComponent<PlayerHandler>();
    }

    void Drive(float speed) => car.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, speed);

    /// <summary>
    /// Sends OnCollisionEnter as a physics hit would, against a fresh object with the given tag and
    /// name and a relative velocity of speed along z. The defaults make a hit of 20 against an
    /// untagged wall, which is hard enough to count.
    /// </summary>
    void Hit(string tag = "Untagged", string name = "Wall", float speed = 20) =>
        car.SendMessage("OnCollisionEnter", new Collision(new GameObject(name) { tag = tag }, new Vector3(0, 0, speed)));

    [Fact]
    public void SpawnsTheChosenCarAtTheSpawner()
    {
        // Car index 1 is stored before opening, and the spawner is turned to 90 degrees before the
        // first frame. The checks thus show the car is chosen by the stored index and takes the
        // spawner's pose when that frame runs.
        PlayerPrefs.SetInt("CarIndex", 1);
        Scenes.Open("GameScene");
        Transform spawner = SceneVehicleSpawner.Instance.transform;
        spawner.rotation = Quaternion.Euler(0, 90, 0);
        Host.Frame(0.02f);
        car = manager.playerObject;
        Assert.Equal("Car 1(Clone)", car.name);
        Assert.Same(car, GameObject.FindGameObjectWithTag("Player"));
        Assert.Equal(spawner.position, car.transform.position);
        Assert.Equal(spawner.rotation, car.transform.rotation);
    }

    [Fact]
    public void HudShowsHealthEnergyAndOverSpeed()
    {
        Open();
        // At 17 the over-speed bar turns on, and 0.2 s of driving drains less than one percent of
        // energy, leaving the bar between 0.99 and 0.999. Health 75 shows as 0.75.
        player.totalHP = 75;
        Drive(17);
        Host.Run(0.2f);
        Assert.Equal(0.75f, hud.totalHPBar.value);
        Assert.InRange(hud.totalEnergyBar.value, 0.99f, 0.999f);
        Assert.True(hud.overSpeedBar.GetBool("BarEnabled"));
        // Dropping to 16 turns the bar off. The 10.5 over-speed coins are expected to land as 10
        // whole coins, with the fraction dropped.
        player.overSpeedCoins = 10.5f;
        Drive(16);
        Host.Run(0.3f);
        Assert.False(hud.overSpeedBar.GetBool("BarEnabled"));
        Assert.Equal(10, player.totalCoins);
    }

    [Fact]
    public void CoinsCountDownToAWin()
    {
        Open();
        // With collectCoinsForWin set, a pickup adds to the coins, the level score and the pickup
        // count. The 25-coin pickup shows +25, plays the coin sound and removes itself.
        manager.collectCoinsForWin = true;
        Trigger(car, "TwentyFiveCoins");
        Assert.Equal(25, player.totalCoins);
        Assert.Equal("+25", popup);
        Assert.True(GameObject.Find("CoinSound").GetComponent<AudioSource>().isPlaying);
        Assert.Null(GameObject.FindGameObjectWithTag("TwentyFiveCoins"));
        Assert.Equal(25, manager.currentLevelScore);
        Assert.Equal("25", hud.totalPointsLabel.text);
        Assert.Equal("1", hud.coinsNumberLabel.text);
        Assert.False(hud.gamewinCanvas.activeSelf);

        // The second pickup takes the total to 275 and brings up the win canvas.
        Trigger(car, "FiveHundredCoins");
        Assert.Equal(275, player.totalCoins);
        Assert.True(hud.gamewinCanvas.activeSelf);

        // Nothing counts once the run is over.
        Trigger(car, "FiftyCoins");
        Assert.Equal(275, player.totalCoins);
        // The ignored pickup is also left in the scene.
        Assert.NotNull(GameObject.FindGameObjectWithTag("FiftyCoins"));
    }

    [Fact]
    public void RingsCountDownToAWin()
    {
        Open();
        // Three rings are needed. Passing the big ring swaps its parent's texture to passedTex.
        // After two rings the coins are 225 and the label reads 1. The third ring adds 250 more,
        // equals the level score and wins.
        manager.passRingsForWin = true;
        manager.ringsNumber = 3;
        Transform big = GameObject.FindGameObjectWithTag("RingBigPassCollider").transform;
        Trigger(car, "RingBigPassCollider");
        Assert.Same(manager.passableRings.passedTex, big.parent.GetComponent<MeshRenderer>().material.mainTexture);
        Trigger(car, "RingMediumPassCollider");
        Assert.Equal(225, player.totalCoins);
        Assert.Equal("1", hud.ringsNumberLabel.text);
        Assert.False(hud.gamewinCanvas.activeSelf);
        Trigger(car, "RingSmallPassCollider");
        Assert.Equal(475, player.totalCoins);
        Assert.Equal(475, manager.currentLevelScore);
        Assert.True(hud.gamewinCanvas.activeSelf);
    }

    [Fact]
    public void TrafficModeCountsCashAndBoosts()
    {
        Open(GameType.trafficMode);
        // In traffic mode one 100-coin pickup counts as 1 collected and 100 cash.
        manager.trafficMode = true;
        RCCCarControllerV2 controller = car.GetComponent<RCCCarControllerV2>();
        Trigger(car, "HundredCoins");
        Assert.Equal(1, manager.coinsCollected);
        Assert.Equal(100, manager.totalCurrentCash);

        // A battery here boosts the car: maxspeed 50 and engineTorque 100 with the boost popup.
        // Both fall back to 0 once a little over 3 s have run.
        Trigger(car, "Battery");
        Assert.Equal("Boooost!!", popup);
        Assert.Equal(50, controller.maxspeed);
        Assert.Equal(100, controller.engineTorque);
        Host.Run(3.1f);
        Assert.Equal(0, controller.maxspeed);
        Assert.Equal(0, controller.engineTorque);
    }

    [Theory]
    [InlineData(39, 1000)]
    [InlineData(69, 2500)]
    [InlineData(84, 5000)]
    [InlineData(91, 7500)]
    [InlineData(96, 10000)]
    [InlineData(99, 20000)]
    public void MagicBoxPrizeBands(int roll, int prize)
    {
        Open();
        player.totalCoins = 5;
        // Finds the first seed whose first System.Random draw in 0 to 99 equals roll, then passes
        // it to UnityEngine.Random.InitState before the box is triggered. For roll 39 the coins go
        // from 5 to 1005, and the box label shows 1005.
        int seed = 0;
        while (new System.Random(seed).Next(0, 100) != roll) seed++;
        UnityEngine.Random.InitState(seed);
        GameObject box = GameObject.FindGameObjectWithTag("MagicBox");
        Text shown = box.GetComponentInChildren<Text>();
        Trigger(car, "MagicBox");
        Assert.Equal(5 + prize, player.totalCoins);
        Assert.Equal((5 + prize).ToString(), shown.text);
        // The box hides and sets gameover, yet 3.5 s later the game over canvas is still off. This
        // differs from running out of energy, where the same wait brings it up.
        Assert.False(box.activeSelf);
        Assert.True(player.gameover);
        Host.Run(3.5f);
        Assert.False(hud.gameoverCanvas.activeSelf);
    }

    [Fact]
    public void DeadZoneEndsTheRun()
    {
        Open();
        // A dead zone ends the run at once, with no wait before the canvas shows.
        Trigger(car, "DeadZone");
        Assert.True(hud.gameoverCanvas.activeSelf);
        Assert.False(hud.gameplayCanvas.activeSelf);
        Assert.False(manager.inGame);
    }

    [Fact]
    public void EnergyDrainsWarnsAndEndsTheRun()
    {
        Open();
        // At 24 for 1 s, energy ends near 98. At rest, 4 falls to about 3.6 in 1 s. At that low
        // level exactly one source on the car plays lowBatterySFX.
        Drive(24);
        Host.Run(1f);
        Assert.Equal(98f, player.totalEnergy, 1);

        Drive(0);
        player.totalEnergy = 4;
        Host.Run(1f);
        Assert.Equal(3.6f, player.totalEnergy, 1);
        Assert.Single(car.GetComponentsInChildren<AudioSource>(), s => s.clip == hud.lowBatterySFX);

        // A tiny remainder ends at exactly 0. Controls are cut and gameover is set, but the canvas
        // only appears after the 3.5 s wait.
        player.totalEnergy = 0.01f;
        Host.Run(0.1f);
        Assert.Equal(0, player.totalEnergy);
        Assert.False(car.GetComponent<RCCCarControllerV2>().canControl);
        Assert.True(player.gameover);
        Host.Run(3.5f);
        Assert.True(hud.gameoverCanvas.activeSelf);
    }

    [Fact]
    public void BatteryEndsTheWarningAndIsClampedToTheCap()
    {
        Open();
        // With a cap of 80, energy 4 brings the LowBatterySound object. A battery removes it,
        // plays the car's own source and lifts energy to about 39. A value of 95 is pulled back to
        // 80 on the next frame.
        manager.totalEnergy = 80;
        player.totalEnergy = 4;
        Host.Frame(0.02f);
        Assert.NotNull(GameObject.Find("LowBatterySound"));
        Trigger(car, "Battery");
        Host.Frame(0.02f);
        Assert.Null(GameObject.Find("LowBatterySound"));
        Assert.True(car.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(39, player.totalEnergy, 1);

        player.totalEnergy = 95;
        Host.Frame(0.02f);
        Assert.Equal(80, player.totalEnergy);
    }

    [Fact]
    public void EmptyBatteryInTrafficModeFailsAtOnce()
    {
        Open(GameType.trafficMode);
        // In traffic mode an empty battery shows the canvas after one frame and clears inGame,
        // while player.gameover stays false, unlike the free-ride path.
        player.totalEnergy = 0.005f;
        Host.Frame(0.02f);
        Assert.True(hud.gameoverCanvas.activeSelf);
        Assert.False(manager.inGame);
        Assert.False(player.gameover);
    }

    [Fact]
    public void HardHitsCostScoreAndHealthWithAGracePeriod()
    {
        Open();
        manager.currentLevelScore = 100;
        // A hit at speed 9, and hits on MapFloor, MapBorder, CargoObject or CargoOK, cost neither
        // score nor health.
        Hit(speed: 9);
        Hit("MapFloor");
        Hit("MapBorder");
        Hit("CargoObject");
        Hit("CargoOK");
        Assert.Equal(100, manager.currentLevelScore);
        Assert.Equal(100, player.playerHP.currentHealth);

        // A hard hit costs 50 score and 25 health, with the Crash popup. A second hit at once
        // still costs score but not health, and after 1.6 s health is lost again, so the grace
        // period covers health only.
        Hit();
        Assert.Equal(50, manager.currentLevelScore);
        Assert.Equal(75, player.totalHP);
        Assert.Equal("Crash!", popup);
        Hit();
        Assert.Equal(0, manager.currentLevelScore);
        Assert.Equal(75, player.totalHP);
        Host.Run(1.6f);
        Hit();
        Assert.Equal(50, player.totalHP);

        // With 25 health left, the next hard hit after the grace period ends the run.
        player.playerHP.currentHealth = 25;
        Host.Run(1.6f);
        Hit();
        Assert.True(hud.gameoverCanvas.activeSelf);
        Assert.False(manager.inGame);
    }

    [Fact]
    public void HardHitsInTrafficModeCostANearMiss()
    {
        Open();
        manager.trafficMode = true;
        // In traffic mode hard hits take from the near misses: one near miss and two hits leave 0.
        manager.nearMisses = 1;
        Hit();
        Hit();
        Assert.Equal(0, manager.nearMisses);
    }

    [Fact]
    public void ExplosionsEndTheRunExceptAgainstTheSledge()
    {
        Open();
        // With explosions on, a hit on an object named ColliderSledge spawns nothing and the run
        // goes on. Any other hard hit spawns Detonation at the car's position and ends the run.
        manager.useExplosions = true;
        Hit(name: "ColliderSledge");
        Assert.Null(GameObject.Find("Detonation(Clone)"));
        Assert.True(manager.inGame);
        car.transform.position = new Vector3(3, 0, 40);
        Hit();
        Assert.Equal(car.transform.position, GameObject.Find("Detonation(Clone)").transform.position);
        Assert.True(hud.gameoverCanvas.activeSelf);
    }

    [Fact]
    public void TouchingTrafficEndsTheRunOnTheHighwayOnly()
    {
        // Hitting the traffic car ends nothing in free ride. Open then reloads the scene in
        // highway mode, so the traffic car is looked up again before the same hit sets gameover.
        Open();
        GameObject traffic = GameObject.Find("Traffic Car");
        car.SendMessage("OnCollisionEnter", new Collision(traffic, new Vector3(0, 0, 20)));
        Assert.False(player.gameover);

        Open(GameType.highwayMode);
        car.SendMessage("OnCollisionEnter", new Collision(GameObject.Find("Traffic Car"), new Vector3(0, 0, 20)));
        Assert.True(player.gameover);
    }

    [Fact]
    public void CargoDropCostsHealthUntilTheRunFails()
    {
        Open();
        // Each cargo drop costs 25 health, and at 25 the next drop ends the run.
        player.cargoDropPenalty();
        Assert.Equal(75, player.totalHP);
        Assert.True(manager.inGame);
        player.playerHP.currentHealth = 25;
        player.cargoDropPenalty();
        Assert.False(manager.inGame);
        Assert.True(hud.gameoverCanvas.activeSelf);
    }

    [Fact]
    public void PassingTrafficAtSpeedIsANearMiss()
    {
        Open(GameType.highwayMode);
        // Passing the traffic car at 20 within 1.2 s is one near miss worth 100 coins, with combo
        // 1, the near-miss sound and a popup of 100. The right-side name is cleared after the
        // pass, and the popup hides within another 0.7 s.
        Drive(20);
        Host.Run(1.2f);
        Assert.Equal(1, player.nearMisses);
        Assert.Equal(1, player.combo);
        Assert.True(player.nearMissAudio.isPlaying);
        Assert.Equal(100, player.totalCoins);
        Assert.Equal("100", popup);
        Assert.Null(player.currentTrafficCarNameRight);
        Host.Run(0.7f);
        Assert.False(manager.takenPointsSpawned.activeSelf);
    }

    [Fact]
    public void ASlowPassIsNoNearMiss()
    {
        Open(GameType.highwayMode);
        // At 12 the traffic car is recorded on the right after 1.65 s and cleared 0.6 s later
        // without scoring.
        Drive(12);
        Host.Run(1.65f);
        Assert.Equal("Traffic Car", player.currentTrafficCarNameRight);
        Host.Run(0.6f);
        Assert.Null(player.currentTrafficCarNameRight);
        Assert.Equal(0, player.nearMisses);
        Assert.Equal(0, player.totalCoins);
    }

    [Fact]
    public void PopupsShowTheirTextThenHide()
    {
        Open();
        // Each label call replaces the popup text, and in traffic mode NearMissLabel also adds 100
        // cash. The last popup hides within 0.8 s.
        manager.trafficMode = true;
        player.NearMissLabel();
        Assert.Equal("Near miss!", popup);
        Assert.Equal(100, manager.totalCurrentCash);
        player.CrashLabel();
        Assert.Equal("Crash!", popup);
        player.BoostLabel();
        Assert.Equal("Boooost!!", popup);
        Host.Run(0.8f);
        Assert.False(manager.takenPointsSpawned.activeSelf);
    }

    [Fact]
    public void GameOverSavesTheCoinsOnceAndStopsTheGame()
    {
        // The stored 1000, plus 350 and the 12 whole coins of 12.7, gives 1362. GameOver is
        // started twice, yet the store grows only once, and it still holds 1362 after the canvas
        // shows.
        PlayerPrefs.SetInt("PlayerCoins", 1000);
        Open();
        player.totalCoins = 350;
        player.overSpeedCoins = 12.7f;
        player.StartCoroutine("GameOver", false);
        player.StartCoroutine("GameOver", false);
        Host.Run(0.3f);
        Assert.False(hud.gameplayCanvas.activeSelf);
        Assert.Equal(1362, PlayerPrefs.GetInt("PlayerCoins"));
        Assert.False(car.GetComponent<RCCCarControllerV2>().canControl);
        Assert.False(hud.gameoverCanvas.activeSelf);
        // After the 3 s wait the canvas shows the run's 362 and time stops. Only sources that
        // carry Soundtracks stay enabled.
        Host.Run(3f);
        Assert.True(hud.gameoverCanvas.activeSelf);
        Assert.Equal("362", hud.gameoverCanvas.GetComponentInChildren<Text>().text);
        Assert.Equal(0, Time.timeScale);
        AudioSource[] sources = Object.FindObjectsOfType<AudioSource>();
        Assert.All(sources, s => Assert.Equal(s.GetComponent<Soundtracks>() != null, s.enabled));
        Assert.Equal(1362, PlayerPrefs.GetInt("PlayerCoins"));
    }

    [Fact]
    public void GameWinPlaysTheWinCameraWithTheCarHeld()
    {
        Open();
        // GameWin starts the win animations on the intro camera and the magic box at once and
        // holds the car kinematic. It is still held at 3.4 s and released by 3.6 s, when the
        // camera is hidden and the car stays active.
        Rigidbody body = car.GetComponent<Rigidbody>();
        GameObject cam = GameObject.Find("Intro Camera");
        player.StartCoroutine(player.GameWin());
        Assert.True(cam.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Anim_Camera_Arena_Win"));
        Assert.True(Object.FindObjectOfType<MagicBox>().GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Anim_MagicBox_Open"));
        Assert.True(body.isKinematic);
        Host.Run(3.4f);
        Assert.True(body.isKinematic);
        Host.Run(0.2f);
        Assert.False(body.isKinematic);
        Assert.False(cam.activeSelf);
        Assert.True(car.activeSelf);
    }

    [Fact]
    public void SoundEffectPlaysOnATwoDimensionalSourceUntilTheClipEnds()
    {
        Open();
        // A 0.5 s clip gets its own object, named after the clip, under the car and played fully
        // 2D. That object is gone once 0.6 s have run.
        AudioClip clip = new AudioClip("Horn", 0.5f);
        player.SoundEffects(clip);
        AudioSource source = GameObject.Find("Horn").GetComponent<AudioSource>();
        Assert.True(source.isPlaying);
        Assert.Same(clip, source.clip);
        Assert.Equal(0, source.spatialBlend);
        Assert.Same(car.transform, source.transform.parent);
        Host.Run(0.6f);
        Assert.Null(GameObject.Find("Horn"));
    }

    [Fact]
    public void OilMakesTheChassisSkidForTwoSeconds()
    {
        Open();
        GameObject oil = GameObject.Find("Oil");
        WheelCollider[] wheels = car.GetComponentsInChildren<WheelCollider>();
        // Wheel 0 gets stiffness 2 so the restore can be told apart. A wheel entering the oil does
        // nothing. Only the chassis starts the skid: angular y of 10 and stiffness 0.25 on every
        // wheel. The second entry at 1 s, mid-skid, must not leave 0.25 to restore: after 3.1 s in
        // all, the wheels read 2, 1, 1, 1 and oil marks are off.
        wheels[0].sidewaysFriction = new WheelFrictionCurve { stiffness = 2 };
        foreach (WheelCollider w in wheels) w.GetComponent<RCCWheelSkidmarks>().oilMarks = true;

        oil.SendMessage("OnTriggerEnter", wheels[1]);
        Assert.Equal(2, wheels[0].sidewaysFriction.stiffness);

        oil.SendMessage("OnTriggerEnter", GameObject.FindGameObjectWithTag("Chasis").GetComponent<Collider>());
        Assert.Equal(10, car.GetComponent<Rigidbody>().angularVelocity.y, 3);
        Assert.All(wheels, w => Assert.Equal(0.25f, w.sidewaysFriction.stiffness));
        Host.Run(1f);
        oil.SendMessage("OnTriggerEnter", GameObject.FindGameObjectWithTag("Chasis").GetComponent<Collider>());
        Host.Run(2.1f);
        Assert.Equal(new[] { 2f, 1f, 1f, 1f }, wheels.Select(w => w.sidewaysFriction.stiffness));
        Assert.All(wheels, w => Assert.False(w.GetComponent<RCCWheelSkidmarks>().oilMarks));
    }

    [Fact]
    public void ProjectorFacesDownWithTheCarsYaw()
    {
        Open();
        // A car yawed 30 degrees should leave the projector facing straight down (x 90), with yaw
        // 30 and no roll, after one frame.
        car.transform.rotation = Quaternion.Euler(0, 30, 0);
        Host.Frame(0.02f);
        Vector3 angles = Object.FindObjectOfType<ProjectorRotation>().transform.eulerAngles;
        Assert.Equal(90, angles.x, 1);
        Assert.Equal(30, angles.y, 1);
        Assert.Equal(0, angles.z, 1);
    }
}
