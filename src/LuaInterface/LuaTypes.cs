/*
 * Interop types for the Lua bridge: native callback delegates, chunk reader and file loading
 * delegates, thread status codes, and structs that describe how managed method arguments are taken
 * off the Lua stack.
 */
using System;
using System.Runtime.InteropServices;

namespace LuaInterface
{
    delegate object ExtractValue(IntPtr luaState, int stackPos);

    public interface ILuaGeneratedType
    {
        LuaTable __luaInterface_getLuaTable();
    }

    /// <summary>
    /// Cdecl marshalling lets native Lua call this delegate through a function pointer. The managed
    /// delegate must stay referenced for as long as native code holds that pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int LuaCSFunction(IntPtr luaState);

    public delegate string LuaChunkReader(IntPtr luaState, ref ReaderInfo data, ref IntPtr size);

    struct LuaClassType
    {
        public Type klass;
        public Type[][] returnTypes;
    }

    public delegate void LuaDumper(IntPtr proto, IntPtr path);

    public delegate int LuaFunctionCallback(IntPtr luaState);

    public delegate ulong LuaGetSeconds(ulong marker);

    public enum LuaThreadStatus : int
    {
        LUA_YIELD = 1,
        LUA_ERRRUN = 2,
        LUA_ERRSYNTAX = 3,
        LUA_ERRMEM = 4,
        LUA_ERRERR = 5,
    }

    public delegate void LuaTimerFunc(IntPtr timer);

    struct MethodArgs
    {
        public int index;
        public ExtractValue extractValue;
        public bool isParamsArray;
        public Type paramsArrayType;
    }

    public delegate byte[] ReadLuaFile(string name);

    public struct ReaderInfo
    {
        public string chunkData;
        public bool finished;
    }
}
