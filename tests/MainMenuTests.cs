/*
 * Tests for the main menu handler, run against the loaded MainMenu scene. Each test begins from
 * the state the Play base sets up: cleared PlayerPrefs, normal time scale, full volume and console
 * output captured into log. The tests set stored preferences, open the scene and call menu
 * methods. Then they check menu objects, preferences and engine settings. Host.Run advances time
 * so that delayed effects can be checked, and log shows ads, quits and URL opens.
 */
using UnityEngine;
using Xunit;

public class MainMenuTests : Play
{
    /// <summary>
    /// Expression-bodied, so it reads MenuHandlerMainMenu.Instance again on every access and
    /// follows whichever handler the latest scene open created.
    /// </summary>
    MenuHandlerMainMenu menu => MenuHandlerMainMenu.Instance;

    void Open()
    {
        Scenes.Open("MainMenu");
        // Steps one 0.02-second frame so the menu's startup code runs before the assertions.
        Host.Frame(0.02f);
    }

    [Fact]
    public void StartUpOnAFreshInstall()
    {
        // Time scale starts at 0 so the test can show that startup resets it to 1.
        Time.timeScale = 0;
        Open();
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(60, Application.targetFrameRate);
        Assert.True(PlayerPrefs.HasKey("PlayerCoins"));
        Assert.Equal(0, PlayerPrefs.GetInt("PlayerCoins"));
        Assert.Equal(1, PlayerPrefs.GetInt("PlayerVolume"));
        Assert.True(menu.soundsOn);
        Assert.True(menu.entranceMenu.activeSelf);
    }

    /// <summary>
    /// The cases cover 0 and 7, so 7 is treated as sound on as well as 1.
    /// </summary>
    [Theory]
    [InlineData(0, false)]
    [InlineData(7, true)]
    public void StartUpReadsTheStoredSoundState(int volume, bool on)
    {
        PlayerPrefs.SetInt("PlayerVolume", volume);
        Open();
        Assert.Equal(on, menu.soundsOn);
        Assert.Equal(on ? 1f : 0f, AudioListener.volume);
        Assert.Same(on ? menu.soundsONSprite : menu.soundsOFFSprite, menu.soundSprite.sprite);
    }

    [Fact]
    public void ReturnFromGameReopensTheCarChoice()
    {
        // With ReturnFromGame set, startup skips the entrance menu, reopens vehicle selection and
        // shows the stored car.
        PlayerPrefs.SetInt("ReturnFromGame", 1);
        PlayerPrefs.SetInt("CarIndex", 1);
        Open();
        Assert.True(menu.selectVehicleMenu.activeSelf);
        Assert.False(menu.entranceMenu.activeSelf);
        Assert.True(menu.showroom.activeSelf);
        Assert.True(Showroom.Instance.vehicles[1].activeSelf);
        Assert.False(Showroom.Instance.vehicles[0].activeSelf);
        // Startup clears the flag, so the next plain launch shows the entrance menu.
        Assert.Equal(0, PlayerPrefs.GetInt("ReturnFromGame"));
    }

    [Fact]
    public void MenuSwitching()
    {
        Open();
        menu.EnableMenu(menu.getCoinsMenu);
        Assert.True(menu.getCoinsMenu.activeSelf);
        Assert.False(menu.entranceMenu.activeSelf);

        // GraphicsMenu toggles. Opening it hides the logo title, opening options hides it again, a
        // later call closes options, and the final call brings the title back.
        menu.GraphicsMenu();
        Assert.True(menu.graphicsMenu.activeSelf);
        Assert.False(menu.logoTitle.activeSelf);
        menu.OptionsMenu();
        Assert.True(menu.optionsMenu.activeSelf);
        Assert.False(menu.graphicsMenu.activeSelf);
        menu.GraphicsMenu();
        Assert.False(menu.optionsMenu.activeSelf);
        menu.GraphicsMenu();
        Assert.True(menu.logoTitle.activeSelf);

        // ExitMenu also toggles: the first call shows the exit menu and the second hides it.
        menu.ExitMenu();
        Assert.True(menu.exitMenu.activeSelf);
        menu.ExitMenu();
        Assert.False(menu.exitMenu.activeSelf);
        menu.DisableBackground();
        Assert.False(menu.backgroundMenu.activeSelf);
        menu.EnableBackground();
        Assert.True(menu.backgroundMenu.activeSelf);
    }

    [Fact]
    public void EscapeOpensTheExitMenuAfterADelayButNotInTheShowroom()
    {
        Open();
        Host.PressKey(KeyCode.Escape);
        // At 0.1 s the exit menu is still closed, and by 0.3 s total it is open, so the delay
        // falls between those times.
        Host.Run(0.1f);
        Assert.False(menu.exitMenu.activeSelf);
        Host.Run(0.2f);
        Assert.True(menu.exitMenu.activeSelf);

        menu.EnableMenu(menu.entranceMenu);
        // While the showroom is open, Escape neither opens the exit menu nor leaves the entrance
        // menu, even after 0.5 s.
        menu.ShowroomMenu();
        Host.PressKey(KeyCode.Escape);
        Host.Run(0.5f);
        Assert.False(menu.exitMenu.activeSelf);
        Assert.True(menu.entranceMenu.activeSelf);
    }

    [Fact]
    public void CarChoice()
    {
        Open();
        menu.SelectCar(1);
        Assert.Equal(1, PlayerPrefs.GetInt("CarIndex"));
        menu.ShowroomMenu();
        Assert.True(menu.showroom.activeSelf);
        Assert.True(Showroom.Instance.vehicles[1].activeSelf);
        Assert.False(Showroom.Instance.vehicles[0].activeSelf);
        menu.ShowroomMenu();
        Assert.False(menu.showroom.activeSelf);
    }

    [Fact]
    public void SoundToggle()
    {
        Open();
        menu.EnableSound();
        Assert.Equal(0, PlayerPrefs.GetInt("PlayerVolume"));
        Assert.Equal(0f, AudioListener.volume);
        Assert.Same(menu.soundsOFFSprite, menu.soundSprite.sprite);
        menu.EnableSound();
        Assert.Equal(1, PlayerPrefs.GetInt("PlayerVolume"));
        Assert.Equal(1f, AudioListener.volume);
        Assert.Same(menu.soundsONSprite, menu.soundSprite.sprite);
    }

    [Fact]
    public void CoinsLabelAndRewardedAd()
    {
        PlayerPrefs.SetInt("PlayerCoins", 200);
        Open();
        Assert.Equal("200", menu.coinsLabel.text);
        // A false reward flag leaves coins unchanged. A true flag takes 200 to 1700, which is 1500
        // coins, and the label updates after one frame.
        menu.EarnVirtualItem(false);
        Assert.Equal(200, PlayerPrefs.GetInt("PlayerCoins"));
        menu.EarnVirtualItem(true);
        Host.Frame(0.02f);
        Assert.Equal("1700", menu.coinsLabel.text);
    }

    [Fact]
    public void GraphicsQuality()
    {
        Open();
        // Medium, high and low map to quality levels 3, 5 and 0.
        menu.MedGraphics();
        Assert.Equal(3, QualitySettings.GetQualityLevel());
        menu.HighGraphics();
        Assert.Equal(5, QualitySettings.GetQualityLevel());
        menu.LowGraphics();
        Assert.Equal(0, QualitySettings.GetQualityLevel());
    }

    [Fact]
    public void LevelStartShowsAnAdThenLoadsGameScene()
    {
        Open();
        menu.SelectScene("Level 2");
        Assert.Equal("Level 2", PlayerPrefs.GetString("SceneIndex"));
        Assert.Equal("Level 2", PlayerPrefs.GetString("SelectedLevelGameObjectName"));
        menu.StartScene();
        // The interstitial is absent at 0.4 s and shown by 0.6 s while MainMenu is still loaded.
        // GameScene loads by 1.1 s and gets the level name.
        Host.Run(0.4f);
        Assert.DoesNotContain("interstitial", log.ToString());
        Host.Run(0.2f);
        Assert.Contains("interstitial shown", log.ToString());
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Host.Run(0.5f);
        Assert.Equal("GameScene", Application.loadedLevelName);
        Assert.Equal("Level 2", SimulatorManager.I.currentLevelName);
    }

    [Fact]
    public void NoAdWhenBackFromAGame()
    {
        Open();
        // The flag is set after startup, so it still holds when the level is chosen, and no
        // interstitial appears within 1 s.
        PlayerPrefs.SetInt("ReturnFromGame", 1);
        menu.SelectScene("Level 2");
        Host.Run(1f);
        Assert.DoesNotContain("interstitial", log.ToString());
    }

    [Fact]
    public void FreeDrive()
    {
        Open();
        menu.LoadFreeDrive();
        Assert.Equal("FreeDrive", PlayerPrefs.GetString("SceneIndex"));
        Assert.Equal("FreeDrive", PlayerPrefs.GetString("SelectedLevelGameObjectName"));
        Host.Run(0.6f);
        Assert.Contains("interstitial shown", log.ToString());
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Host.Run(0.5f);
        Assert.Equal("FreeDrive", Application.loadedLevelName);
    }

    [Fact]
    public void ExitAndOpenURL()
    {
        Open();
        menu.Exit();
        menu.OpenURL("https://example.com/more-games");
        Scenes.Open("GameScene");
        MenuHandlerGameplay.Instance.Exit();
        MenuHandlerGameplay.Instance.OpenURL("https://example.com/rate");
        // Split yields one more piece than the number of matches, so subtracting 1 counts the quit
        // calls: one from each handler.
        Assert.Equal(2, log.ToString().Split("Application.Quit").Length - 1);
        Assert.Contains("Application.OpenURL https://example.com/more-games", log.ToString());
        Assert.Contains("Application.OpenURL https://example.com/rate", log.ToString());
    }
}
