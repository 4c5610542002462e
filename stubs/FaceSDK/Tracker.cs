// Stand-in for the face engine's tracker, behind the same activation gate as the rest of FSDK.
// Plain rules: a tracker (handles from 1) remembers IDs (from 1, never reused), each with the
// template of its face as GetFaceTemplate makes it, a name, a locked flag and, for each camera, its
// position in the last frame fed for that camera. FeedFrame finds faces as DetectMultipleFaces does;
// each takes the known ID of highest similarity at least Threshold (0.9 at first) that no other face
// of the frame has taken, else a new ID. Threshold is the one parameter. The memory file holds the
// IDs with their templates, names and locked flags, the next ID and Threshold.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Luxand
{
    public partial class FSDK
    {
        public const int FSDKE_CANNOT_CREATE_FILE = -7;
        public const int FSDKE_PARAMETER_NOT_FOUND = -15;
        public const int FSDKE_ID_NOT_FOUND = -16;
        public const int FSDKE_SYNTAX_ERROR = -21;
        public const int FSDKE_INSUFFICIENT_BUFFER_SIZE = -32;

        class Person
        {
            public byte[] Template;
            public string Name = "";
            public bool Locked;
        }

        class Tracker
        {
            public long NextID = 1;
            public float Threshold = 0.9f;
            public readonly Dictionary<long, Person> IDs = new Dictionary<long, Person>();
            public readonly Dictionary<long, Dictionary<long, TFacePosition>> LastFrame = new Dictionary<long, Dictionary<long, TFacePosition>>();
        }

        static readonly Dictionary<int, Tracker> trackers = new Dictionary<int, Tracker>();
        static int lastTracker;
        const string MemoryHeader = "FaceSDK stand-in tracker memory 1";

        static int Find(int handle, out Tracker tracker)
        {
            tracker = null;
            if (!activated) return FSDKE_NOT_ACTIVATED;
            return trackers.TryGetValue(handle, out tracker) ? FSDKE_OK : FSDKE_INVALID_ARGUMENT;
        }

        static int Find(int handle, long ID, out Person person)
        {
            person = null;
            int r = Find(handle, out Tracker tracker);
            if (r != FSDKE_OK) return r;
            return tracker.IDs.TryGetValue(ID, out person) ? FSDKE_OK : FSDKE_ID_NOT_FOUND;
        }

        public static int CreateTracker(ref int Tracker)
        {
            if (!activated) return FSDKE_NOT_ACTIVATED;
            trackers[++lastTracker] = new Tracker();
            Tracker = lastTracker;
            return FSDKE_OK;
        }

        public static int FreeTracker(int Tracker)
        {
            int r = Find(Tracker, out Tracker _);
            if (r == FSDKE_OK) trackers.Remove(Tracker);
            return r;
        }

        public static int ClearTracker(int Tracker)
        {
            int r = Find(Tracker, out Tracker tracker);
            if (r != FSDKE_OK) return r;
            foreach (long id in tracker.IDs.Where(p => !p.Value.Locked).Select(p => p.Key).ToList())
                tracker.IDs.Remove(id);
            return FSDKE_OK;
        }

        /// <summary>
        /// Threshold is the only name known here. Other tracker parameters the engine accepts, such
        /// as HandleArbitraryRotations, give FSDKE_PARAMETER_NOT_FOUND in this stub.
        /// </summary>
        public static int SetTrackerMultipleParameters(int Tracker, string Parameters, ref int ErrorPosition)
        {
            int r = Find(Tracker, out Tracker tracker);
            if (r != FSDKE_OK) return r;
            int start = 0;
            foreach (string text in Parameters.Split(';'))
            {
                string[] part = text.Split(new[] { '=' }, 2);
                if (text.Trim().Length > 0)
                {
                    if (part.Length < 2 || !float.TryParse(part[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                        r = FSDKE_SYNTAX_ERROR;
                    else if (!part[0].Trim().Equals("Threshold", StringComparison.OrdinalIgnoreCase))
                        r = FSDKE_PARAMETER_NOT_FOUND;
                    else
                        tracker.Threshold = value;
                    if (r != FSDKE_OK)
                    {
                        ErrorPosition = start;
                        return r;
                    }
                }
                start += text.Length + 1;
            }
            return FSDKE_OK;
        }

        public static int FeedFrame(int Tracker, long CameraIdx, int Image, ref long FaceCount, out long[] IDs, long MaxSizeInBytes)
        {
            IDs = new long[0];
            FaceCount = 0;
            Bitmap image = null;
            int r = Find(Tracker, out Tracker tracker);
            if (r == FSDKE_OK) r = Find(Image, out image);
            if (r != FSDKE_OK) return r;
            var frame = new Dictionary<long, TFacePosition>();
            var found = new List<long>();
            foreach (var face in Faces(image))
            {
                long id = tracker.IDs
                    .Where(p => !frame.ContainsKey(p.Key))
                    .Select(p => new { p.Key, Similarity = Similarity(face.Template, p.Value.Template) })
                    .Where(m => m.Similarity >= tracker.Threshold)
                    .OrderByDescending(m => m.Similarity)
                    .Select(m => m.Key)
                    .FirstOrDefault();
                if (id == 0)
                {
                    id = tracker.NextID++;
                    tracker.IDs[id] = new Person();
                }
                tracker.IDs[id].Template = face.Template;
                frame[id] = face.Position;
                found.Add(id);
            }
            tracker.LastFrame[CameraIdx] = frame;
            IDs = found.Take((int)Math.Min(int.MaxValue, MaxSizeInBytes / 8)).ToArray();
            FaceCount = IDs.Length;
            return FSDKE_OK;
        }

        public static int GetTrackerFacePosition(int Tracker, long CameraIdx, long ID, ref TFacePosition FacePosition)
        {
            int r = Find(Tracker, ID, out Person _);
            if (r != FSDKE_OK) return r;
            if (!trackers[Tracker].LastFrame.TryGetValue(CameraIdx, out var frame) || !frame.TryGetValue(ID, out var position))
                return FSDKE_ID_NOT_FOUND;
            FacePosition = position;
            return FSDKE_OK;
        }

        public static int SetName(int Tracker, long ID, string Name)
        {
            int r = Find(Tracker, ID, out Person person);
            if (r == FSDKE_OK) person.Name = Name ?? "";
            return r;
        }

        public static int GetAllNames(int Tracker, long ID, out string Names, long MaxSizeInBytes)
        {
            Names = "";
            int r = Find(Tracker, ID, out Person person);
            if (r != FSDKE_OK) return r;
            if (Encoding.UTF8.GetByteCount(person.Name) > MaxSizeInBytes) return FSDKE_INSUFFICIENT_BUFFER_SIZE;
            Names = person.Name;
            return FSDKE_OK;
        }

        public static int LockID(int Tracker, long ID)
        {
            int r = Find(Tracker, ID, out Person person);
            if (r == FSDKE_OK) person.Locked = true;
            return r;
        }

        public static int UnlockID(int Tracker, long ID)
        {
            int r = Find(Tracker, ID, out Person person);
            if (r == FSDKE_OK) person.Locked = false;
            return r;
        }

        public static int PurgeID(int Tracker, long ID)
        {
            int r = Find(Tracker, ID, out Person _);
            if (r == FSDKE_OK) trackers[Tracker].IDs.Remove(ID);
            return r;
        }

        public static int SaveTrackerMemoryToFile(int Tracker, string FileName)
        {
            int r = Find(Tracker, out Tracker tracker);
            if (r != FSDKE_OK) return r;
            try
            {
                using (var writer = new BinaryWriter(File.Create(FileName)))
                {
                    writer.Write(MemoryHeader);
                    writer.Write(tracker.NextID);
                    writer.Write(tracker.Threshold);
                    writer.Write(tracker.IDs.Count);
                    foreach (var p in tracker.IDs)
                    {
                        writer.Write(p.Key);
                        writer.Write(p.Value.Name);
                        writer.Write(p.Value.Locked);
                        writer.Write(p.Value.Template);
                    }
                }
                return FSDKE_OK;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return FSDKE_CANNOT_CREATE_FILE;
            }
        }

        public static int LoadTrackerMemoryFromFile(ref int Tracker, string FileName)
        {
            if (!activated) return FSDKE_NOT_ACTIVATED;
            if (!File.Exists(FileName)) return FSDKE_FILE_NOT_FOUND;
            var tracker = new Tracker();
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(FileName)))
                {
                    if (reader.ReadString() != MemoryHeader) return FSDKE_BAD_FILE_FORMAT;
                    tracker.NextID = reader.ReadInt64();
                    tracker.Threshold = reader.ReadSingle();
                    for (int n = reader.ReadInt32(); n > 0; n--)
                        tracker.IDs[reader.ReadInt64()] = new Person { Name = reader.ReadString(), Locked = reader.ReadBoolean(), Template = reader.ReadBytes(256) };
                }
                if (tracker.IDs.Values.Any(p => p.Template.Length != 256)) return FSDKE_BAD_FILE_FORMAT;
            }
            catch (Exception e) when (e is IOException || e is FormatException)
            {
                return FSDKE_BAD_FILE_FORMAT;
            }
            trackers[++lastTracker] = tracker;
            Tracker = lastTracker;
            return FSDKE_OK;
        }
    }
}
