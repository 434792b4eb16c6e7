// Stand-in for Unity's player loop API (UnityEngine.LowLevel) and its phase types
// (UnityEngine.PlayerLoop); Engine runs the current loop once a frame.
using System;

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;
        /// <summary>
        /// Kept but never called in this stub, unlike Unity, which calls updateFunction as native
        /// code.
        /// </summary>
        public IntPtr updateFunction, loopConditionFunction;
        public delegate void UpdateFunction();
    }

    public static class PlayerLoop
    {
        internal static PlayerLoopSystem current = Engine.DefaultLoop();
        public static PlayerLoopSystem GetCurrentPlayerLoop() => current;
        public static PlayerLoopSystem GetDefaultPlayerLoop() => Engine.DefaultLoop();
        public static void SetPlayerLoop(PlayerLoopSystem loop) => current = loop;
    }
}

namespace UnityEngine.PlayerLoop
{
    public struct Initialization { }
    public struct EarlyUpdate { }
    public struct FixedUpdate { }
    public struct PreUpdate { }
    public struct Update { }
    public struct PreLateUpdate { }
    public struct PostLateUpdate { }
}
