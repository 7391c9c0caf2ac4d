/*
 * Keeps a run's state in public fields that other scripts read and change. AddScore, DeductCoins
 * and DeductRings update a total and copy it into a label of MenuHandlerGameplay.Instance, so that
 * menu handler must exist whenever they are called. Coins or rings counting down to zero end the
 * run as a win through EndGame, which clears inGame and shows a result canvas.
 */
using UnityEngine;

/// <summary>
/// Level rules and score, on the "GameManagers" object: win conditions, impacts, popups and the end of a run.
/// </summary>
public class GameManager : ALRORIOSingleton<GameManager>
{
    public float globalTimeScale = 1;
    public bool inGame = true;
    public float totalEnergy = 100;
    
    //Win conditions
    public bool collectCoinsForWin, passRingsForWin;
    public int coinsNumber, ringsNumber;
    
    //Modes
    public bool trafficMode, useExplosions;
    public float maxImpactSpeed;
    public int impactPenalty;
    
    //Run totals
    public int currentLevelScore, nearMisses, coinsCollected, totalCurrentCash;
    
    public GameObject detonationPrefab, playerObject, takenPointsSpawned;
    public PassableRings passableRings;
    
    public void AddScore(int points){
        currentLevelScore += points;
        MenuHandlerGameplay.Instance.totalPointsLabel.text = currentLevelScore.ToString();
    }
    
    public void DeductCoins(){
        coinsNumber--;
        MenuHandlerGameplay.Instance.coinsNumberLabel.text = coinsNumber.ToString();
        // From 2, two calls reach 0 and win; each later call goes below zero and calls
        // EndGame("Win") again.
        if(coinsNumber <= 0){
            EndGame("Win");
        }
    }
    
    public void DeductRings(){
        ringsNumber--;
        MenuHandlerGameplay.Instance.ringsNumberLabel.text = ringsNumber.ToString();
        if(ringsNumber <= 0){
            EndGame("Win");
        }
    }
    
    public void EndGame(string result){
        inGame = false;
        // Only the exact string "Fail" shows the game-over canvas.
        if(result == "Fail"){
            MenuHandlerGameplay.Instance.EnableMenu(MenuHandlerGameplay.Instance.gameoverCanvas);
        }else{
            MenuHandlerGameplay.Instance.EnableMenu(MenuHandlerGameplay.Instance.gamewinCanvas);
        }
    }
    
    public Vector3 getCurrentPlayerTransformPosition(GameObject player){
        return player.transform.position;
    }
    
    public Quaternion getCurrentPlayerTransformRotation(GameObject player){
        return player.transform.rotation;
    }
}
