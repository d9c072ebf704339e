using UnityEngine;
using NLua;

public static class Util
{
    public static void Log(string str)
    {
        Debug.Log(str);
    }

    /// <summary>
    /// Calls a global function of the game's Lua state and returns its results, or null when
    /// there is no such function.
    /// </summary>
    public static object[] CallGlobalMethod(string funcName, params object[] args)
    {
        LuaFunction func = GameManager.lua[funcName] as LuaFunction;
        return func == null ? null : func.Call(args);
    }
}
