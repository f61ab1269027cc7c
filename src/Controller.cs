using UnityEngine;

/// <summary>
/// The ninja's component. DeathTime is the time of the ninja's death, -1 while it lives; nb_Enemy
/// is the number of enemies that its current move strikes.
/// </summary>
public class Controller : MonoBehaviour
{
    public static Controller _Instance;

    public float DeathTime = -1;
    public int nb_Enemy = 0;

    void Awake()
    {
        _Instance = this;
    }

    public void Die()
    {
        Game.isAlive = false;
        DeathTime = Time.time;
    }
}
