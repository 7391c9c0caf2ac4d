/*
 * Holds a car's health, 100 at start, and damage per hit.
 */
using UnityEngine;

public class PlayerHealth : MonoBehaviour
{
    public float currentHealth = 100;
    public float damagePerHit;
}
