using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prize box that ends a run: shows the coins won and plays its opening animation.
/// </summary>
public class MagicBox : MonoBehaviour
{
    public void DisplayScore(int score){
        GetComponentInChildren<Text>().text = score.ToString();
    }
    
    void AnimateBox(){
        GetComponent<Animator>().Play("Anim_MagicBox_Open");
    }
}
