using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using static ObdeTor.SDK;

namespace ObdeTor.Tests
{
    /// <summary>
    /// Hooks the engine loader once, before any test, from a method that names no engine class
    /// (under Mono, one that did would look for the engine before the loader is hooked). It keeps
    /// what the engine answered before activation, then activates the stand-in by reflection.
    /// </summary>
    public class Engine
    {
        public readonly int RefusedInitialize, RefusedLoad;

        public Engine()
        {
            Initialise();
            // Both answers are taken before the flag is set, so they record what the engine gives
            // while still refused.
            RefusedInitialize = InitializeLibrary();
            int image = 0;
            RefusedLoad = LoadImageFromFileW(ref image, "any.png");
            AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "FaceSDK").GetType("Luxand.FSDK")
                .GetField("activated", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        }
    }

    /// <summary>
    /// Every test class in this collection shares one Engine and runs one at a time. That matters
    /// because detection parameters and the thread count are static.
    /// </summary>
    [CollectionDefinition("engine")]
    public class EngineCollection : ICollectionFixture<Engine> { }

    [Collection("engine")]
    public class EngineTest
    {
        protected static Bitmap Picture(int width, int height, Action<Graphics> draw)
        {
            var picture = new Bitmap(width, height);
            using (var g = Graphics.FromImage(picture))
            {
                // On a white background a black or grey drawing differs by far more than 64 in
                // every channel. For example, gray is 128 against 255, a difference of 127.
                g.Clear(Color.White);
                draw(g);
            }
            return picture;
        }

        /// <summary>A dark oval of 40×60 with two light eyes.</summary>
        protected static void FaceA(Graphics g, int x, int y)
        {
            g.FillEllipse(Brushes.Black, x, y, 40, 60);
            g.FillEllipse(Brushes.White, x + 10, y + 18, 6, 6);
            g.FillEllipse(Brushes.White, x + 24, y + 18, 6, 6);
        }

        /// <summary>A grey block of 40×60.</summary>
        protected static void FaceB(Graphics g, int x, int y)
        {
            g.FillRectangle(Brushes.Gray, x, y, 40, 60);
        }

        protected static string Save(Image image)
        {
            // Each call writes a new file under a fresh name, so parallel callers never share one.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            image.Save(file, ImageFormat.Png);
            return file;
        }

        protected static int Load(Image image)
        {
            int handle = 0;
            Assert.Equal(FSDKE_OK, LoadImageFromFileW(ref handle, Save(image)));
            return handle;
        }

        protected static void Near(int expected, int actual, int by = 1)
        {
            Assert.InRange(actual, expected - by, expected + by);
        }
    }

    public class EngineTests : EngineTest
    {
        readonly Engine engine;

        public EngineTests(Engine engine)
        {
            this.engine = engine;
        }

        [Fact]
        public void InitialiseLeavesTheEngineRefused()
        {
            Assert.Equal(FSDKE_NOT_ACTIVATED, engine.RefusedInitialize);
            Assert.Equal(FSDKE_NOT_ACTIVATED, engine.RefusedLoad);
            // InitializeLibrary succeeds now because the fixture has activated the engine.
            Assert.Equal(FSDKE_OK, InitializeLibrary());
            // The hooked loader must still let a name it does not know fail in the usual way.
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("NoSuchAssembly"));
        }

        [Fact]
        public void ImagesComeFromFilesDrawingsAndBitmapHandles()
        {
            var drawn = Picture(64, 48, g => g.FillRectangle(Brushes.Red, 10, 10, 20, 20));
            string file = Save(drawn);
            int handle = Load(drawn);
            // Each way of building an image must give the same 64×48 picture, red at (15, 15) and
            // white at (40, 40).
            foreach (var image in new[] { new CImage(file), new CImage(drawn), new CImage(drawn.GetHbitmap()), new CImage(handle) })
            {
                Assert.Equal(64, image.Width);
                Assert.Equal(48, image.Height);
                var copy = (Bitmap)image.ToCLRImage();
                Assert.Equal(Color.Red.ToArgb(), copy.GetPixel(15, 15).ToArgb());
                Assert.Equal(Color.White.ToArgb(), copy.GetPixel(40, 40).ToArgb());
            }
            Assert.Equal(handle, new CImage(handle).ImageHandle);
        }

        [Fact]
        public void DetectionFindsFacesWhereTheyAre()
        {
            // FaceA at (20, 20) spans 40×60, giving centre (40, 50) and width 40. The 10×10 dot at
            // (90, 100) gives centre (95, 105). Faces come in the order their first pixel is met
            // row by row: FaceA's top at y = 20, then the tilted oval's top near y = 32, then the
            // dot.
            int image = Load(Picture(200, 120, g =>
            {
                FaceA(g, 20, 20);
                g.TranslateTransform(145, 65);
                g.RotateTransform(30);
                g.FillEllipse(Brushes.Black, -20, -35, 40, 70);
                g.ResetTransform();
                g.FillEllipse(Brushes.Black, 90, 100, 10, 10);
            }));
            int count = 0;
            Assert.Equal(FSDKE_OK, SetFaceDetectionParameters(false, true, 384));
            Assert.Equal(FSDKE_OK, DetectMultipleFaces(image, ref count, out TFacePosition[] faces, 24 * 10));
            Assert.Equal(3, count);
            Near(40, faces[0].xc); Near(50, faces[0].yc); Near(40, faces[0].w);
            Near(145, faces[1].xc); Near(65, faces[1].yc);
            Near(0, (int)faces[0].angle);
            Near(30, (int)faces[1].angle, 3);
            Near(95, faces[2].xc); Near(105, faces[2].yc); Near(10, faces[2].w);

            Assert.Equal(FSDKE_OK, DetectMultipleFaces(image, ref count, out faces, sizeofTFacePosition));
            Assert.Equal(1, count);

            // Searched at a quarter of the width, the small face is too small and the angle stays 0.
            Assert.Equal(FSDKE_OK, SetFaceDetectionParameters(true, false, 50));
            Assert.Equal(FSDKE_OK, DetectMultipleFaces(image, ref count, out faces, 24 * 10));
            Assert.Equal(2, count);
            Near(145, faces[1].xc, 4); Near(65, faces[1].yc, 4);
            Assert.Equal(0, faces[1].angle);
            // These are the starting values again, so later tests in the shared engine detect as
            // before.
            Assert.Equal(FSDKE_OK, SetFaceDetectionParameters(false, false, 384));
        }

        [Fact]
        public void TheSameFaceMatchesAndAnotherDoesNot()
        {
            byte[] a1, a2, b;
            Assert.Equal(FSDKE_OK, GetFaceTemplate(Load(Picture(100, 100, g => FaceA(g, 10, 10))), out a1));
            // The extra dot is a smaller region, and the template comes from the largest face
            // only. The template is resampled from its own box, so the face's position does not
            // matter either.
            Assert.Equal(FSDKE_OK, GetFaceTemplate(Load(Picture(160, 120, g => { FaceA(g, 100, 50); g.FillEllipse(Brushes.Black, 5, 5, 8, 8); })), out a2));
            Assert.Equal(FSDKE_OK, GetFaceTemplate(Load(Picture(100, 100, g => FaceB(g, 30, 20))), out b));
            float threshold = 0, same = 0, other = 0;
            // At a FAR of 0.1 the threshold is 1 − 0.1 = 0.9.
            Assert.Equal(FSDKE_OK, GetMatchingThresholdAtFAR(0.1f, ref threshold));
            Assert.Equal(FSDKE_OK, MatchFaces(ref a1, ref a2, ref same));
            Assert.Equal(FSDKE_OK, MatchFaces(ref a1, ref b, ref other));
            // Both FaceA drawings have the same 40×60 box and pixels, so their templates are
            // identical and the similarity is exactly 1.
            Assert.Equal(1, same);
            Assert.InRange(other, 0, threshold);
        }

        [Fact]
        public void ThreadCountIsKept()
        {
            int threads = 0;
            // The value stays set for the later tests, since the thread count is static.
            Assert.Equal(FSDKE_OK, SetNumThreads(3));
            Assert.Equal(FSDKE_OK, GetNumThreads(ref threads));
            Assert.Equal(3, threads);
        }

        [Fact]
        public void BadInputsGiveTheirErrors()
        {
            // The count starts at 5 so that the check at 863 proves a failed detection resets it
            // to 0.
            int image = 0, count = 5;
            string text = Path.GetTempFileName();
            File.WriteAllText(text, "no image");
            Assert.Equal(FSDKE_FILE_NOT_FOUND, LoadImageFromFileW(ref image, text + ".missing"));
            Assert.Equal(FSDKE_BAD_FILE_FORMAT, LoadImageFromFileW(ref image, text));
            Assert.Equal(0, new CImage(text).ImageHandle);
            Assert.Null(new CImage().ToCLRImage());

            Assert.Equal(FSDKE_INVALID_ARGUMENT, SetFaceDetectionParameters(false, false, 0));
            Assert.Equal(FSDKE_INVALID_ARGUMENT, DetectMultipleFaces(-1, ref count, out TFacePosition[] faces, 240));
            // A blank picture has no pixel that differs from its corners, so nothing is found.
            int blank = Load(Picture(50, 50, g => { }));
            Assert.Equal(FSDKE_FACE_NOT_FOUND, DetectMultipleFaces(blank, ref count, out faces, 240));
            Assert.Equal(0, count);
            Assert.Equal(FSDKE_FACE_NOT_FOUND, GetFaceTemplate(blank, out byte[] template));

            byte[] shortTemplate = new byte[10], none = null;
            float value = 0;
            Assert.Equal(FSDKE_INVALID_TEMPLATE, MatchFaces(ref shortTemplate, ref shortTemplate, ref value));
            Assert.Equal(FSDKE_INVALID_TEMPLATE, MatchFaces(ref none, ref none, ref value));
            // A FAR is valid only from 0 to 1, so 1.5 is refused.
            Assert.Equal(FSDKE_INVALID_ARGUMENT, GetMatchingThresholdAtFAR(1.5f, ref value));
            Assert.Equal(FSDKE_INVALID_ARGUMENT, SetNumThreads(0));
        }
    }
}
