// Stand-in for the game's graphics libraries Brutal.Numerics and Brutal.ImGuiApi: nothing is
// rendered. Each draw call, and Begin, End and Text, is recorded as one readable line in its draw
// list, so that a host can print and check a frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using Brutal.VulkanApi;

namespace Brutal.Numerics
{
    public record struct float2(float X, float Y)
    {
        public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X:0.###},{Y:0.###})");
    }

    public record struct float4(float X, float Y, float Z, float W);
}

namespace Brutal.ImGuiApi
{
    using Brutal.Numerics;

    [Flags]
    public enum ImGuiWindowFlags
    {
        None = 0,
        NoTitleBar = 1 << 0,
        NoResize = 1 << 1,
        NoMove = 1 << 2,
        NoScrollbar = 1 << 3,
        NoCollapse = 1 << 5,
        NoBackground = 1 << 7,
        NoSavedSettings = 1 << 8,
        NoMouseInputs = 1 << 9,
        NoNavInputs = 1 << 16,
        NoNavFocus = 1 << 17,
    }

    public enum ImGuiCond { None }

    public enum ImGuiCol { Text }

    public enum ImDrawFlags { None }

    public readonly record struct ImColor8(uint Value)
    {
        public static explicit operator ImColor8(uint value) => new(value);
    }

    /// <summary>A texture handed to ImGui; it knows the image it shows, so a frame can name it.</summary>
    public readonly record struct ImTextureRef(int Id, ImageView View)
    {
        public override string ToString() => $"#{Id} {View}";
    }

    public class ImGuiViewportPtr
    {
        public float2 Pos { get; set; }
        public float2 Size { get; set; }
        public uint ID { get; set; }
    }

    public class ImGuiIOPtr
    {
        /// <summary>Set by the host before each frame.</summary>
        public float DeltaTime { get; set; }
    }

    public class ImDrawListPtr
    {
        private readonly List<string> _path = new();

        /// <summary>What was drawn since the host last cleared the list, one line a call.</summary>
        public List<string> Lines { get; } = new();

        public void AddQuadFilled(float2 p1, float2 p2, float2 p3, float2 p4, uint col) =>
            Lines.Add($"AddQuadFilled {p1} {p2} {p3} {p4} {ImGui.Hex(col)}");

        public void AddRectFilled(float2 min, float2 max, uint col) =>
            Lines.Add($"AddRectFilled {min} {max} {ImGui.Hex(col)}");

        public void AddImage(ImTextureRef texture, float2 min, float2 max, float2 uvMin, float2 uvMax, ImColor8 col) =>
            Lines.Add($"AddImage {texture} {min} {max} uv {uvMin} {uvMax} {ImGui.Hex(col.Value)}");

        public void AddCircle(float2 center, float radius, uint col, int segments, float thickness) =>
            Lines.Add(FormattableString.Invariant($"AddCircle {center} r {radius} {ImGui.Hex(col)} segments {segments} thickness {thickness}"));

        public void PathClear() => _path.Clear();

        public void PathArcTo(float2 center, float radius, float min, float max, int segments) =>
            _path.Add(FormattableString.Invariant($"arc {center} r {radius} from {min:0.###} to {max:0.###} segments {segments}"));

        public void PathStroke(uint col, ImDrawFlags flags, float thickness)
        {
            Lines.Add(FormattableString.Invariant($"PathStroke {string.Join(", ", _path)} {ImGui.Hex(col)} {flags} thickness {thickness}"));
            _path.Clear();
        }
    }

    public static class ImGui
    {
        // Fixed glyph size for CalcTextSize, as a monospaced font would give.
        public const float GlyphWidth = 7f;
        public const float GlyphHeight = 13f;

        private static readonly ImGuiViewportPtr s_viewport = new() { Size = new float2(1280f, 720f), ID = 1 };
        private static readonly ImGuiIOPtr s_io = new();
        private static readonly ImDrawListPtr s_backgroundDrawList = new();
        private static readonly ImDrawListPtr s_windowDrawList = new();
        private static readonly Stack<uint> s_textColors = new();
        private static float2 s_nextWindowPos;
        private static float2 s_nextWindowSize;
        private static float2 s_cursor;

        public static ImGuiViewportPtr GetMainViewport() => s_viewport;

        public static ImGuiIOPtr GetIO() => s_io;

        public static ImDrawListPtr GetBackgroundDrawList() => s_backgroundDrawList;

        public static ImDrawListPtr GetWindowDrawList() => s_windowDrawList;

        public static void SetNextWindowPos(float2 pos, ImGuiCond cond) => s_nextWindowPos = pos;

        public static void SetNextWindowSize(float2 size, ImGuiCond cond) => s_nextWindowSize = size;

        /// <summary>
        /// The body is empty, so the viewport id is ignored and windows stay on the single
        /// viewport, whereas Dear ImGui assigns the next window to the viewport with that id.
        /// </summary>
        public static void SetNextWindowViewport(uint viewportId)
        {
        }

        public static bool Begin(string name, ImGuiWindowFlags flags)
        {
            s_windowDrawList.Lines.Add($"Begin {name} {s_nextWindowPos} {s_nextWindowSize} {flags}");
            // As in Dear ImGui, the SetNextWindow values only hold for the next window.
            s_cursor = s_nextWindowPos;
            s_nextWindowPos = s_nextWindowSize = default;
            // Dear ImGui returns false when the window is collapsed or clipped, but this stub
            // returns true on every call.
            return true;
        }

        public static void End() => s_windowDrawList.Lines.Add("End");

        public static void SetCursorScreenPos(float2 pos) => s_cursor = pos;

        /// <summary>
        /// Unlike Dear ImGui, which moves the cursor to the next line after text, this stub leaves
        /// s_cursor unchanged, so two Text calls in a row are reported at the same position.
        /// </summary>
        public static void Text(string text) =>
            s_windowDrawList.Lines.Add($"Text {s_cursor} {Hex(s_textColors.TryPeek(out uint col) ? col : 0xFFFFFFFFu)} {text}");

        public static float2 CalcTextSize(string text) => new(text.Length * GlyphWidth, GlyphHeight);

        public static void PushStyleColor(ImGuiCol idx, float4 col) => s_textColors.Push(ColorConvertFloat4ToU32(col));

        public static void PopStyleColor(int count)
        {
            for (int i = 0; i < count; i++)
                s_textColors.Pop();
        }

        /// <summary>Packs as Dear ImGui does: red in the low byte, alpha in the high byte.</summary>
        public static uint ColorConvertFloat4ToU32(float4 col) =>
            Channel(col.X) | Channel(col.Y) << 8 | Channel(col.Z) << 16 | Channel(col.W) << 24;

        internal static string Hex(uint col) => $"0x{col:X8}";

        private static uint Channel(float value) => (uint)(Math.Clamp(value, 0f, 1f) * 255f + 0.5f);
    }

    public static class ImGuiBackend
    {
        public static class Vulkan
        {
            private static int s_lastId;

            public static ImTextureRef AddTexture(Sampler sampler, ImageView imageView) => new(++s_lastId, imageView);
        }
    }
}
