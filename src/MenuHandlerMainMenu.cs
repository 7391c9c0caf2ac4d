/*
 * Drives the main menu. Start resets the time scale and frame-rate target, seeds the coin and
 * volume keys in PlayerPrefs, and, when the gameplay scene set ReturnFromGame, reopens vehicle
 * selection with the showroom. Panels are switched through EnableMenu, which hides every branch
 * panel before showing one, while the options, exit, graphics and showroom panels toggle on their
 * own flags. The coin count lives only in PlayerPrefs and is copied into the label each frame.
 * Level and mode choices are saved under SceneIndex and SelectedLevelGameObjectName, then
 * coroutines show an interstitial after 0.5 s and load a scene after 1 s.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MenuHandlerMainMenu : MonoBehaviour
{
    //Properties
    public int playerCoins{
        // Reads PlayerPrefs on every access, so it reflects the latest SetInt, including the
        // reward from EarnVirtualItem.
        get{ return PlayerPrefs.GetInt("PlayerCoins"); }
    }
    
    //App
    static MenuHandlerMainMenu _Instance;
    
    //GUI stuff
    public Text coinsLabel;
    public GameObject backgroundMenu;
    public GameObject entranceMenu, optionsMenu,exitMenu,graphicsMenu, gameTypeMenu, selectVehicleMenu,showroom,freeRideStagesMenu, parkingStagesMenu,getCoinsMenu,loadingMenu,achievementsMenu,logoTitle;
    /// <summary>
    /// Toggle states for the panels with their own open/close methods; EnableMenu switches panels
    /// only and leaves these flags as they are.
    /// </summary>
    public bool optionsMenuOn,exitMenuOn,graphicsMenuOn,showroomMenuOn;
    
    //Sound system
    public bool soundsOn;
    public Image soundSprite;
    public Sprite soundsONSprite,soundsOFFSprite;
    public AudioSource musicSource;
    
    public static MenuHandlerMainMenu Instance
    {
        get
        {
            // Looks the component up on first use and caches it; returns null if none exists in
            // the scene.
            if (_Instance == null) _Instance = GameObject.FindObjectOfType<MenuHandlerMainMenu>();
            return _Instance;
        }
    }
    
    private void Start(){
        // Time.timeScale persists across scene loads, so a level left while paused would otherwise
        // keep this menu frozen at 0.
        Time.timeScale = 1;
        Application.targetFrameRate = 60;
        
        //Store for coins
        if(!PlayerPrefs.HasKey("PlayerCoins")){
            PlayerPrefs.SetInt("PlayerCoins",0);
        }
        
        //Displaying sound option stuff
        if(!PlayerPrefs.HasKey("PlayerVolume")){
            // On first launch sound is marked on and the key saved as 1, without touching the
            // listener volume or sprite.
            PlayerPrefs.SetInt("PlayerVolume",1);
            soundsOn = true;
        }else{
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
        }
        
        Debug.Log(PlayerPrefs.GetInt("ReturnFromGame")+"...return?");
        
        // After a return from a level, vehicle selection opens; showroomMenuOn is cleared first so
        // ShowroomMenu takes its opening branch and spawns a car, and the flag is reset so the
        // next launch shows the entrance menu.
        if(PlayerPrefs.GetInt("ReturnFromGame") != 0){
            EnableMenu(selectVehicleMenu);
            showroomMenuOn = false;
            ShowroomMenu();
            PlayerPrefs.SetInt("ReturnFromGame",0);
        }
    }
    
    private void Update(){
        DisplayingGUI();
        
        if (Input.GetKeyDown (KeyCode.Escape)){
            // Escape is ignored while the showroom is open.
            if(!showroomMenuOn){
                StartCoroutine(ShowExitDelayed());
            }
		}
    }
    
    IEnumerator ShowExitDelayed(){
        // The entrance menu hides at once, while the exit menu appears only after 0.2 s of scaled
        // time.
        entranceMenu.SetActive(false);
        yield return new WaitForSeconds(0.2F);
        EnableMenu(exitMenu);
    }
    
    //------GUI BRANCHING METHODS-------------
    public void EnableMenu(GameObject activeMenu){
        entranceMenu.SetActive(false);
        
        optionsMenu.SetActive(false);
        graphicsMenu.SetActive(false);
        gameTypeMenu.SetActive(false);
        selectVehicleMenu.SetActive(false);
        freeRideStagesMenu.SetActive(false);
        parkingStagesMenu.SetActive(false);
        getCoinsMenu.SetActive(false);
        loadingMenu.SetActive(false);
        achievementsMenu.SetActive(false);
        exitMenu.SetActive(false);
        
        activeMenu.SetActive(true);
    }
    
    public void OptionsMenu(){
        // Opening options closes the graphics panel and clears its flag, and GraphicsMenu does the
        // reverse, so at most one of the two is open through these methods.
        if(!optionsMenuOn){
            optionsMenu.SetActive(true);
            optionsMenuOn = true;
            
            graphicsMenu.SetActive(false);
            graphicsMenuOn = false;
        }else{
            optionsMenu.SetActive(false);
            optionsMenuOn = false;
        }
    }
    
    public void ExitMenu(){
        if(!exitMenuOn){
            exitMenu.SetActive(true);
            exitMenuOn = true;
        }else{
            exitMenu.SetActive(false);
            exitMenuOn = false;
        }
    }
    
    public void GraphicsMenu(){
        // Opening graphics also hides the logo and closes options; closing it brings the logo back
        // but does not reopen options.
        if(!graphicsMenuOn){
            logoTitle.SetActive(false);
            graphicsMenu.SetActive(true);
            graphicsMenuOn = true;
            optionsMenu.SetActive(false);
            optionsMenuOn = false;
        }else{
            logoTitle.SetActive(true);
            graphicsMenu.SetActive(false);
            graphicsMenuOn = false;
        }
    }
    
    public void EnableSound(){
        // A missing key reads as 0, so the first press turns sound on and saves 1.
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
    
    public void EnableBackground(){
        backgroundMenu.SetActive(true);
    }
    
    public void DisableBackground(){
        backgroundMenu.SetActive(false);
    }
    
    public void ShowroomMenu(){
        // Each opening asks Showroom.Instance to spawn a car; closing only hides the panel.
        if(!showroomMenuOn){
            showroom.SetActive(true);
            showroomMenuOn = true;
            
            Showroom.Instance.SpawnCar();
        }else{
            showroom.SetActive(false);
            showroomMenuOn = false;
        }
    }
    
    //------------------------------------------------------------------
    
    public void SelectCar(int carIndex){
        PlayerPrefs.SetInt("CarIndex", carIndex);
    }
    
    public void SelectScene(string selectedLevelIndex){
        PlayerPrefs.SetString("SceneIndex",selectedLevelIndex);
        SetLevelStringName(selectedLevelIndex);
        
        // The interstitial is skipped while ReturnFromGame is non-zero.
        if(PlayerPrefs.GetInt("ReturnFromGame") == 0){
            StartCoroutine(showAdDelayed());
        }
    }
    
    IEnumerator showAdDelayed(){
        Debug.Log("showingAdDelayed()...");
        yield return new WaitForSeconds(.5f);
        AdNetworks.I.ShowInterstitial();   
    }
    
    public void SetLevelStringName(string name){
        PlayerPrefs.SetString("SelectedLevelGameObjectName", name);
    }
    
    public void StartScene(){
        // Always loads the scene named GameScene after 1 s, whatever level SelectScene saved.
        StartCoroutine(startSceneDelayed("GameScene"));
    }
    
    IEnumerator startSceneDelayed(string selectedLevelName){
        yield return new WaitForSeconds(1f);
        Application.LoadLevel (selectedLevelName);
    }
    
    public void DisplayingGUI(){
        // Compares the text first so the label is reassigned only when the stored count changes.
        if(coinsLabel.text != playerCoins.ToString()){
            coinsLabel.text = playerCoins.ToString();
        }
    }
    
    //Graphics Quality Settings
    public void LowGraphics(){
        // Indices refer to the project's quality levels list; these three methods pass 0, 3 and 5.
        QualitySettings.SetQualityLevel(0);
    }
    
    public void MedGraphics(){
        QualitySettings.SetQualityLevel(3);
    }
    
    public void HighGraphics(){
        QualitySettings.SetQualityLevel(5);
    }
    
    public void EarnVirtualItem(bool successful){
        // A successful result adds 1500 to the stored count, so 200 becomes 1700; a failed one
        // changes nothing.
        if (successful){
            PlayerPrefs.SetInt("PlayerCoins", playerCoins + 1500);
        } else {
            // Player cancelled ad or network error.  
        }
    }
    
    public void Exit(){
        Application.Quit();
    }
    
    public void OpenURL(string mgURL){
        Application.OpenURL (mgURL);
    }
    
    public void LoadFreeDrive(){
        // Free drive stores the same name under both keys and loads the scene named FreeDrive
        // directly instead of GameScene.
        PlayerPrefs.SetString("SceneIndex","FreeDrive");
        SetLevelStringName("FreeDrive");
        
        StartCoroutine(showAdDelayed());
        StartCoroutine(startSceneDelayed("FreeDrive"));
    }
}
