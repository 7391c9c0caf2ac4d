/*
 * Checks the in-game menu: start-up time scale and sound, menu switching, pausing, the sound
 * toggle, car reset and the scene changes for restart, next level and main menu. The constructor
 * only opens the scene, and each test runs the first frame itself. Settings changed before that
 * frame, such as globalTimeScale or the stored volume, are what start-up picks up. Sources splits
 * audio sources by whether they carry Soundtracks.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GameplayMenuTests : Play
{
    MenuHandlerGameplay menu => MenuHandlerGameplay.Instance;

    public GameplayMenuTests()
    {
        Scenes.Open("GameScene");
    }

    static AudioSource[] Sources(bool music) =>
        Object.FindObjectsOfType<AudioSource>().Where(s => (s.GetComponent<Soundtracks>() != null) == music).ToArray();

    [Fact]
    public void StartUpTakesTheManagersTimeScaleAndTheStoredSound()
    {
        GameManager.I.globalTimeScale = 0.5f;
        PlayerPrefs.SetInt("PlayerVolume", 0);
        Host.Frame(0.02f);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.False(menu.soundsOn);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Same(menu.soundsOFFSprite, menu.soundSprite.sprite);
    }

    [Fact]
    public void StartUpWithoutGameManagersRunsAtNormalSpeed()
    {
        GameManager.I.globalTimeScale = 0.5f;
        // With no object named GameManagers, start-up ignores the 0.5 and runs at 1 with sound on.
        GameObject.Find("GameManagers").name = "Elsewhere";
        Host.Frame(0.02f);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(menu.soundsOn);
    }

    [Fact]
    public void Menus()
    {
        Host.Frame(0.02f);
        // Opening exit over options hides both options and the gameplay canvas and logs the view.
        // EnableMenu(null) then closes options but leaves exit open.
        menu.OptionsMenu();
        menu.EnableMenu(menu.exitMenu);
        Assert.True(menu.exitMenu.activeSelf);
        Assert.False(menu.optionsMenu.activeSelf);
        Assert.False(menu.gameplayCanvas.activeSelf);
        Assert.Contains("InGame menu view: Exit", log.ToString());

        menu.optionsMenu.SetActive(true);
        menu.EnableMenu(null);
        Assert.False(menu.optionsMenu.activeSelf);
        Assert.True(menu.exitMenu.activeSelf);
        menu.DisableMenu(menu.exitMenu);
        Assert.False(menu.exitMenu.activeSelf);
    }

    [Fact]
    public void EscapeOpensTheExitMenuOnlyInGame()
    {
        // Escape opens the exit menu after a delay: still shut at 0.1 s, open by 0.3 s. With
        // inGame false, it opens nothing.
        Host.PressKey(KeyCode.Escape);
        Host.Run(0.1f);
        Assert.False(menu.exitMenu.activeSelf);
        Host.Run(0.2f);
        Assert.True(menu.exitMenu.activeSelf);

        menu.DisableMenu(menu.exitMenu);
        GameManager.I.inGame = false;
        Host.PressKey(KeyCode.Escape);
        Host.Run(0.5f);
        Assert.False(menu.exitMenu.activeSelf);
    }

    [Fact]
    public void PauseStopsTimeAndEffectsButNotMusic()
    {
        GameManager.I.globalTimeScale = 0.5f;
        Host.Frame(0.02f);
        // The options toggle pauses (time 0, effect sources off, music on) and resumes at the
        // manager's 0.5, as FreezeGame and UnFreezeGame do.
        menu.OptionsMenu();
        Assert.True(menu.optionsMenu.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.All(Sources(false), s => Assert.False(s.enabled));
        Assert.All(Sources(true), s => Assert.True(s.enabled));
        menu.OptionsMenu();
        Assert.False(menu.optionsMenu.activeSelf);
        Assert.True(menu.gameplayCanvas.activeSelf);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.All(Sources(false), s => Assert.True(s.enabled));

        menu.FreezeGame();
        Assert.Equal(0f, Time.timeScale);
        Assert.All(Sources(false), s => Assert.False(s.enabled));
        menu.UnFreezeGame();
        Assert.Equal(0.5f, Time.timeScale);
        Assert.All(Sources(false), s => Assert.True(s.enabled));
    }

    [Fact]
    public void SoundToggleOnAFreshInstallTurnsSoundOn()
    {
        // With no stored volume, the first toggle writes 1 and shows the on sprite. The second
        // writes 0 and mutes the listener.
        Host.Frame(0.02f);
        menu.EnableSound();
        Assert.Equal(1, PlayerPrefs.GetInt("PlayerVolume"));
        Assert.True(menu.soundsOn);
        Assert.Same(menu.soundsONSprite, menu.soundSprite.sprite);
        menu.EnableSound();
        Assert.Equal(0, PlayerPrefs.GetInt("PlayerVolume"));
        Assert.Equal(0f, AudioListener.volume);
    }

    [Fact]
    public void ResetCarPutsThePlayerAtTheSpawner()
    {
        Host.Frame(0.02f);
        GameObject car = GameObject.FindGameObjectWithTag("Player");
        Transform spawner = SceneVehicleSpawner.Instance.transform;
        spawner.rotation = Quaternion.Euler(0, 90, 0);
        car.transform.position = new Vector3(5, 1, 50);
        menu.ResetCar();
        Assert.Equal(spawner.position, car.transform.position);
        Assert.Equal(spawner.rotation, car.transform.rotation);
    }

    [Fact]
    public void SceneFlow()
    {
        // A destroyed menu tests false, so the old instance shows when the reload happened.
        // RestartScene reloads within one frame. RestartSceneAd shows the interstitial by 0.6 s
        // and reloads before 1.1 s.
        MenuHandlerGameplay before = menu;
        before.RestartScene();
        Host.Frame(0.02f);
        Assert.False(before);
        Assert.Equal("GameScene", Application.loadedLevelName);

        before = menu;
        before.RestartSceneAd();
        Host.Run(0.6f);
        Assert.Contains("interstitial shown", log.ToString());
        Assert.True(before);
        Host.Run(0.5f);
        Assert.False(before);
        Assert.Equal("GameScene", Application.loadedLevelName);

        // After SetReturnFromGame, MainMenuAd reaches level 0 within 1.1 s, and the main menu
        // opens on vehicle selection with the showroom.
        menu.SetReturnFromGame();
        menu.MainMenuAd();
        Host.Run(1.1f);
        Assert.Equal(0, Application.loadedLevel);
        Host.Frame(0.02f);
        Assert.True(MenuHandlerMainMenu.Instance.selectVehicleMenu.activeSelf);
        Assert.True(MenuHandlerMainMenu.Instance.showroom.activeSelf);
    }

    [Fact]
    public void MainMenuLoadsTheFirstScene()
    {
        menu.MainMenu();
        Host.Frame(0.02f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
    }

    [Fact]
    public void NextLevelBuildsTheFollowingLevel()
    {
        // From Level 4, NextLevel stores Level 5 under both keys at once. After the ad and reload,
        // only Level 5 is in the scene.
        PlayerPrefs.SetString("SelectedLevelGameObjectName", "Level 4");
        Scenes.Open("GameScene");
        Host.Frame(0.02f);
        menu.NextLevel();
        Assert.Equal("Level 5", PlayerPrefs.GetString("SceneIndex"));
        Assert.Equal("Level 5", PlayerPrefs.GetString("SelectedLevelGameObjectName"));
        Host.Run(1.1f);
        Assert.Contains("interstitial shown", log.ToString());
        Assert.Equal("GameScene", Application.loadedLevelName);
        Assert.Equal("Level 5", SimulatorManager.I.currentLevelName);
        Assert.True(GameObject.Find("Level 5").activeSelf);
        Assert.Null(GameObject.Find("Level 4"));
    }
}
