// The game's scenes as the example builds them, in build order: what a Unity scene file would
// hold. Shared with the tests.
using UnityEngine;

namespace Example
{
    public static class Scenes
    {
        public const string Logo = "Logo";

        /// <summary>Resets the engine stand-in and registers the scenes in build order.</summary>
        public static void Register()
        {
            EngineHost.Reset();
            EngineHost.AddScene(Logo, BuildLogo);
        }

        // Scene 0: the logo (empty for now).
        static void BuildLogo()
        {
        }
    }
}
