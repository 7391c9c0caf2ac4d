using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game-over canvas's label for the run's total.
/// </summary>
public class DisplayTotal : MonoBehaviour
{
    public void Display(int total){
        GetComponent<Text>().text = total.ToString();
    }
}
