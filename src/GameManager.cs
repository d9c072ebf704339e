using System;
using UnityEngine;
using LuaInterface;
using NLua;

/// <summary>
/// The start that Unity calls: sets up the managers, the game's Lua state and the payment layer.
/// </summary>
public class GameManager : Base
{
    /// <summary>The game's Lua state.</summary>
    public static LuaState lua = null;

    public void Start()
    {
        gamemager = this;
        dbmager = new DBManager(Application.persistentDataPath);
        lua = new LuaState();
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        gameObject.AddComponent<channelSDK>().InitSDK(activity, unityPlayer);
    }

    /// <summary>
    /// The signed-in player's data from the Lua table UserData, or null when absent.
    /// </summary>
    public object GetUserDataByKey(string key)
    {
        LuaTable userData = lua["UserData"] as LuaTable;
        return userData == null ? null : userData[key];
    }

    /// <summary>
    /// Milliseconds since the Unix epoch. The machine's clock stands in for the server's.
    /// </summary>
    public long GetCurServerTime()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
