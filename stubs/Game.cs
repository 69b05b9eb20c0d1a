// Stand-in for the game (KSA), its mod loader (StarMap.API) and its renderer (Core, RenderCore,
// Brutal.VulkanApi): nothing reaches a GPU. Images are decoded for real by StbImageSharp, so a file
// that is not an image throws as a real load does.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Brutal.ImGuiApi;
using Brutal.VulkanApi;
using Core;
using RenderCore;
using StbImageSharp;

namespace StarMap.API
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StarMapModAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class StarMapImmediateLoadAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class StarMapUnloadAttribute : Attribute
    {
    }

    /// <summary>The loader's handle on a loaded mod.</summary>
    public class Mod
    {
    }
}

namespace Core
{
    public class TextureAsset
    {
        public TextureAsset(string path)
        {
            ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlueAlpha);
            Name = Path.GetFileName(path);
            Width = image.Width;
            Height = image.Height;
        }

        public string Name { get; }
        public int Width { get; }
        public int Height { get; }
    }
}

namespace RenderCore
{
    public class Renderer
    {
    }
}

namespace Brutal.VulkanApi
{
    public class Queue
    {
    }

    public class Sampler
    {
    }

    public class StagingPool : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Device
    {
        public StagingPool CreateStagingPool(Queue queue, int size) => new();
    }

    public record ImageView(string Name, int Width, int Height)
    {
        public override string ToString() => $"{Name} {Width}x{Height}";
    }
}

namespace Brutal.VulkanApi.Abstractions
{
    public class SimpleVkTexture
    {
        public SimpleVkTexture(Device device, StagingPool stagingPool, TextureAsset asset)
        {
            ImageView = new ImageView(asset.Name, asset.Width, asset.Height);
        }

        public ImageView ImageView { get; }
    }
}

namespace KSA
{
    public class KSADeviceContextEx : Renderer
    {
        public Device Device { get; } = new();
        public Queue Graphics { get; } = new();
    }

    public static class Program
    {
        private static readonly KSADeviceContextEx s_renderer = new();

        public static Sampler LinearClampedSampler { get; } = new();

        public static Renderer GetRenderer() => s_renderer;
    }

    /// <summary>The game's loading screen.</summary>
    public class Loading
    {
        public string StateText { get; set; } = "";

        // Not inlined, so that a Harmony patch on it is always reached.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawUi()
        {
            ImGui.Begin("Loading", ImGuiWindowFlags.None);
            ImGui.Text(StateText);
            ImGui.End();
        }
    }
}
