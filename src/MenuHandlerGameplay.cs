/*
 * Runs the in-game HUD and pause flow. A single instance is found lazily through Instance, and
 * Start sets the time scale and restores the saved mute state. Buttons route through EnableMenu,
 * which hides the other panels and the gameplay canvas before showing one and logging a screen
 * view. Pausing sets Time.timeScale to 0 and disables every AudioSource that lacks a Soundtracks
 * component, and resuming re-enables them. Scene changes start two coroutines together, one
 * showing an interstitial after 0.5 s and one loading after 1 s, so the ad request always comes
 * first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MenuHandlerGameplay : MonoBehaviour
{
    /// <summary>
    /// Cached by Instance; stays null until the first read of Instance finds the component in the
    /// scene.
    /// </summary>
    static MenuHandlerGameplay _Instance;
    
    public Slider totalEnergyBar, totalHPBar;
    public Text totalPointsLabel;
    public Animator overSpeedBar;
    public Text coinsNumberLabel, ringsNumberLabel;
    
    public GameObject gameplayCanvas, gameoverCanvas, gamewinCanvas, loadingCanvas;
    public GameObject exitMenu;
    public AudioClip batterySFX, coinsSFX, lowBatterySFX;
    public GameObject optionsMenu;
    
    //Sound system
    public Image soundSprite;
    public Sprite soundsONSprite,soundsOFFSprite;
    
    //Bools
    public bool optionsMenuOn, exitMenuOn;
    public bool soundsOn;
    
    public Analytics analytics;
    
    /// <summary>
    /// Looks the component up on first use and caches it; returns null if none exists in the loaded
    /// scene, and searches again once the cached object has been destroyed.
    /// </summary>
    public static MenuHandlerGameplay Instance
    {
        get
        {
            if (_Instance == null) _Instance = GameObject.FindObjectOfType<MenuHandlerGameplay>();
            return _Instance;
        }
    }
    
    void Start()
    {
		// Uses the shared global time scale only when an object named GameManagers is present, so
		// the scene also runs at normal speed when started without it.
		if(GameObject.Find ("GameManagers") != null){
        	Time.timeScale = GameManager.I.globalTimeScale;
		}else{
			Time.timeScale = 1;
		}
        
        //Displaying sound option stuff
        if(PlayerPrefs.HasKey("PlayerVolume")){
            // PlayerVolume is 0 for muted and 1 otherwise; with no saved key the listener volume
            // and sprite are left as they are and only soundsOn is set.
            if(PlayerPrefs.GetInt("PlayerVolume") == 0){
                AudioListener.volume = 0f;
                soundSprite.sprite = soundsOFFSprite;
                soundsOn = false;
            }
            else{
                AudioListener.volume = 1f;
                soundSprite.sprite = soundsONSprite;
                soundsOn = true;
            }
        }else{
            soundsOn = true;
        }
    }
    
    /// <summary>
    /// Sets the flag read by MenuHandlerMainMenu.Start, which then opens vehicle selection and the
    /// showroom instead of the entrance menu.
    /// </summary>
    public void SetReturnFromGame(){
        PlayerPrefs.SetInt("ReturnFromGame", 1);
    }
    
    public void EnableMenu(GameObject activeMenu){
        // A null argument only hides the options panel and leaves the other panels, the HUD and
        // analytics untouched; the closing branch of OptionsMenu relies on this.
        if(activeMenu == null){
            optionsMenu.SetActive(false);
            return;
        }
        
        //Disabling branch menues
        optionsMenu.SetActive(false);
        loadingCanvas.SetActive(false);
        exitMenu.SetActive(false);
        
        // The HUD is hidden whenever a menu opens; only the closing branch of OptionsMenu shows it
        // again.
        gameplayCanvas.SetActive(false);
        
        activeMenu.SetActive(true);
        
        analytics.LogScreenView("InGame menu view: "+activeMenu.gameObject.name);
        
    }
    
    void Update(){
        // Escape reacts only while GameManager.I.inGame is true, and each press starts its own
        // coroutine.
        if (Input.GetKeyDown (KeyCode.Escape) && GameManager.I.inGame) {
            StartCoroutine(ShowExitDelayed());
		}
    }
    
    /// <summary>
    /// WaitForSeconds uses scaled time, so while Time.timeScale is 0 this wait does not finish
    /// until time resumes.
    /// </summary>
    IEnumerator ShowExitDelayed(){
        yield return new WaitForSeconds(.2f);
        EnableMenu(exitMenu);
    }
    
    public void DisableMenu(GameObject activeMenu){
        activeMenu.SetActive(false);
    }
    
    /// <summary>
    /// Pauses without touching menus: audio sources carrying Soundtracks keep playing and all
    /// others are disabled; sources created after this call are not affected.
    /// </summary>
    public void FreezeGame(){
        //INGAME PAUSE CASE
        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        Time.timeScale = 0f;
        foreach(AudioSource audioS in allAudioSources){
            if(audioS.GetComponent<Soundtracks>() == null)
            audioS.enabled = false;
        }
    }
    
    /// <summary>
    /// Clears optionsMenuOn so the next OptionsMenu call takes its opening branch; the time scale
    /// is read from GameManager.I directly.
    /// </summary>
    public void UnFreezeGame(){
        //INGAME UNPAUSE CASE
        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        Time.timeScale = GameManager.I.globalTimeScale;
        
        foreach(AudioSource audioS in allAudioSources){
            if(audioS.GetComponent<Soundtracks>() == null)
            audioS.enabled = true;
        }
        
        optionsMenuOn=false;
    }
    
    public void OptionsMenu(){
        // Collected before the branch so one list serves either the mute or the unmute loop.
        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        
        // Toggles between opening options (time stopped, effects muted, HUD hidden) and closing them
        // (time, effects and HUD restored).
        if(!optionsMenuOn){
            EnableMenu(optionsMenu);
            Time.timeScale = 0f;
            optionsMenuOn = true;
            
            foreach(AudioSource audioS in allAudioSources){
                if(audioS.GetComponent<Soundtracks>() == null)
                audioS.enabled = false;
            }
        }else{
            // EnableMenu(null) only hides the options panel, so the HUD hidden on opening is
            // reactivated explicitly.
            EnableMenu (null);
            gameplayCanvas.SetActive(true);
			if(GameObject.Find ("GameManagers") != null){
            	Time.timeScale = GameManager.I.globalTimeScale;
			}else{
				Time.timeScale = 1;
			}
            
            optionsMenu.SetActive(false);
            optionsMenuOn = false;
            
            foreach(AudioSource audioS in allAudioSources){
                if(audioS.GetComponent<Soundtracks>() == null)
                audioS.enabled = true;
            }
        }
    }
    
    public void EnableSound(){
        // A missing key reads as 0, so the first press on a fresh install turns sound on and saves
        // 1.
        if(PlayerPrefs.GetInt("PlayerVolume") == 0){
            PlayerPrefs.SetInt("PlayerVolume",1);
            AudioListener.volume = 1f;
            soundSprite.sprite = soundsONSprite;
            soundsOn = true;
        }else{
            PlayerPrefs.SetInt("PlayerVolume",0);
            AudioListener.volume = 0f;
            soundSprite.sprite = soundsOFFSprite;
            soundsOn = false;
        }
    }
    
    /// <summary>
    /// Moves the object tagged Player to the spawner's position and rotation; its velocity is not
    /// changed here.
    /// </summary>
    public void ResetCar(){
        SceneVehicleSpawner check = FindObjectOfType<SceneVehicleSpawner>();
        
        GameObject.FindGameObjectWithTag("Player").transform.position = check.transform.position;
        GameObject.FindGameObjectWithTag("Player").transform.rotation = check.transform.rotation;
    }
    
    public void RestartScene(){
        // Reloads the current scene by build index at once, with no ad.
        Application.LoadLevel (Application.loadedLevel);
    }
    
    public void MainMenu(){
        Application.LoadLevel (0);
    }
    
    /// <summary>
    /// Both coroutines start in the same frame: the ad at 0.5 s and the reload by name at 1 s, both
    /// in scaled time, so they stall while the game is paused.
    /// </summary>
    public void RestartSceneAd(){
        StartCoroutine(showAdDelayed());
        StartCoroutine(startSceneDelayed(Application.loadedLevelName));
    }
    
    public void MainMenuAd(){
        StartCoroutine(showAdDelayed());
        StartCoroutine(startHomeDelayed());
    }
    
     public void OpenURL(string mgURL){
        Application.OpenURL (mgURL);
    }
    
    public void Exit(){
        Application.Quit();
    }
    
    IEnumerator showAdDelayed(){
        yield return new WaitForSeconds(.5f);
        AdNetworks.I.ShowInterstitial();   
    }
    
     IEnumerator startHomeDelayed(){
        yield return new WaitForSeconds(1f);
        Application.LoadLevel (0);      
    }
    
    IEnumerator startSceneDelayed(string selectedLevelName){
        yield return new WaitForSeconds(1f);
        Application.LoadLevel (selectedLevelName);
    }
    
    /// <summary>
    /// Example: a current level name of "Level 4" gives 5, stores "Level 5" under SceneIndex and
    /// SelectedLevelGameObjectName, shows the ad after 0.5 s and loads GameScene after 1 s.
    /// </summary>
    public void NextLevel(){
        int num = ParseLevelData() + 1;
        string str = "Level " + num;
        
        Debug.Log(str);
        PlayerPrefs.SetString("SceneIndex", str);
        
        StartCoroutine(showAdDelayed());
        SetLevelStringName(str);
        StartCoroutine(startSceneDelayed("GameScene"));
    }
    
    public void SetLevelStringName(string name){
        PlayerPrefs.SetString("SelectedLevelGameObjectName", name);
    }
    
    /// <summary>
    /// Expects a name of the form word, space, number; the second space-separated piece is parsed,
    /// so "Level 12" returns 12, while a name with no space or a non-numeric second piece throws.
    /// </summary>
    public int ParseLevelData(){
        string levelName = SimulatorManager.I.currentLevelName;
        string[] pieces = levelName.Split(new char[] {' '});
        return int.Parse(pieces[1]);
    }
}
