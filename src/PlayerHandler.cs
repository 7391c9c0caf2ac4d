/*
 * Tracks the player car's energy, health and coins during a run, turns trigger pickups, collisions
 * and near misses into score, sound and on-screen labels, and ends the run when energy or health
 * runs out. Awake caches the tagged player car and its controller, then starts two coroutines: one
 * refreshes the HP, energy and over-speed UI every 0.14 s, and the other waits for low energy so
 * it can raise a single warning. Update drains energy each frame and, in highway mode, raycasts
 * sideways for near misses. Much of the state is shared with the GameManager singleton, such as
 * inGame, cash, score and near misses, and once GameOver sets gameover, Update and trigger
 * handling stop.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PlayerHandler : MonoBehaviour {
    /// <summary>
    /// The object tagged Player, found in Awake. Near-miss rays start from its position, and
    /// GameOver sends it DisableController.
    /// </summary>
    private GameObject player;
    /// <summary>
    /// Rigidbody of the tagged player. Its velocity drives energy drain and the over-speed display,
    /// and GameWin makes it kinematic during the win animation.
    /// </summary>
    private Rigidbody playerRigid;
    private RCCCarControllerV2 playerCarController;
    /// <summary>
    /// Cleared by a hard collision and set back by ExtendBumpPeriod 1.5 s later, so one crash costs
    /// health only once even if the car keeps bouncing against the obstacle.
    /// </summary>
    public bool canBeHit = true;

    /// <summary>
    /// Display speed, the velocity magnitude times 3. For example, 20 m/s gives 60, which is above
    /// the over-speed threshold of 50.
    /// </summary>
    private float speed;

    // totals
    public int totalCoins;
    /// <summary>
    /// Kept between 0 and the GameManager cap (100 without one) by EnergyConsumption. Reaching 0
    /// ends the run.
    /// </summary>
    public float totalEnergy;
    /// <summary>
    /// Copy of PlayerHealth.currentHealth, refreshed whenever this class deals damage and read by
    /// the HP bar.
    /// </summary>
    public float totalHP;
    /// <summary>
    /// Fractional coin counter. Only its whole part is moved into totalCoins, while GameOver adds
    /// the full value to the saved coins.
    /// </summary>
    public float overSpeedCoins;

    /// <summary>
    /// Roll from 0 to 99 that picks the magic box prize.
    /// </summary>
    private int luckyNumber;

    /// <summary>
    /// Set by GameOver. Once it is true, Update and OnTriggerEnter return without doing anything.
    /// </summary>
    public bool gameover;

    // gameplay objects
    public GameObject takenPointsLabel;

    public PlayerHealth playerHP;
    /// <summary>
    /// Found by name in Awake and left null when no Intro Camera exists; GameOver then skips the
    /// camera animation.
    /// </summary>
    private GameObject introCam;

    public LayerMask trafficCarsLayer;

    /// <summary>
    /// Name of the traffic car last seen by the left-side rays. Null means nothing was beside the
    /// car on that side; a stored name followed by a frame with no hit is what counts as a near
    /// miss.
    /// </summary>
    public string currentTrafficCarNameLeft;
    public string currentTrafficCarNameRight;

    /// <summary>
    /// Per-run near-miss count kept here, separate from the GameManager nearMisses that hard
    /// collisions decrement.
    /// </summary>
    public int nearMisses;
    public int combo;
    /// <summary>
    /// Set to 0 on each near miss.
    /// </summary>
    public float comboTime;

    public AudioSource nearMissAudio;
    public AudioClip[] nearMissClips;

    private GameObject canvas;

    /// <summary>
    /// Member names are compared with collider tags through ToString, so each name must match a tag
    /// exactly.
    /// </summary>
    public enum collectableAttributes
    {
        Battery,
        TwentyFiveCoins,
        FiftyCoins,
        HundredCoins,
        FiveHundredCoins
    }

    /// <summary>
    /// Ring pass-collider tags, matched against collider tags by name in the same way.
    /// </summary>
    public enum ringAttributes
    {
        RingBigPassCollider,
        RingMediumPassCollider,
        RingSmallPassCollider
    }

    void Awake()
    {
		//getting labels

		takenPointsLabel = Resources.Load ("Taken Points", typeof(GameObject)) as GameObject;
		
        // Needs a GameObject tagged Player that carries a Rigidbody and an RCCCarControllerV2; if
        // none is found, player is null and the GetComponent calls below throw.
        player = GameObject.FindGameObjectWithTag("Player");
        playerRigid = player.GetComponent<Rigidbody>();
        playerCarController = player.GetComponent<RCCCarControllerV2>();

        // Without a GameManagers object the starting energy falls back to 100, the same cap
        // EnergyConsumption clamps to in that case.
        if (GameObject.Find("GameManagers") != null)
        {
            totalEnergy = ALRORIOSingleton<GameManager>.I.totalEnergy;
        }
        else
        {
            totalEnergy = 100;
        }

        playerHP = gameObject.GetComponent<PlayerHealth>();
        // Starting health snapshot for the HP bar.
        totalHP = playerHP.currentHealth;

        if (GameObject.Find("Intro Camera"))
        {
            introCam = GameObject.Find("Intro Camera");

        }

        StartCoroutine(DelayedDisplay());
        // Started by name so that CheckBattery can later stop itself with StopCoroutine(string).
        StartCoroutine("CheckBattery");

        Light[] lights = GetComponentsInChildren<Light>();
        // Removes the lens flare from every light under this object.
        foreach (Light l in lights)
        {
            l.flare = null;
        }

        // The near-miss audio source, the near-miss clips and trafficCarsLayer are assigned only
        // here, so code that uses them needs highway mode.
        if (SceneVehicleSpawner.Instance._gameType == SceneVehicleSpawner.GameType.highwayMode)
        {
            HighwayInit();
        }
    }

    /// <summary>
    /// Creates the reusable near-miss audio source, copies HighwayHandler's clips element by
    /// element and caches the canvas and the traffic-car layer mask.
    /// </summary>
    private void HighwayInit()
    {
        CreateNearMissSoundEffect();

        nearMissClips = new AudioClip[HighwayHandler.Instance.nearMissClips.Length];

        for(int i = 0; i < nearMissClips.Length; i++)
        {
            nearMissClips[i] = HighwayHandler.Instance.nearMissClips[i];
        }

        canvas = FindObjectOfType<CanvasElements>().gameObject;

        trafficCarsLayer = HighwayHandler.Instance.trafficCarsLayer;
    }

    /// <summary>
    /// Energy drain and near-miss checks run only while the GameManager reports a run in progress
    /// and GameOver has not fired.
    /// </summary>
    void Update()
    {
        if (gameover || !ALRORIOSingleton<GameManager>.I.inGame)
        {
            return;
        }

        EnergyConsumption();

        if (SceneVehicleSpawner.Instance._gameType == SceneVehicleSpawner.GameType.highwayMode)
        {
            CheckNearMiss();
        }
    }

    /// <summary>
    /// Polls every 0.14 s rather than every frame to update the HUD and bank over-speed coins.
    /// </summary>
    IEnumerator DelayedDisplay()
    {
        while (true)
        {
            // stop coroutine if game is over
            if (gameover)
            {
                StopCoroutine("DelayedDisplay");
            }

            yield return new WaitForSeconds(0.14f);

            // display HP on canvas
            if (MenuHandlerGameplay.Instance.totalHPBar)
            {
                // Lerp clamps its factor, so HP above 100 shows a full bar and negative HP an
                // empty one; 45 HP gives 0.45.
                MenuHandlerGameplay.Instance.totalHPBar.value = Mathf.Lerp(0, 1, (totalHP / 100));
            }

            // display energy on canvas
            if (MenuHandlerGameplay.Instance.totalEnergyBar)
            {
                MenuHandlerGameplay.Instance.totalEnergyBar.value = Mathf.Lerp(0, 1, (totalEnergy / 100));
            }


            // Uses the Rigidbody velocity, whereas CheckNearMiss compares
            // playerCarController.speed against the same limit of 50.
            speed = playerRigid.velocity.magnitude * 3.0f;

            // display speed and coins on canvas
            if (MenuHandlerGameplay.Instance.overSpeedBar && (speed > 50))
            {
                if (MenuHandlerGameplay.Instance.overSpeedBar.GetComponentInChildren<Text>())
                {
                    MenuHandlerGameplay.Instance.overSpeedBar.GetComponentInChildren<Text>().text = overSpeedCoins.ToString("0");
                }
                if (MenuHandlerGameplay.Instance.overSpeedBar.isActiveAndEnabled)
                {
                    MenuHandlerGameplay.Instance.overSpeedBar.SetBool("BarEnabled", true);
                }
            }
            else if (MenuHandlerGameplay.Instance.overSpeedBar)
            {
                if (!gameover)
                {
                    // Banks the whole over-speed coins once, keeping the fraction, and only while
                    // the game is not over.
                    totalCoins += ((int)overSpeedCoins);
                    // For example, 12.7 moves 12 into totalCoins and leaves 0.7 for the next
                    // over-speed stretch.
                    overSpeedCoins -= (int)overSpeedCoins;
                }

                if (MenuHandlerGameplay.Instance.overSpeedBar.isActiveAndEnabled)
                {
                    MenuHandlerGameplay.Instance.overSpeedBar.SetBool("BarEnabled", false);
                }
            }

        }
    }

    /// <summary>
    /// Above 5 energy the drain grows with speed at speed/12 per second, so 24 m/s drains 2 per
    /// second and a stopped car drains nothing. At 5 or less it drains a fixed 0.4 per second.
    /// </summary>
    void EnergyConsumption()
    {
        if (totalEnergy > 5)
        {
            totalEnergy -= Time.deltaTime * (playerRigid.velocity.magnitude / 12);
        }
        else
        {
            totalEnergy -= Time.deltaTime / 2.5f;

        }


        // Clamping after the drain also caps battery pickups, which add 35 with no limit of their
        // own.
        if (GameObject.Find("GameManagers") != null)
        {
            totalEnergy = Mathf.Clamp(totalEnergy, 0, ALRORIOSingleton<GameManager>.I.totalEnergy);
        }
        else
        {
            totalEnergy = Mathf.Clamp(totalEnergy, 0, 100);
        }


        // Runs on each frame that energy is 0 until Update stops. GameOver's gameover check makes
        // any repeated starts return at once.
        if (totalEnergy <= 0)
        {
            gameObject.SendMessage("DisableController");

            if (SceneVehicleSpawner.Instance._gameType == SceneVehicleSpawner.GameType.trafficMode && ALRORIOSingleton<GameManager>.I.inGame)
            {
                ALRORIOSingleton<GameManager>.I.EndGame("Fail");
            }
            else
            {
                StartCoroutine("GameOver", false);
            }
            
        }

    }

    /// <summary>
    /// Boost lasting 3 s: raises top speed by 50 and torque by 100, then removes the same amounts,
    /// so overlapping boosts stack and unwind one at a time. The Acceleration-mode force is applied
    /// for one physics step, adding about 10 m/s at the default 0.02 s step.
    /// </summary>
    IEnumerator AddTempSpeed()
    {
        Debug.Log("Adding speeeeeed...");
        SoundEffects(HighwayHandler.Instance.boostClip);

        playerCarController.maxspeed += 50.0f;
        playerCarController.engineTorque += 100.0f;
        player.GetComponent<Rigidbody>().AddRelativeForce(Vector3.forward * 500, ForceMode.Acceleration);
        yield return new WaitForSeconds(3.0f);
        playerCarController.maxspeed -= 50.0f;
        playerCarController.engineTorque -= 100.0f;
    }

	/// <summary>
	/// Each tag is tested in turn rather than with else-if, but a collider has only one tag, so at
	/// most one branch runs per contact. Pickups are deactivated right away so a second overlap
	/// cannot count them again.
	/// </summary>
	void OnTriggerEnter(Collider col)
    {
        if (gameover || !ALRORIOSingleton<GameManager>.I.inGame)
        {
            return;
        }
            bool collectCoins = false;
        bool passThroughRings = false;
        // The win-goal flags are read only when a GameManagers object exists in the scene; without
        // one, pickups still add coins but no score.
        if (GameObject.Find("GameManagers") != null)
        {
            if (ALRORIOSingleton<GameManager>.I.collectCoinsForWin)
            {
                collectCoins = true;
            }
            if (ALRORIOSingleton<GameManager>.I.passRingsForWin)
            {
                passThroughRings = true;
            }
        }

		if (col.GetComponent<Collider>().transform.tag == collectableAttributes.Battery.ToString())
		{
            // In traffic mode a battery also shows the boost label and starts a 3 s speed boost.
            if (ALRORIOSingleton<GameManager>.I.trafficMode)
            {
                BoostLabel();
                StartCoroutine(AddTempSpeed());
            }
            // Can push energy above the cap for one frame; EnergyConsumption clamps it on the next
            // Update.
            totalEnergy += 35;
			col.GetComponent<Collider>().transform.gameObject.SetActive(false);
			SoundEffects(MenuHandlerGameplay.Instance.batterySFX);

            // SoundEffects names its temporary object after the clip, so this finds a low-battery
            // sound that is still playing. If one is found, the engine sound is restarted and the
            // low-battery object is removed.
            GameObject low_battery = GameObject.Find(MenuHandlerGameplay.Instance.lowBatterySFX.name);
			if (low_battery != null)
            {
				player.GetComponent<RCCCarControllerV2>().StartEngineSound();
				Destroy (low_battery);
            }
            player.SendMessage("DisableLowBattery", SendMessageOptions.DontRequireReceiver);
        }

        if (col.GetComponent<Collider>().transform.tag == collectableAttributes.TwentyFiveCoins.ToString())
		{
			totalCoins += 25;

            // Traffic mode also counts one pickup and adds its value to the GameManager's cash.
            if (ALRORIOSingleton<GameManager>.I.trafficMode)
            {
                ALRORIOSingleton<GameManager>.I.coinsCollected++;
                ALRORIOSingleton<GameManager>.I.totalCurrentCash += 25;
            }

            col.GetComponent<Collider>().transform.gameObject.SetActive(false);
			SoundEffects(MenuHandlerGameplay.Instance.coinsSFX);

            TakenPointsLabel(25);

			// With the collect-coins goal on, each pickup also adds its value to the score and
			// calls DeductCoins.
			if (collectCoins)
  			{
                ALRORIOSingleton<GameManager>.I.AddScore(25);
				ALRORIOSingleton<GameManager>.I.DeductCoins();
			}
		}

        if (col.GetComponent<Collider>().transform.tag == collectableAttributes.FiftyCoins.ToString())
        {
            totalCoins += 50;


            col.GetComponent<Collider>().transform.gameObject.SetActive(false);
            SoundEffects(MenuHandlerGameplay.Instance.coinsSFX);

            TakenPointsLabel(50);

            if (ALRORIOSingleton<GameManager>.I.trafficMode)
            {
                ALRORIOSingleton<GameManager>.I.coinsCollected++;
                ALRORIOSingleton<GameManager>.I.totalCurrentCash += 50;
            }

            if (collectCoins)
            {
                ALRORIOSingleton<GameManager>.I.AddScore(50);
                ALRORIOSingleton<GameManager>.I.DeductCoins();
            }
        }

        if (col.GetComponent<Collider>().transform.tag == collectableAttributes.HundredCoins.ToString())
        {
            totalCoins += 100;


            col.GetComponent<Collider>().transform.gameObject.SetActive(false);
            SoundEffects(MenuHandlerGameplay.Instance.coinsSFX);

            TakenPointsLabel(100);

            if (ALRORIOSingleton<GameManager>.I.trafficMode)
            {
                ALRORIOSingleton<GameManager>.I.coinsCollected++;
                ALRORIOSingleton<GameManager>.I.totalCurrentCash += 100;
            }

            if (collectCoins)
            {
                ALRORIOSingleton<GameManager>.I.AddScore(100);
                ALRORIOSingleton<GameManager>.I.DeductCoins();
            }
        }

        if (col.GetComponent<Collider>().transform.tag == collectableAttributes.FiveHundredCoins.ToString())
        {
            totalCoins += 250;


            col.GetComponent<Collider>().transform.gameObject.SetActive(false);
            SoundEffects(MenuHandlerGameplay.Instance.coinsSFX);

            TakenPointsLabel(250);

            if (ALRORIOSingleton<GameManager>.I.trafficMode)
            {
                ALRORIOSingleton<GameManager>.I.coinsCollected++;
                ALRORIOSingleton<GameManager>.I.totalCurrentCash += 250;
            }

            if (collectCoins)
            {
                ALRORIOSingleton<GameManager>.I.AddScore(250);
                ALRORIOSingleton<GameManager>.I.DeductCoins();
            }
        }

        // rings
        if (col.GetComponent<Collider>().transform.tag == ringAttributes.RingBigPassCollider.ToString())
        {
            totalCoins += 75;

            col.GetComponent<Collider>().transform.gameObject.SetActive(false);
			// Swaps the texture on the ring's parent to mark it as passed, so the parent needs a
			// MeshRenderer.
			col.GetComponent<Collider>().transform.parent.gameObject.GetComponent<MeshRenderer>().material.mainTexture = ALRORIOSingleton<GameManager>.I.passableRings.passedTex;
			SoundEffects(MenuHandlerGameplay.Instance.coinsSFX);

            TakenPointsLabel(75);

            // Ring score and DeductRings count only when the pass-rings goal is set.
            if (passThroughRings)
            {
                ALRORIOSingleton<GameManager>.I.AddScore(75);
                ALRORIOSingleton<GameManager>.I.DeductRings();
            }
        }

        if (col.GetComponent<Collider>().transform.tag == ringAttributes.RingMediumPassCollider.ToString())
        {
            Debug.Log("ring medium...");
            totalCoins += 150;

            col.GetComponent<Collider>().transform.gameObject.SetActive(false);
            SoundEffects(MenuHandlerGameplay.Instance.coinsSFX);

            TakenPointsLabel(150);

            if (passThroughRings)
            {
                ALRORIOSingleton<GameManager>.I.AddScore(150);
                ALRORIOSingleton<GameManager>.I.DeductRings();
            }
        }

        if (col.GetComponent<Collider>().transform.tag == ringAttributes.RingSmallPassCollider.ToString())
        {
            totalCoins += 250;

            col.GetComponent<Collider>().transform.gameObject.SetActive(false);
            SoundEffects(MenuHandlerGameplay.Instance.coinsSFX);

            TakenPointsLabel(250);

            if (passThroughRings)
            {
                ALRORIOSingleton<GameManager>.I.AddScore(250);
                ALRORIOSingleton<GameManager>.I.DeductRings();
            }
        }

        if (col.GetComponent<Collider>().transform.tag == "MagicBox")
        {
            // Integer Random.Range excludes the upper bound, giving 0 to 99. The bands cover 40,
            // 30, 15, 7, 5 and 3 values, so 1000 coins comes up 40% of the time and 20000 comes up
            // 3%.
            luckyNumber = UnityEngine.Random.Range(0, 100);

            if (luckyNumber >= 0 && luckyNumber < 40)
            {
                totalCoins += 1000;
            }
            if (luckyNumber >= 40 && luckyNumber < 70)
            {
                totalCoins += 2500;
            }
            if (luckyNumber >= 70 && luckyNumber < 85)
            {
                totalCoins += 5000;
            }
            if (luckyNumber >= 85 && luckyNumber < 92)
            {
                totalCoins += 7500;
            }
            if (luckyNumber >= 92 && luckyNumber < 97)
            {
                totalCoins += 10000;
            }
            if (luckyNumber >= 97 && luckyNumber <= 100)
            {
                totalCoins += 20000;
            }

            SoundEffects(MenuHandlerGameplay.Instance.coinsSFX);
            // Passes the running totalCoins, not only the prize.
            col.GetComponent<MagicBox>().DisplayScore(totalCoins);

            col.gameObject.SetActive(false);
            // Ends the run as a win, so GameOver skips the game-over canvas.
            StartCoroutine("GameOver",true);
        }

        if (col.GetComponent<Collider>().transform.tag == "DeadZone")
        {
            // Ends the run at once, without any health or energy check.
            ALRORIOSingleton<GameManager>.I.EndGame("Fail");
        }


    }

    /// <summary>
    /// Deals one hit's damage without the canBeHit guard. Clearing inGame before EndGame stops a
    /// second call from ending the run again.
    /// </summary>
    public void cargoDropPenalty() {
        playerHP.currentHealth -= playerHP.damagePerHit;
        totalHP = playerHP.currentHealth;

        if (playerHP.currentHealth <= 0 && ALRORIOSingleton<GameManager>.I.inGame)
        {
            ALRORIOSingleton<GameManager>.I.inGame = false;
            ALRORIOSingleton<GameManager>.I.EndGame("Fail");

        }


    }

    void OnCollisionEnter(Collision col)
    {
        Debug.Log("COL COLLIDER TAG: " + col.gameObject.tag);
        Debug.Log("THIS COLLIDER TAG: " + gameObject.tag);

        // also check if object is in motion - use (relativeVelocity.sqrMagnitude) instead of (impactForceSqrMagnitude)

        if (col.relativeVelocity.sqrMagnitude < ALRORIOSingleton<GameManager>.I.maxImpactSpeed)
        {
            return;
        }

        // Contacts with the floor, map borders and cargo never count as crashes.
        if (col.gameObject.tag == "MapFloor" || col.gameObject.tag == "MapBorder" || col.gameObject.tag == "CargoObject" || col.gameObject.tag == "CargoOK")
        {
            return;
        }

        if (GameObject.Find("GameManagers") != null)
        {
            // In explosion mode, any hard hit by something other than ColliderSledge spawns the
            // detonation prefab at the player and fails the run.
            if (ALRORIOSingleton<GameManager>.I.useExplosions && col.gameObject.name != "ColliderSledge")
            {
                if (col.relativeVelocity.sqrMagnitude > ALRORIOSingleton<GameManager>.I.maxImpactSpeed)
                {
                    Instantiate(ALRORIOSingleton<GameManager>.I.detonationPrefab, ALRORIOSingleton<GameManager>.I.getCurrentPlayerTransformPosition(ALRORIOSingleton<GameManager>.I.playerObject), ALRORIOSingleton<GameManager>.I.getCurrentPlayerTransformRotation(ALRORIOSingleton<GameManager>.I.playerObject));
                    ALRORIOSingleton<GameManager>.I.EndGame("Fail");
                }
            }
        }

        // The score penalty applies on every hard hit, but health drops only once per 1.5 s window
        // through canBeHit. An impact exactly equal to the threshold passes the first check yet
        // skips this block.
        if (col.relativeVelocity.sqrMagnitude > ALRORIOSingleton<GameManager>.I.maxImpactSpeed)
        {
            // reset combo
            if(ALRORIOSingleton<GameManager>.I.trafficMode && ALRORIOSingleton<GameManager>.I.inGame)
            {
                // Decrements the GameManager's near-miss count, floored at 0.
                ALRORIOSingleton<GameManager>.I.nearMisses--;

                if(ALRORIOSingleton<GameManager>.I.nearMisses <= 0)
                {
                    ALRORIOSingleton<GameManager>.I.nearMisses = 0;
                }
            }

            ALRORIOSingleton<GameManager>.I.currentLevelScore -= ALRORIOSingleton<GameManager>.I.impactPenalty;

            if (canBeHit)
            {
                canBeHit = false;
                CrashLabel();

                playerHP.currentHealth -= playerHP.damagePerHit;
                totalHP = playerHP.currentHealth;

                StartCoroutine(ExtendBumpPeriod(1.5f));
            }

            // Clearing inGame first keeps later hits from calling EndGame a second time.
            if (playerHP.currentHealth <= 0 && ALRORIOSingleton<GameManager>.I.inGame)
            {
                ALRORIOSingleton<GameManager>.I.inGame = false;
                ALRORIOSingleton<GameManager>.I.EndGame("Fail");

            }

        }


        // Only impacts at or above the threshold reach this point, so gentle touches with traffic
        // never end a highway run.
        if (SceneVehicleSpawner.Instance._gameType != SceneVehicleSpawner.GameType.highwayMode)
        {
            return;
        }

        if (col.transform.gameObject.layer == LayerMask.NameToLayer("TrafficCar"))
        {
            StartCoroutine("GameOver", false);
            // SendMessage without options needs a Crashed receiver on this object; otherwise Unity
            // logs an error.
            gameObject.SendMessage("Crashed");
            return;
        }
    }

    IEnumerator ExtendBumpPeriod(float time)
    {
        yield return new WaitForSeconds(time);
        canBeHit = true;
    }

    /// <summary>
    /// Checks energy every frame and fires the warning and its sound once. Stopping by name works
    /// because Awake started it by name, and a later battery pickup does not restart it.
    /// </summary>
    IEnumerator CheckBattery()
    {
        while (true)
        {
            if (totalEnergy < 5)
            {
                gameObject.SendMessage("EnableLowBattery", SendMessageOptions.DontRequireReceiver);
                SoundEffects(MenuHandlerGameplay.Instance.lowBatterySFX);
                StopCoroutine("CheckBattery");
            }
            yield return null;
        }
    }

    /// <summary>
    /// Each call creates a temporary child with its own 2D AudioSource at quarter volume, destroyed
    /// after the clip's length. The object takes the clip's name, which the battery pickup relies
    /// on to find the low-battery sound.
    /// </summary>
    public void SoundEffects(AudioClip sfxClip)
    {
        GameObject soundEffects = new GameObject(sfxClip.name);
        soundEffects.AddComponent<AudioSource>();
        soundEffects.transform.parent = transform;
        soundEffects.transform.localPosition = Vector3.zero;
        soundEffects.GetComponent<AudioSource>().spatialBlend = 0;
        soundEffects.GetComponent<AudioSource>().volume = 0.25f;

        soundEffects.GetComponent<AudioSource>().clip = sfxClip;
        soundEffects.GetComponent<AudioSource>().Play();
        Destroy(soundEffects, sfxClip.length);
    }

    // destroy label after time
    IEnumerator DisableAfterTime(float time, GameObject g)
    {
        yield return new WaitForSeconds(time);
        // Deactivates rather than destroys, because the label object is shared and reused.
        g.SetActive(false);
    }

    /// <summary>
    /// Every label method reuses the single GameManager takenPointsSpawned object, so a newer label
    /// replaces the text of one still showing, and each call starts its own 0.7 s hide timer.
    /// </summary>
    void TakenPointsLabel(int points)
    {
        if (ALRORIOSingleton<GameManager>.I.inGame)
        {
            GameObject prefab = ALRORIOSingleton<GameManager>.I.takenPointsSpawned;
            prefab.SetActive(true);
            // Reparented under the gameplay canvas on each call so it draws with the HUD.
            prefab.transform.SetParent(MenuHandlerGameplay.Instance.gameplayCanvas.transform);

            prefab.GetComponentInChildren<Text>().text = "+" + points.ToString();

            StartCoroutine(DisableAfterTime(0.7f, prefab.gameObject));
        }
    }

    public void CrashLabel()
    {
        if (ALRORIOSingleton<GameManager>.I.inGame)
        {
            GameObject prefab = ALRORIOSingleton<GameManager>.I.takenPointsSpawned;
            prefab.SetActive(true);
            prefab.transform.SetParent(MenuHandlerGameplay.Instance.gameplayCanvas.transform);

            // Integer Random.Range excludes the array length, so the index stays within
            // crashTexts.
            int randomText = UnityEngine.Random.Range(0, HighwayHandler.Instance.crashTexts.Length);

            prefab.GetComponentInChildren<Text>().text = HighwayHandler.Instance.crashTexts[randomText];

            StartCoroutine(DisableAfterTime(0.7f, prefab.gameObject));
        }
    }

    public void NearMissLabel()
    {
        if (ALRORIOSingleton<GameManager>.I.inGame)
        {

            GameObject prefab = ALRORIOSingleton<GameManager>.I.takenPointsSpawned;
            prefab.SetActive(true);
            prefab.transform.SetParent(MenuHandlerGameplay.Instance.gameplayCanvas.transform);

            int randomText = UnityEngine.Random.Range(0, HighwayHandler.Instance.nearMissTexts.Length);

            prefab.GetComponentInChildren<Text>().text = HighwayHandler.Instance.nearMissTexts[randomText];

            if(ALRORIOSingleton<GameManager>.I.trafficMode)
            {
                // Near-miss bonus cash is added only in traffic mode.
                ALRORIOSingleton<GameManager>.I.totalCurrentCash += 100;
            }

            StartCoroutine(DisableAfterTime(0.7f, prefab.gameObject));
        }
    }

    public void BoostLabel()
    {
        if (ALRORIOSingleton<GameManager>.I.inGame)
        {
            GameObject prefab = ALRORIOSingleton<GameManager>.I.takenPointsSpawned;
            prefab.SetActive(true);
            prefab.transform.SetParent(MenuHandlerGameplay.Instance.gameplayCanvas.transform);
            prefab.GetComponentInChildren<Text>().text = "Boooost!!";
            StartCoroutine(DisableAfterTime(0.7f, prefab.gameObject));
        }
    }


    /// <summary>
    /// Casts two rays per side against trafficCarsLayer: a 1.5 m ray tilted 15 degrees about the
    /// car's forward axis and a 1 m ray straight sideways. While either ray hits, the car's name is
    /// kept. On the first frame both miss after a name was kept, a speed over 50 counts a near
    /// miss, and the name is cleared either way so one pass counts only once.
    /// </summary>
    void CheckNearMiss()
    {

        // Editor-only debug lines drawn along the same four rays.
        Debug.DrawRay(transform.position, Quaternion.AngleAxis(15f, transform.forward) * (-transform.right * 1.5f), Color.white);
        Debug.DrawRay(transform.position, Quaternion.AngleAxis(-15f, transform.forward) * (transform.right * 1.5f), Color.white);
        Debug.DrawRay(transform.position, -transform.right * 1f, Color.white);
        Debug.DrawRay(transform.position, transform.right * 1f, Color.white);


        RaycastHit hit;

        // left side raycast
        if (Physics.Raycast(player.transform.position, (Quaternion.AngleAxis(15f, transform.forward)) * (-transform.right), out hit, 1.5f, trafficCarsLayer))

        {
            currentTrafficCarNameLeft = hit.transform.name;
        }
        else
        {
            if (Physics.Raycast(player.transform.position, -transform.right, out hit, 1f, trafficCarsLayer))
            {
                currentTrafficCarNameLeft = hit.transform.name;
            }
            else
            {
                if (currentTrafficCarNameLeft != null && playerCarController.speed > 50f)
                {
                    nearMisses++;
                    combo++;
                    comboTime = 0f;
                    NearMissSoundEffect();
                    NearMissPoints();

                    currentTrafficCarNameLeft = null;
                }
                else
                {
                    currentTrafficCarNameLeft = null;
                }

            }

        }
        // right side raycast

        if (Physics.Raycast(player.transform.position, (Quaternion.AngleAxis(-15f, transform.forward)) * (transform.right), out hit, 1.5f, trafficCarsLayer))

        {
            currentTrafficCarNameRight = hit.transform.name;
        }
        else
        {
            if (Physics.Raycast(player.transform.position, transform.right, out hit, 1f, trafficCarsLayer))
            {
                currentTrafficCarNameRight = hit.transform.name;
            }
            else
            {
                if (currentTrafficCarNameRight != null && playerCarController.speed > 50f)
                {
                    nearMisses++;
                    combo++;
                    comboTime = 0f;
                    NearMissSoundEffect();
                    NearMissPoints();

                    currentTrafficCarNameRight = null;
                }
                else
                {
                    currentTrafficCarNameRight = null;
                }

            }

        }
    }

    /// <summary>
    /// A single AudioSource kept for the whole run, so a new near miss restarts it and cuts off the
    /// previous clip.
    /// </summary>
    void CreateNearMissSoundEffect()
    {
        GameObject nearMiss = new GameObject("NearMissSound");
        nearMiss.AddComponent<AudioSource>();
        nearMiss.transform.position = transform.position;
        nearMiss.transform.rotation = transform.rotation;
        nearMiss.transform.parent = transform;
        nearMiss.GetComponent<AudioSource>().minDistance = 10.0f;
        nearMiss.GetComponent<AudioSource>().volume = 0.25f;
        nearMiss.GetComponent<AudioSource>().spatialBlend = 0;

        nearMissAudio = nearMiss.GetComponent<AudioSource>();
    }

    void NearMissSoundEffect()
    {

        nearMissAudio.clip = nearMissClips[UnityEngine.Random.Range(0, nearMissClips.Length)];
        // Random pitch between 0.85 and 1 so repeated near-miss sounds differ.
        nearMissAudio.pitch = UnityEngine.Random.Range(0.85f, 1f);
        nearMissAudio.Play();
    }

    /// <summary>
    /// Adds 100 coins and shows the shared label with the text 100.
    /// </summary>
    void NearMissPoints()
    {
        GameObject prefab = ALRORIOSingleton<GameManager>.I.takenPointsSpawned;
        prefab.SetActive(true);
        prefab.transform.SetParent(MenuHandlerGameplay.Instance.gameplayCanvas.transform);

        prefab.GetComponentInChildren<Text>().text = "100";

        StartCoroutine(DisableAfterTime(0.7f, prefab.gameObject));

        totalCoins += 100;
    }

    // GAMEOVER on Arena
    IEnumerator GameOver(bool win)
    {
        // Because gameover is set before the first yield, any other GameOver started meanwhile,
        // such as one per frame from EnergyConsumption, stops here.
        if (gameover)
        {
            yield break;
        }

        gameover = true;

        int currentCoins = UnityEngine.PlayerPrefs.GetInt("PlayerCoins");
        var allSources = GameObject.FindObjectsOfType<AudioSource>();  // stop all audio getting louder/softer after game over (trade-off - can't have overspeed sounds)
        yield return new WaitForSeconds(0.25f);

        MenuHandlerGameplay.Instance.gameplayCanvas.SetActive(false);

        // Saved coins are the stored coins plus totalCoins plus overSpeedCoins, truncated: 1000 +
        // 350 + 12.7 saves 1362.
        UnityEngine.PlayerPrefs.SetInt("PlayerCoins", (int)(currentCoins + totalCoins + overSpeedCoins));

        player.SendMessage("DisableController");

        if (introCam)
        {
            introCam.GetComponent<Animator>().enabled = true;
            introCam.GetComponent<Animator>().Play("Anim_Camera_Arena_Coins");
        }

        yield return new WaitForSeconds(3.0f);
        if (!win)
        {
            MenuHandlerGameplay.Instance.gameoverCanvas.SetActive(true);
            if (MenuHandlerGameplay.Instance.gameoverCanvas.GetComponentInChildren<DisplayTotal>())
            {
                MenuHandlerGameplay.Instance.gameoverCanvas.GetComponentInChildren<DisplayTotal>().Display((int)(totalCoins + overSpeedCoins));
            }
        }

        // WaitForSeconds runs on scaled time, so timeScale is set to 0 only after both waits have
        // finished.
        Time.timeScale = 0;

        // Only sources found before the 0.25 s wait are disabled, and those with a Soundtracks
        // component keep playing.
        foreach (AudioSource aS in allSources)
        {
            if (aS)
            {
                if (aS.GetComponent<Soundtracks>() == null)
                {
                    aS.enabled = false;
                }

            }
        }
    }

    /// <summary>
    /// Needs introCam from Awake and a MagicBox in the scene. The player Rigidbody stays kinematic
    /// during the 3.5 s win camera animation; afterwards this object is toggled off and on and the
    /// intro camera is hidden.
    /// </summary>
    public IEnumerator GameWin()
    {
        MagicBox magicBox = UnityEngine.Object.FindObjectOfType(typeof(MagicBox)) as MagicBox;

        introCam.SetActive(true);

        magicBox.gameObject.SendMessage("AnimateBox");

        playerRigid.isKinematic = true;
        introCam.GetComponent<Animator>().enabled = true;
        introCam.GetComponent<Animator>().Play("Anim_Camera_Arena_Win");

        yield return new WaitForSeconds(3.5f);

        playerRigid.isKinematic = false;

        gameObject.SetActive(false);
        gameObject.SetActive(true);
        introCam.SetActive(false);
        yield return null;
    }
}
