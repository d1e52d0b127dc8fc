/*
 * On GameDone, sets the flag that IsGameDone reports and destroys its GameObject.
 */
using UnityEngine;

public class GameBackground : MonoBehaviour
{
    bool objectIsDone;

    public bool IsGameDone
    {
        get
        {
            return objectIsDone;
        }
    }

    public void GameDone()
    {
        objectIsDone = true; 
        Destroy(this.gameObject);
    }
}
