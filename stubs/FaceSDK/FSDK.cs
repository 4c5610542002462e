// Stand-in for the face engine's .NET API (assembly FaceSDK, namespace Luxand), which can't be had
// here. It holds only the members that src/ObdeTor.cs calls, and follows plain rules in place of
// the engine's recognition:
// - Licence: ActivateLibrary refuses every key. Until the engine is activated every call returns
//   FSDKE_NOT_ACTIVATED and its classes throw. Nothing but the tests sets the private flag.
// - Images are kept in a table by handle, from 1.
// - A face is a 4-connected region of at least 16 pixels whose colour differs from the background
//   (the mean of the four corner pixels) by more than 64 in some channel, searched on the image
//   scaled down to InternalResizeWidth when it is wider. Its position is the centre and width of
//   its bounding box, in the image's own pixels; its angle, when asked for, the tilt in degrees of
//   its long axis from vertical. HandleArbitraryRotations changes nothing.
// - A template is the largest face's bounding box resampled to 16x16 grey levels (256 bytes);
//   similarity is 1 - (mean absolute difference) / 255; the threshold at a FAR is 1 - FAR.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Luxand
{
    public partial class FSDK
    {
        public const int FSDKE_OK = 0;
        public const int FSDKE_INVALID_ARGUMENT = -2;
        public const int FSDKE_INVALID_TEMPLATE = -4;
        public const int FSDKE_FILE_NOT_FOUND = -5;
        public const int FSDKE_NOT_ACTIVATED = -10;
        public const int FSDKE_BAD_FILE_FORMAT = -11;
        public const int FSDKE_FACE_NOT_FOUND = -19;

        public struct TFacePosition
        {
            public int xc, yc, w;
            public double angle;
        }

        public static readonly int sizeofTFacePosition = Marshal.SizeOf(typeof(TFacePosition));

#pragma warning disable CS0649 // Only the tests set it, by reflection.
        static bool activated;
#pragma warning restore CS0649
        static readonly Dictionary<int, Bitmap> images = new Dictionary<int, Bitmap>();
        static int lastImage;
        static int resizeWidth = 384;
        static bool determineAngle;
        static int threads = Environment.ProcessorCount;

        static void Check()
        {
            if (!activated) throw new InvalidOperationException("The engine is not activated.");
        }

        public FSDK()
        {
            Check();
        }

        /// <summary>
        /// The key is ignored and every call refuses, whereas the engine activates on a valid key;
        /// the tests instead set the private flag by reflection.
        /// </summary>
        public static int ActivateLibrary(string LicenseKey)
        {
            return FSDKE_NOT_ACTIVATED;
        }

        public static int InitializeLibrary()
        {
            return activated ? FSDKE_OK : FSDKE_NOT_ACTIVATED;
        }

        #region Images

        static int Add(Bitmap image)
        {
            Check();
            images[++lastImage] = image;
            return lastImage;
        }

        /// <summary>
        /// The image of a handle; FSDKE_INVALID_ARGUMENT for an unknown handle or the empty image.
        /// </summary>
        static int Find(int Image, out Bitmap image)
        {
            image = null;
            if (!activated) return FSDKE_NOT_ACTIVATED;
            return images.TryGetValue(Image, out image) && image != null ? FSDKE_OK : FSDKE_INVALID_ARGUMENT;
        }

        static Bitmap Decode(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            using (var image = System.Drawing.Image.FromStream(copy))
                return new Bitmap(image);
        }

        internal static int Read(string FileName, out Bitmap image)
        {
            image = null;
            if (!File.Exists(FileName)) return FSDKE_FILE_NOT_FOUND;
            try
            {
                using (var stream = File.OpenRead(FileName))
                    image = Decode(stream);
                return FSDKE_OK;
            }
            catch (ArgumentException)
            {
                return FSDKE_BAD_FILE_FORMAT;
            }
        }

        public static int LoadImageFromFileW(ref int Image, string FileName)
        {
            if (!activated) return FSDKE_NOT_ACTIVATED;
            int r = Read(FileName, out Bitmap image);
            if (r == FSDKE_OK) Image = Add(image);
            return r;
        }

        static int[] Pixels(Bitmap image)
        {
            var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var pixels = new int[image.Width * image.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            image.UnlockBits(data);
            return pixels;
        }

        public class CImage
        {
            public CImage() : this(Add(null)) { }

            public CImage(System.Drawing.Image ImageObject) : this(Add(new Bitmap(ImageObject))) { }

            public CImage(IntPtr BitmapHandle) : this(System.Drawing.Image.FromHbitmap(BitmapHandle)) { }

            public CImage(string FileName) : this(Load(FileName)) { }

            public CImage(int ImageHandle)
            {
                Check();
                if (!images.TryGetValue(ImageHandle, out Bitmap image)) throw new ArgumentException("Unknown image handle " + ImageHandle);
                this.ImageHandle = ImageHandle;
                Width = image?.Width ?? 0;
                Height = image?.Height ?? 0;
            }

            static int Load(string FileName)
            {
                int handle = 0, r = LoadImageFromFileW(ref handle, FileName);
                if (r != FSDKE_OK) throw new ArgumentException("Cannot load " + FileName + ": error " + r);
                return handle;
            }

            public int Width { get; }
            public int Height { get; }
            public int ImageHandle { get; }

            public System.Drawing.Image ToCLRImage()
            {
                return new Bitmap(images[ImageHandle] ?? throw new InvalidOperationException("The image is empty."));
            }
        }

        #endregion

        #region Faces

        class Face
        {
            public RectangleF Box;
            public int Count;
            public double Angle;
            public byte[] Template;

            public TFacePosition Position => new TFacePosition
            {
                xc = (int)Math.Round(Box.X + Box.Width / 2),
                yc = (int)Math.Round(Box.Y + Box.Height / 2),
                w = (int)Math.Round(Box.Width),
                angle = determineAngle ? Angle : 0
            };
        }

        static List<Face> Faces(Bitmap image)
        {
            double scale = Math.Min(1.0, (double)resizeWidth / image.Width);
            int w = Math.Max(1, (int)Math.Round(image.Width * scale)), h = Math.Max(1, (int)Math.Round(image.Height * scale));
            int[] full = Pixels(image), p = scale < 1 ? Pixels(new Bitmap(image, w, h)) : full;
            int[] corners = { p[0], p[w - 1], p[(h - 1) * w], p[h * w - 1] };
            double[] background = Enumerable.Range(0, 3).Select(k => corners.Average(c => c >> 8 * k & 255)).ToArray();
            bool Differs(int pixel) => Enumerable.Range(0, 3).Any(k => Math.Abs((pixel >> 8 * k & 255) - background[k]) > 64);

            var seen = new bool[w * h];
            var faces = new List<Face>();
            for (int start = 0; start < w * h; start++)
            {
                if (seen[start] || !Differs(p[start])) continue;
                var stack = new Stack<int>();
                stack.Push(start);
                seen[start] = true;
                int n = 0, x0 = w, y0 = h, x1 = 0, y1 = 0;
                double sx = 0, sy = 0, sxx = 0, syy = 0, sxy = 0;
                while (stack.Count > 0)
                {
                    int i = stack.Pop(), x = i % w, y = i / w;
                    n++;
                    x0 = Math.Min(x0, x); x1 = Math.Max(x1, x);
                    y0 = Math.Min(y0, y); y1 = Math.Max(y1, y);
                    sx += x; sy += y; sxx += x * x; syy += y * y; sxy += x * y;
                    foreach (int j in new[] { x > 0 ? i - 1 : -1, x < w - 1 ? i + 1 : -1, i - w, i + w })
                    {
                        if (j < 0 || j >= w * h || seen[j] || !Differs(p[j])) continue;
                        seen[j] = true;
                        stack.Push(j);
                    }
                }
                if (n < 16) continue;
                double mx = sx / n, my = sy / n;
                // Half the angle of the second moments gives the long axis from horizontal.
                double tilt = Math.Atan2(2 * (sxy / n - mx * my), sxx / n - mx * mx - (syy / n - my * my)) * 90 / Math.PI - 90;
                var face = new Face
                {
                    Box = new RectangleF((float)(x0 / scale), (float)(y0 / scale), (float)((x1 - x0 + 1) / scale), (float)((y1 - y0 + 1) / scale)),
                    Count = n,
                    Angle = tilt <= -90 ? tilt + 180 : tilt,
                    Template = new byte[256]
                };
                for (int i = 0; i < 256; i++)
                {
                    int x = Math.Min(image.Width - 1, (int)(face.Box.X + (i % 16 + 0.5f) * face.Box.Width / 16));
                    int y = Math.Min(image.Height - 1, (int)(face.Box.Y + (i / 16 + 0.5f) * face.Box.Height / 16));
                    int c = full[y * image.Width + x];
                    face.Template[i] = (byte)(((c >> 16 & 255) + (c >> 8 & 255) + (c & 255)) / 3);
                }
                faces.Add(face);
            }
            return faces;
        }

        public static int SetFaceDetectionParameters(bool HandleArbitraryRotations, bool DetermineFaceRotationAngle, int InternalResizeWidth)
        {
            if (!activated) return FSDKE_NOT_ACTIVATED;
            if (InternalResizeWidth < 1) return FSDKE_INVALID_ARGUMENT;
            determineAngle = DetermineFaceRotationAngle;
            resizeWidth = InternalResizeWidth;
            return FSDKE_OK;
        }

        public static int DetectMultipleFaces(int Image, ref int DetectedCount, out TFacePosition[] FaceArray, int MaxSizeInBytes)
        {
            FaceArray = new TFacePosition[0];
            DetectedCount = 0;
            int r = Find(Image, out Bitmap image);
            if (r != FSDKE_OK) return r;
            var faces = Faces(image);
            if (faces.Count == 0) return FSDKE_FACE_NOT_FOUND;
            FaceArray = faces.Take(MaxSizeInBytes / sizeofTFacePosition).Select(f => f.Position).ToArray();
            DetectedCount = FaceArray.Length;
            return FSDKE_OK;
        }

        public static int GetFaceTemplate(int Image, out byte[] FaceTemplate)
        {
            FaceTemplate = null;
            int r = Find(Image, out Bitmap image);
            if (r != FSDKE_OK) return r;
            FaceTemplate = Faces(image).OrderByDescending(f => f.Count).FirstOrDefault()?.Template;
            return FaceTemplate == null ? FSDKE_FACE_NOT_FOUND : FSDKE_OK;
        }

        static float Similarity(byte[] a, byte[] b)
        {
            return 1 - (float)a.Select((v, i) => Math.Abs(v - b[i])).Average() / 255;
        }

        public static int MatchFaces(ref byte[] FaceTemplate1, ref byte[] FaceTemplate2, ref float Similarity)
        {
            if (!activated) return FSDKE_NOT_ACTIVATED;
            if (FaceTemplate1?.Length != 256 || FaceTemplate2?.Length != 256) return FSDKE_INVALID_TEMPLATE;
            Similarity = FSDK.Similarity(FaceTemplate1, FaceTemplate2);
            return FSDKE_OK;
        }

        public static int GetMatchingThresholdAtFAR(float FARValue, ref float Threshold)
        {
            if (!activated) return FSDKE_NOT_ACTIVATED;
            if (!(FARValue >= 0 && FARValue <= 1)) return FSDKE_INVALID_ARGUMENT;
            Threshold = 1 - FARValue;
            return FSDKE_OK;
        }

        #endregion

        public static int GetNumThreads(ref int Num)
        {
            if (!activated) return FSDKE_NOT_ACTIVATED;
            Num = threads;
            return FSDKE_OK;
        }

        /// <summary>
        /// The count is only stored for GetNumThreads, and detection here runs on the calling
        /// thread. The engine spreads its detection over that many threads.
        /// </summary>
        public static int SetNumThreads(int Num)
        {
            if (!activated) return FSDKE_NOT_ACTIVATED;
            if (Num < 1) return FSDKE_INVALID_ARGUMENT;
            threads = Num;
            return FSDKE_OK;
        }
    }
}
