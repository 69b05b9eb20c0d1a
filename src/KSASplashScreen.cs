/*
 * A StarMap mod that uses Harmony to replace the game's loading screen drawing (Loading.DrawUi)
 * with a full-screen image slideshow. ImmediateLoad applies every Harmony patch in the assembly,
 * and Unload removes them under the same id. Each frame the prefix loads at most one slide texture
 * from the mod's Assets folder under Documents. It advances the slides backward every two seconds
 * with a half-second crossfade. It then draws a dark trapezoid with a spinner and the game's
 * loading text, plus a credit label, and returns false so the original DrawUi does not run.
 */
using System;
using System.IO;
using System.Collections.Generic;
using HarmonyLib;
using StarMap.API;
using Brutal.Numerics;
using Brutal.ImGuiApi;
using KSA;
using Core;
using RenderCore;
using Brutal.VulkanApi;
using Brutal.VulkanApi.Abstractions;

namespace KSASplashScreen
{
    [StarMapMod]
    public class KSASplashScreen
    {
        /// <summary>
        /// Static so that Unload can reach the instance created in ImmediateLoad; it is null before
        /// loading and after unloading.
        /// </summary>
        private static Harmony? s_harmony;

        [StarMapImmediateLoad]
        public void ImmediateLoad(Mod mod)
        {
            s_harmony = new Harmony("com.veldazo.ksasplash");
            // PatchAll scans this assembly for [HarmonyPatch] classes, which is how
            // SplashScreenPatch gets applied.
            s_harmony.PatchAll(typeof(KSASplashScreen).Assembly);
            Console.WriteLine("[KSASplashScreen] Harmony patches applied.");
        }

        [StarMapUnload]
        public void Unload()
        {
            // Removes only the patches registered under this id; the null-conditional makes an
            // Unload without a prior load do nothing.
            s_harmony?.UnpatchAll("com.veldazo.ksasplash");
            s_harmony = null;
        }
    }

    [HarmonyPatch(typeof(Loading), "DrawUi")]
    public static class SplashScreenPatch
    {
        private record struct SlideTexture(ImTextureRef Handle, SimpleVkTexture GpuTexture);

        /// <summary>
        /// Keyed by file name. A file that is missing or fails to load never gets an entry, so
        /// DrawImage draws its solid fallback for that slide.
        /// </summary>
        private static readonly Dictionary<string, SlideTexture> s_textures = new();

        // Image file on disk and the credit label shown for it
        private static readonly (string File, string Label)[] s_slides =
        {
            ("image1.png", "MossyLantern"),
            ("image2.png", "AmberQuill"),
            ("image3.png", "Unknown"),
            ("image4.png", "NovaPainter"),
            ("image5.png", "NovaPainter"),
            ("image6.png", "NovaPainter"),
            ("image7.png", "RocketWerkz"),
            ("image8.png", "RocketWerkz"),
            ("image9.png", "RocketWerkz"),
            ("image10.png", "RocketWerkz"),
            ("image11.png", "RocketWerkz"),
        };

        /// <summary>
        /// Loading also starts from the last slot and slides step downward, so the first image
        /// shown is the first one loaded (index 10, image11.png).
        /// </summary>
        private static int s_currentIndex = s_slides.Length - 1;   // start with the last file
        /// <summary>
        /// -1 means there is no previous slide yet, so the first slide is drawn without a
        /// crossfade.
        /// </summary>
        private static int s_lastIndex = -1;

        /// <summary>
        /// Counts load attempts, not successes, so each file is tried exactly once.
        /// </summary>
        private static int s_loadCount = 0;
        private static float s_slideTimer = 0f;
        private static float s_fadeTimer = 0f;

        private const float SlideDuration = 2.0f;
        private const float FadeDuration = 0.5f;

        private static float s_rotationAngle = 0f;

        private static bool s_initFailed = false;

        private static void LoadOneTexturePerFrame()
        {
            if (s_loadCount >= s_slides.Length)
                return;

            // Maps the attempt count to slots in reverse order: count 0 gives slot 10, and count
            // 10 gives slot 0.
            int slot = s_slides.Length - 1 - s_loadCount;
            var slide = s_slides[slot];
            try
            {
                string assetsDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "My Games", "Kitten Space Agency", "mods", "KSASplashScreen", "Assets");
                string absolutePath = Path.Combine(assetsDir, slide.File);
                // A missing file still advances the counter, so the loader moves on to the next
                // slide.
                if (!File.Exists(absolutePath))
                {
                    Console.WriteLine($"[KSASplashScreen] File not found on disk: {absolutePath}");
                    s_loadCount++;
                    return;
                }

                Renderer renderer = Program.GetRenderer();

                var textureAsset = new TextureAsset(absolutePath);

                // The staging pool exists only for the construction of this one texture and is
                // disposed when the block ends.
                using (var stagingPool = ((KSADeviceContextEx)renderer).Device.CreateStagingPool(((KSADeviceContextEx)renderer).Graphics, 64))
                {
                    var simpleVkTexture = new SimpleVkTexture(((KSADeviceContextEx)renderer).Device, stagingPool, textureAsset);
                    ImTextureRef slideTextureHandle = ImGuiBackend.Vulkan.AddTexture(Program.LinearClampedSampler, simpleVkTexture.ImageView);

                    s_textures[slide.File] = new SlideTexture(slideTextureHandle, simpleVkTexture);
                }
            }
            catch (Exception ex)
            {
                // The counter below still advances after a failure, so a bad file is not retried
                // every frame.
                Console.WriteLine($"[KSASplashScreen] FAILED {slide.File}: {ex}");
            }

            s_loadCount++;
        }

        [HarmonyPrefix]
        public static bool Prefix(Loading __instance)
        {
            // Returning true lets the game's own DrawUi run instead.
            if (s_initFailed)
                return true;

            // Loading one texture per frame spreads the disk and GPU work over frames; once all 11
            // have been attempted the call returns at once.
            LoadOneTexturePerFrame();

            ImGuiViewportPtr viewport = ImGui.GetMainViewport();
            float2 displayPos = viewport.Pos;
            float2 displaySize = viewport.Size;

            // The window covers the main viewport, and its flags make it a passive overlay with no
            // background and no input handling.
            ImGui.SetNextWindowPos(displayPos, ImGuiCond.None);
            ImGui.SetNextWindowSize(displaySize, ImGuiCond.None);
            ImGui.SetNextWindowViewport(viewport.ID);
            ImGui.Begin("KSASplash",
                ImGuiWindowFlags.NoTitleBar |
                ImGuiWindowFlags.NoResize |
                ImGuiWindowFlags.NoMove |
                ImGuiWindowFlags.NoScrollbar |
                ImGuiWindowFlags.NoCollapse |
                ImGuiWindowFlags.NoBackground |
                ImGuiWindowFlags.NoSavedSettings |
                ImGuiWindowFlags.NoMouseInputs |
                ImGuiWindowFlags.NoNavInputs |
                ImGuiWindowFlags.NoNavFocus);

            ImGuiIOPtr io = ImGui.GetIO();
            float dt = io.DeltaTime;
            // Caps the step at 0.1 s so a long stall during loading does not make the slide and
            // fade timers jump.
            if (dt > 0.1f) dt = 0.1f;

            // The timer only runs once some texture exists, so the first real image gets its full
            // two seconds.
            if (s_textures.Count > 0)
            {
                s_slideTimer += dt;
            }

            if (s_slideTimer >= SlideDuration)
            {
                s_slideTimer = 0f;
                s_lastIndex = s_currentIndex;
                // Steps backward and wraps around: from index 0 it goes to 10.
                s_currentIndex = (s_currentIndex - 1 + s_slides.Length) % s_slides.Length;
                s_fadeTimer = 0f;
            }

            if (s_textures.Count > 0)
            {
                // Crossfade example: 0.1 s after a switch, fadeTimer is 0.1 and alpha is 0.2, so
                // the old slide is drawn at 0.8 and the new one at 0.2. After 0.5 s only the
                // current slide is drawn.
                if (s_lastIndex >= 0 && s_fadeTimer < FadeDuration)
                {
                    s_fadeTimer += dt;
                    float fadeAlpha = System.Math.Clamp(s_fadeTimer / FadeDuration, 0f, 1f);
                    DrawImage(s_slides[s_lastIndex].File, displayPos, displaySize, 1f - fadeAlpha);
                    DrawImage(s_slides[s_currentIndex].File, displayPos, displaySize, fadeAlpha);
                }
                else
                {
                    DrawImage(s_slides[s_currentIndex].File, displayPos, displaySize, 1f);
                }
            }

            // ----------------- TRAPEZOID OVERLAY -----------------
            ImDrawListPtr drawList = ImGui.GetWindowDrawList();
            // The top edge runs from x 0 to 400 at 100 px above the bottom, and the bottom edge
            // from 0 to 480, which gives a slanted right side.
            float sidePadding = 100f;
            float leftWidth = 400f;
            float rightWidth = 480f;
            drawList.AddQuadFilled(
                new float2(displayPos.X, displayPos.Y + displaySize.Y - sidePadding),
                new float2(displayPos.X + leftWidth, displayPos.Y + displaySize.Y - sidePadding),
                new float2(displayPos.X + rightWidth, displayPos.Y + displaySize.Y),
                new float2(displayPos.X, displayPos.Y + displaySize.Y),
                ImGui.ColorConvertFloat4ToU32(new float4(0f, 0f, 0f, 0.90f))
            );

            // ----------------- LOADING SPINNER -----------------
            s_rotationAngle += dt * 4.0f;
            // The angle grows by 4 radians per second; the spinner sits 60 px in from the left and
            // 50 px up from the bottom.
            DrawSpinner(new float2(displayPos.X + 60f, displayPos.Y + displaySize.Y - 50f), 22f);

            ImGui.PushStyleColor(ImGuiCol.Text, new float4(1f, 1f, 1f, 1f));
            ImGui.SetCursorScreenPos(new float2(displayPos.X + 110f, displayPos.Y + displaySize.Y - 60f));
            ImGui.Text(__instance.StateText);

            string creditText = "Credit: " + s_slides[s_currentIndex].Label;
            float2 textSize = ImGui.CalcTextSize(creditText);
            // Uses the measured text width to right-align the credit 30 px from the right edge.
            ImGui.SetCursorScreenPos(new float2(
                displayPos.X + displaySize.X - textSize.X - 30f,
                displayPos.Y + displaySize.Y - 45f));
            ImGui.Text(creditText);
            ImGui.PopStyleColor(1);

            ImGui.End();

            // A false return from a Harmony prefix skips the original DrawUi.
            return false;
        }

        private static void DrawImage(string file, float2 pos, float2 size, float alpha)
        {
            // The fallback keeps the same alpha, so crossfades still work for slides without a
            // texture.
            if (!s_textures.TryGetValue(file, out var tex))
            {
                // fallback solid fill
                ImDrawListPtr drawList = ImGui.GetBackgroundDrawList();
                float2 endPos = new float2(pos.X + size.X, pos.Y + size.Y);
                drawList.AddRectFilled(pos, endPos,
                    ImGui.ColorConvertFloat4ToU32(new float4(0.05f, 0.05f, 0.05f, alpha)));
                return;
            }

            // The background draw list renders behind all windows, so the images stay under the
            // trapezoid, the spinner and the text.
            ImDrawListPtr bgList = ImGui.GetBackgroundDrawList();
            float2 imageEnd = new float2(pos.X + size.X, pos.Y + size.Y);
            // UVs from 0 to 1 stretch the whole image over the viewport without keeping its aspect
            // ratio.
            bgList.AddImage(
                tex.Handle,
                pos,
                imageEnd,
                new float2(0f, 0f),
                new float2(1f, 1f),
                (ImColor8)ImGui.ColorConvertFloat4ToU32(new float4(1f, 1f, 1f, alpha))
            );
        }

        private static void DrawSpinner(float2 center, float radius)
        {
            ImDrawListPtr drawList = ImGui.GetWindowDrawList();
            // A faint full ring forms the track under the moving arc.
            drawList.AddCircle(center, radius,
                ImGui.ColorConvertFloat4ToU32(new float4(1f, 1f, 1f, 0.2f)),
                32, 3.5f);

            drawList.PathClear();
            // 4.71238898 is 3π/2, so the bright arc covers three quarters of the circle, starting
            // at the current angle.
            drawList.PathArcTo(center, radius, s_rotationAngle, s_rotationAngle + 4.71238898f, 16);
            drawList.PathStroke(0xFFFFFFFFu, ImDrawFlags.None, 3.5f);
        }
    }
}
