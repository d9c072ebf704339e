using UnityEngine;

/// <summary>
/// Base of the game's components: gives each of them the game's managers, set up by GameManager.Start.
/// </summary>
public class Base : MonoBehaviour
{
    protected static GameManager gamemager = null;
    protected static DBManager dbmager = null;
}
