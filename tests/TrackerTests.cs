using System.Drawing;
using System.IO;
using Xunit;
using static ObdeTor.SDK;

namespace ObdeTor.Tests
{
    public class TrackerTests : EngineTest
    {
        /// <summary>A new tracker fed with one frame of face A at (20, 20) and face B at (120, 30).</summary>
        static int Fed(out long a, out long b)
        {
            int tracker = 0;
            Assert.Equal(FSDKE_OK, CreateTracker(ref tracker));
            long[] ids = Feed(tracker, 0, Picture(200, 120, g => { FaceA(g, 20, 20); FaceB(g, 120, 30); }));
            Assert.Equal(2, ids.Length);
            a = ids[0];
            b = ids[1];
            return tracker;
        }

        static long[] Feed(int tracker, long camera, Image frame)
        {
            long count = 0;
            Assert.Equal(FSDKE_OK, FeedFrame(tracker, camera, Load(frame), ref count, out long[] ids, 8 * 10));
            Assert.Equal(ids.Length, count);
            return ids;
        }

        [Fact]
        public void FacesKeepTheirIDsAcrossFrames()
        {
            int tracker = Fed(out long a, out long b);
            Assert.NotEqual(a, b);
            // A moves below B, so the scan now meets B first.
            Assert.Equal(new[] { b, a }, Feed(tracker, 0, Picture(200, 120, g => { FaceA(g, 50, 55); FaceB(g, 120, 30); })));
            var position = new TFacePosition();
            Assert.Equal(FSDKE_OK, GetTrackerFacePosition(tracker, 0, a, ref position));
            // Face A drawn at (50, 55) has its centre 20 pixels right and down, at (70, 85).
            Near(70, position.xc);
            Near(85, position.yc);
            Assert.Equal(FSDKE_OK, FreeTracker(tracker));
        }

        [Fact]
        public void NamesAndFacesSurviveTheMemoryFile()
        {
            int tracker = Fed(out long a, out long b), loaded = 0;
            Assert.Equal(FSDKE_OK, SetName(tracker, a, "Ann"));
            string file = Path.GetTempFileName();
            Assert.Equal(FSDKE_OK, SaveTrackerMemoryToFile(tracker, file));
            Assert.Equal(FSDKE_OK, LoadTrackerMemoryFromFile(ref loaded, file));
            Assert.NotEqual(tracker, loaded);
            Assert.Equal(FSDKE_OK, GetAllNames(loaded, a, out string names, 256));
            Assert.Equal("Ann", names);
            Assert.Equal(new[] { a }, Feed(loaded, 0, Picture(100, 100, g => FaceA(g, 30, 30))));
            // An ellipse that matches neither face gets a new ID; b + 1 shows the loaded memory
            // goes on numbering after the last saved ID.
            Assert.Equal(new[] { b + 1 }, Feed(loaded, 0, Picture(100, 100, g => g.FillEllipse(Brushes.Blue, 10, 10, 70, 40))));
        }

        [Fact]
        public void ClearKeepsLockedIDsAndPurgeForgets()
        {
            int tracker = Fed(out long a, out long b);
            Assert.Equal(FSDKE_OK, LockID(tracker, a));
            Assert.Equal(FSDKE_OK, LockID(tracker, b));
            // Unlocking b leaves only a protected from the clear below.
            Assert.Equal(FSDKE_OK, UnlockID(tracker, b));
            Assert.Equal(FSDKE_OK, ClearTracker(tracker));
            Assert.Equal(FSDKE_OK, SetName(tracker, a, "kept"));
            Assert.Equal(FSDKE_ID_NOT_FOUND, SetName(tracker, b, "gone"));
            Assert.Equal(FSDKE_OK, PurgeID(tracker, a));
            // Purging removes a even though it was locked.
            Assert.Equal(FSDKE_ID_NOT_FOUND, LockID(tracker, a));
        }

        [Fact]
        public void BadTrackerCallsGiveTheirErrors()
        {
            int tracker = Fed(out long a, out long b), position = -1, loaded = 0;
            Assert.Equal(FSDKE_OK, SetTrackerMultipleParameters(tracker, "Threshold=0.8;", ref position));
            Assert.Equal(FSDKE_PARAMETER_NOT_FOUND, SetTrackerMultipleParameters(tracker, "Threshold=0.8;Speed=1", ref position));
            // "Threshold=0.8;" is 14 characters, so position marks where the unknown "Speed" entry
            // starts.
            Assert.Equal(14, position);
            Assert.Equal(FSDKE_SYNTAX_ERROR, SetTrackerMultipleParameters(tracker, "Threshold=0.8;Threshold=high", ref position));
            // The bad value also sits in the second entry, so position again reads 14.
            Assert.Equal(14, position);
            Assert.Equal(FSDKE_SYNTAX_ERROR, SetTrackerMultipleParameters(tracker, "Threshold", ref position));
            // An entry with no "=" is rejected at its own start, position 0.
            Assert.Equal(0, position);

            var face = new TFacePosition();
            Assert.Equal(FSDKE_ID_NOT_FOUND, GetTrackerFacePosition(tracker, 0, 999, ref face));
            // Face A was only seen on camera 0, so camera 1 does not know its ID.
            Assert.Equal(FSDKE_ID_NOT_FOUND, GetTrackerFacePosition(tracker, 1, a, ref face));
            Assert.Equal(FSDKE_OK, SetName(tracker, a, "Annabel"));
            // "Annabel" needs more than 3 characters.
            Assert.Equal(FSDKE_INSUFFICIENT_BUFFER_SIZE, GetAllNames(tracker, a, out string names, 3));
            Assert.Equal(FSDKE_INVALID_ARGUMENT, ClearTracker(-1));

            string text = Path.GetTempFileName();
            File.WriteAllText(text, "no memory");
            Assert.Equal(FSDKE_FILE_NOT_FOUND, LoadTrackerMemoryFromFile(ref loaded, text + ".missing"));
            Assert.Equal(FSDKE_BAD_FILE_FORMAT, LoadTrackerMemoryFromFile(ref loaded, text));
            // The ".missing" directory does not exist, so no file can be made inside it.
            Assert.Equal(FSDKE_CANNOT_CREATE_FILE, SaveTrackerMemoryToFile(tracker, Path.Combine(text + ".missing", "memory")));
        }
    }
}
