// Stand-in for the game's Lua binding: its LuaState is the real Lua runtime of NLua.
namespace LuaInterface
{
    public class LuaState : NLua.Lua
    {
    }
}
