/*
 * Checks the splash-screen mod end to end through the example Host. A single SplashRun fixture
 * runs the mod once on a prepared slide folder with captured console output. It records the load
 * log and, for each frame, the returned draw lines and the log text written during that frame. The
 * tests then parse slide names, alphas, credits and spinner angles out of that recorded text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using KSASplashScreen.Example;
using Xunit;

// Harmony patches the whole process and the mod keeps its state in static fields.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KSASplashScreen.Tests
{
    /// <summary>
    /// Lines is what DrawFrame returned for the frame, background first; Log is only the console
    /// text added while that frame was drawn.
    /// </summary>
    public record Frame(List<string> Lines, string Log);

    /// <summary>
    /// Runs the mod once, as the example does, on a Documents folder with the shipped slides, where
    /// image5.png is missing and image3.png is not an image: 240 frames of 0.1 s, one frame of 5 s,
    /// the unload and one frame more.
    /// </summary>
    public sealed class SplashRun
    {
        public SplashRun()
        {
            // The Assets folder is built under the path whose Assets files the mod reports, as the
            // image5 log line asserted below shows.
            string documents = Directory.CreateTempSubdirectory().FullName;
            string assets = Path.Combine(documents, "My Games", "Kitten Space Agency", "mods", "KSASplashScreen", "Assets");
            Directory.CreateDirectory(assets);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Assets")))
                File.Copy(file, Path.Combine(assets, Path.GetFileName(file)));
            // Removing image5 and overwriting image3 with plain text gives one file-not-found case
            // and one decode failure.
            File.Delete(Path.Combine(assets, "image5.png"));
            File.WriteAllText(Path.Combine(assets, "image3.png"), "not an image");
            // Set before the host loads the mod, so it already applies to the first frame.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", documents);

            TextWriter console = Console.Out;
            var log = new StringWriter();
            // Console output is captured so the mod's messages can be asserted; the finally block
            // restores the previous writer even if loading or drawing throws.
            Console.SetOut(log);
            try
            {
                var host = new Host();
                host.Load(typeof(KSASplashScreen).Assembly);
                LoadLog = log.ToString();
                Frame Draw(float seconds)
                {
                    // The log length before the frame marks where its text starts: if the log held
                    // 120 characters before and 180 after, Frame.Log is characters 120 to 179.
                    int start = log.GetStringBuilder().Length;
                    List<string> lines = host.DrawFrame(seconds);
                    return new Frame(lines, log.ToString()[start..]);
                }
                Frames = Enumerable.Range(0, 240).Select(_ => Draw(0.1f)).ToList();
                // The 5 s frame follows frame 240 and is followed by the unload, so AfterUnload is
                // the 242nd frame drawn.
                LongFrame = Draw(5f);
                host.Unload();
                AfterUnload = Draw(0.1f);
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        public string LoadLog { get; }
        public List<Frame> Frames { get; }
        public Frame LongFrame { get; }
        public Frame AfterUnload { get; }
    }

    /// <summary>
    /// xUnit builds one SplashRun for the whole class, so every test reads the same recorded run.
    /// </summary>
    public class SplashScreenTests : IClassFixture<SplashRun>
    {
        private readonly SplashRun _run;

        public SplashScreenTests(SplashRun run) => _run = run;

        /// <summary>
        /// Tests count frames from 1, while Frames starts at index 0.
        /// </summary>
        private Frame FrameNumber(int number) => _run.Frames[number - 1];

        // The slides drawn in a frame, outgoing first: the image's file, or the fill, and the colour.
        private static string[] Slides(Frame frame) => frame.Lines
            .Where(l => l.StartsWith("AddImage") || l.StartsWith("AddRectFilled"))
            .Select(l => (l.StartsWith("AddImage") ? l.Split(' ')[2] : "fill") + " " + l.Split(' ')[^1])
            .ToArray();

        /// <summary>
        /// Single throws unless exactly one line of the frame contains the credit.
        /// </summary>
        private static string Credit(Frame frame) => frame.Lines.Single(l => l.Contains("Credit: ")).Split("Credit: ")[1];

        /// <summary>
        /// From "PathStroke arc (60,670) r 22 from 0.4 to 5.112 ...", this takes the text after "
        /// from " up to the next space, giving 0.4.
        /// </summary>
        private static float ArcStart(Frame frame) =>
            float.Parse(frame.Lines.Single(l => l.StartsWith("PathStroke")).Split(" from ")[1].Split(' ')[0], CultureInfo.InvariantCulture);

        [Fact]
        public void TheSplashReplacesTheGamesLoadingWindowFromTheLoadToTheUnload()
        {
            Assert.Contains("Harmony patches applied", _run.LoadLog);
            Assert.Contains(FrameNumber(1).Lines, l => l.StartsWith("Begin KSASplash "));
            Assert.DoesNotContain(FrameNumber(1).Lines, l => l.StartsWith("Begin Loading "));
            Assert.Contains(_run.AfterUnload.Lines, l => l.StartsWith("Begin Loading "));
            Assert.DoesNotContain(_run.AfterUnload.Lines, l => l.Contains("KSASplash"));
        }

        [Fact]
        public void TheSlideshowStepsBackEveryTwoSecondsWithAHalfSecondCrossFadeAndWraps()
        {
            // At 0.1 s a frame, a slide lasts 20 frames; frames 1 to 19 show image11 alone and the
            // fade starts at frame 20.
            Assert.All(_run.Frames.Take(19), f => Assert.Equal(new[] { "image11.png 0xFFFFFFFF" }, Slides(f)));
            // Alphas move in steps of 0x33, a fifth of 0xFF, over five frames: 0xCC is 0.8 of
            // 0xFF, 0x33 is 0.2.
            string[] outgoing = { "CC", "99", "66", "33", "00" };
            string[] incoming = { "33", "66", "99", "CC", "FF" };
            for (int i = 0; i < outgoing.Length; i++)
            {
                Assert.Equal(new[] { $"image11.png 0x{outgoing[i]}FFFFFF", $"image10.png 0x{incoming[i]}FFFFFF" },
                    Slides(FrameNumber(20 + i)));
            }
            Assert.Equal(new[] { "image10.png 0xFFFFFFFF" }, Slides(FrameNumber(25)));
            // Frame 220 is 11 slides of 20 frames each, so the fade wraps from image1 back to
            // image11.
            Assert.Equal(new[] { "image1.png 0xCCFFFFFF", "image11.png 0x33FFFFFF" }, Slides(FrameNumber(220)));

            // The credit changes with the incoming slide, when the fade from image7 to image6 starts.
            Assert.Equal("RocketWerkz", Credit(FrameNumber(99)));
            // The fade from image7 to image6 starts at frame 100, which is five slides of 20
            // frames.
            Assert.Equal("NovaPainter", Credit(FrameNumber(100)));
            Assert.Equal("MossyLantern", Credit(FrameNumber(219)));
            Assert.Equal("RocketWerkz", Credit(FrameNumber(220)));
        }

        [Fact]
        public void TexturesLoadOneAFrameLastSlideFirstAndMissingOrBrokenSlidesGetTheFill()
        {
            // image5 is the seventh slot from the end and image3 the ninth.
            Assert.Matches("^\\[KSASplashScreen\\] File not found on disk: .*/Assets/image5.png\n$", FrameNumber(7).Log);
            // Frame n tries image(12 - n): frame 7 tries image5 and frame 9 tries image3.
            Assert.StartsWith("[KSASplashScreen] FAILED image3.png: ", FrameNumber(9).Log);
            string log = string.Concat(_run.Frames.Select(f => f.Log));
            // Splitting on the message leaves one piece after each occurrence, so each message
            // must appear exactly once over all 240 frames.
            Assert.Single(log.Split("File not found on disk").Skip(1));
            Assert.Single(log.Split("FAILED").Skip(1));

            // Frames 125 to 139 show image5 alone and frames 165 to 179 show image3 alone, so both
            // frames here fall inside those stretches.
            Assert.Equal(new[] { "fill 0xFF0D0D0D" }, Slides(FrameNumber(130)));
            Assert.Equal(new[] { "fill 0xFF0D0D0D" }, Slides(FrameNumber(170)));
            Assert.Equal("Unknown", Credit(FrameNumber(170)));
        }

        [Fact]
        public void TheOverlayDrawsThePanelTheTurningSpinnerTheStateTextAndTheCredit()
        {
            // Skip(1) drops the slide line that the background list puts before the window's
            // lines.
            Assert.Equal(new[]
            {
                "Begin KSASplash (0,0) (1280,720) NoTitleBar, NoResize, NoMove, NoScrollbar, NoCollapse, NoBackground, NoSavedSettings, NoMouseInputs, NoNavInputs, NoNavFocus",
                "AddQuadFilled (0,620) (400,620) (480,720) (0,720) 0xE6000000",
                "AddCircle (60,670) r 22 0x33FFFFFF segments 32 thickness 3.5",
                "PathStroke arc (60,670) r 22 from 0.4 to 5.112 segments 16 0xFFFFFFFF None thickness 3.5",
                "Text (110,660) 0xFFFFFFFF Loading...",
                // 1117 = 1280 - 30 - the width of 19 glyphs of 7 pixels.
                "Text (1117,675) 0xFFFFFFFF Credit: RocketWerkz",
                "End",
            }, FrameNumber(1).Lines.Skip(1));
            // One more 0.1 s frame moves the arc start from 0.4 to 0.8.
            Assert.Equal(0.8f, ArcStart(FrameNumber(2)), 3);
        }

        [Fact]
        public void ALongFrameCountsAsATenthOfASecond()
        {
            // Frame 240 starts the fade from image11 to image10; 5 s unclamped would end it and the slide.
            Assert.Equal(new[] { "image11.png 0x99FFFFFF", "image10.png 0x66FFFFFF" }, Slides(_run.LongFrame));
            // The arc moves by the same 0.4 as after a 0.1 s frame, and the fade advances one
            // step.
            Assert.Equal(0.4f, ArcStart(_run.LongFrame) - ArcStart(FrameNumber(240)), 3);
        }
    }
}
