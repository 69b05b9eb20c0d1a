using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brutal.ImGuiApi;
using KSA;
using StarMap.API;

namespace KSASplashScreen.Example
{
    /// <summary>
    /// Does the game's part on the stand-in in stubs/: loads the mods of an assembly as the mod
    /// loader does, draws loading-screen frames as the game does, and unloads the mods.
    /// </summary>
    public class Host
    {
        private readonly List<object> _mods = new();

        public Loading Loading { get; } = new() { StateText = "Loading..." };

        public void Load(Assembly modAssembly)
        {
            foreach (Type type in modAssembly.GetTypes().Where(t => t.IsDefined(typeof(StarMapModAttribute))))
            {
                object mod = Activator.CreateInstance(type)!;
                Call<StarMapImmediateLoadAttribute>(mod, new Mod());
                _mods.Add(mod);
            }
        }

        public void Unload()
        {
            foreach (object mod in _mods)
                Call<StarMapUnloadAttribute>(mod);
            _mods.Clear();
        }

        /// <summary>Draws one frame of the loading screen and returns what it drew, background first.</summary>
        public List<string> DrawFrame(float deltaTime)
        {
            ImGui.GetIO().DeltaTime = deltaTime;
            ImGui.GetBackgroundDrawList().Lines.Clear();
            ImGui.GetWindowDrawList().Lines.Clear();
            Loading.DrawUi();
            return ImGui.GetBackgroundDrawList().Lines.Concat(ImGui.GetWindowDrawList().Lines).ToList();
        }

        private static void Call<TAttribute>(object mod, params object[] arguments) where TAttribute : Attribute
        {
            foreach (MethodInfo method in mod.GetType().GetMethods().Where(m => m.IsDefined(typeof(TAttribute))))
                method.Invoke(mod, arguments);
        }
    }
}
