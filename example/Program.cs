/*
 * Each call is followed by Host frames, so that the scene loads, Start calls and coroutines it
 * sets off have run before the next line reads their results.
 */
using UnityEngine;

// Does the host's part: loads the main menu, picks a car and a level, and drives the car in GameScene.
Scenes.Open("MainMenu");
Host.Run(0.1f);
MenuHandlerMainMenu mainMenu = MenuHandlerMainMenu.Instance;
mainMenu.EarnVirtualItem(true);
mainMenu.SelectCar(1);
mainMenu.SelectScene("Level 4");
mainMenu.StartScene();
Host.Run(1.1f);
Debug.Log("Level loaded: " + Application.loadedLevelName + ", " + SimulatorManager.I.currentLevelName);

Host.Frame(0.02f);
GameObject car = GameManager.I.playerObject;
// Host.Frame moves a non-kinematic body by velocity times deltaTime, so at a time scale of 1 the
// next 50 frames of 0.02 s carry the car 20 units along z.
car.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 20);
// Trigger contacts are delivered by hand, as the stub physics detects none.
car.SendMessage("OnTriggerEnter", GameObject.FindGameObjectWithTag("HundredCoins").GetComponent<Collider>());
Host.Run(1f);

MenuHandlerGameplay hud = MenuHandlerGameplay.Instance;
PlayerHandler player = car.GetComponent<PlayerHandler>();
Debug.Log("Car: " + car.name + " at " + car.transform.position + ", coins this run: " + player.totalCoins);
Debug.Log("HP bar: " + hud.totalHPBar.value + ", energy bar: " + hud.totalEnergyBar.value.ToString("0.000") +
    ", over-speed bar: " + hud.overSpeedBar.GetBool("BarEnabled"));

car.SendMessage("OnTriggerEnter", GameObject.FindGameObjectWithTag("DeadZone").GetComponent<Collider>());
Debug.Log("Game over canvas: " + hud.gameoverCanvas.activeSelf);
player.StartCoroutine("GameOver", false);
Host.Run(3.5f);
Debug.Log("Stored coins: " + PlayerPrefs.GetInt("PlayerCoins"));
