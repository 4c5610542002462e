// Stand-in for the face engine's cameras, behind the same activation gate as the rest of FSDK.
// A camera is a device, so here a camera is a folder of image files: the environment variable
// FACESDK_CAMERAS names a folder, each subfolder of which is one camera, named after the subfolder,
// with the subfolder's full path as its device path and its image files, in name order, as its
// frames, over and over. Unset, or no such folder: no cameras. A camera's one video format is its
// first frame's size at 24 bits per pixel. An IP camera fetches its URL (http or file) for each
// frame, with the camera's credentials and timeout, and decodes the answer as one image.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;

namespace Luxand
{
    public partial class FSDK
    {
        public class Cam
        {
            readonly string[] frames;
            int next;
            readonly Size size;
            readonly string url;
            readonly NetworkCredential credential;
            readonly int timeout;

            public Cam(ref string CameraName)
            {
                Check();
                frames = FSDKCam.Frames(CameraName) ?? throw new ArgumentException("Unknown camera " + CameraName);
            }

            public Cam(ref string CameraName, FSDKCam.VideoFormatInfo VideoFormat) : this(ref CameraName)
            {
                size = new Size(VideoFormat.Width, VideoFormat.Height);
            }

            public Cam(FSDKCam.FSDK_VIDEOCOMPRESSIONTYPE CompressionType, string URL, string Username, string Password, int TimeoutSeconds)
            {
                Check();
                url = URL;
                credential = new NetworkCredential(Username, Password);
                timeout = TimeoutSeconds * 1000;
            }

            public CImage GrabFrame()
            {
                if (url == null)
                {
                    string file = frames[next++ % frames.Length];
                    int r = Read(file, out Bitmap frame);
                    if (r != FSDKE_OK) throw new IOException("Cannot read " + file + ": error " + r);
                    return new CImage(Add(size.IsEmpty ? frame : new Bitmap(frame, size)));
                }
                var request = WebRequest.Create(url);
                request.Credentials = credential;
                request.Timeout = timeout;
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                    return new CImage(Add(Decode(stream)));
            }
        }
    }

    public class FSDKCam
    {
        public struct VideoFormatInfo
        {
            public int Width, Height, BPP;
        }

        public enum FSDK_VIDEOCOMPRESSIONTYPE
        {
            FSDK_MJPEG = 0
        }

        static readonly string[] extensions = { ".bmp", ".gif", ".jpeg", ".jpg", ".png", ".tif", ".tiff" };
        static readonly Dictionary<int, FSDK.Cam> cameras = new Dictionary<int, FSDK.Cam>();
        static int lastCamera;

        static bool Activated => FSDK.InitializeLibrary() == FSDK.FSDKE_OK;

        public FSDKCam()
        {
            if (!Activated) throw new InvalidOperationException("The engine is not activated.");
        }

        static string[] Files(DirectoryInfo camera)
        {
            return camera.GetFiles().Where(f => extensions.Contains(f.Extension.ToLowerInvariant()))
                .Select(f => f.FullName).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        static DirectoryInfo[] Cameras()
        {
            string root = Environment.GetEnvironmentVariable("FACESDK_CAMERAS");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root)) return new DirectoryInfo[0];
            return new DirectoryInfo(root).GetDirectories().Where(d => Files(d).Length > 0)
                .OrderBy(d => d.Name, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// The frames of the camera of that name, or null when there is no such camera.
        /// </summary>
        internal static string[] Frames(string CameraName)
        {
            return Cameras().Where(d => d.Name == CameraName).Select(Files).FirstOrDefault();
        }

        public static int InitializeCapturing()
        {
            return Activated ? FSDK.FSDKE_OK : FSDK.FSDKE_NOT_ACTIVATED;
        }

        public static int FinalizeCapturing()
        {
            if (!Activated) return FSDK.FSDKE_NOT_ACTIVATED;
            cameras.Clear();
            return FSDK.FSDKE_OK;
        }

        public static int GetCameraList(out string[] CameraList, out int CameraCount)
        {
            return GetCameraListEx(out CameraList, out string[] _, out CameraCount);
        }

        public static int GetCameraListEx(out string[] CameraNameList, out string[] CameraDevicePathList, out int CameraCount)
        {
            bool activated = Activated;
            var found = activated ? Cameras() : new DirectoryInfo[0];
            CameraNameList = found.Select(d => d.Name).ToArray();
            CameraDevicePathList = found.Select(d => d.FullName).ToArray();
            CameraCount = found.Length;
            return activated ? FSDK.FSDKE_OK : FSDK.FSDKE_NOT_ACTIVATED;
        }

        public static int GetVideoFormatList(ref string CameraName, out VideoFormatInfo[] VideoFormatList, out int VideoFormatCount)
        {
            VideoFormatList = new VideoFormatInfo[0];
            VideoFormatCount = 0;
            if (!Activated) return FSDK.FSDKE_NOT_ACTIVATED;
            string[] frames = Frames(CameraName);
            if (frames == null) return FSDK.FSDKE_FILE_NOT_FOUND;
            int r = FSDK.Read(frames[0], out Bitmap first);
            if (r != FSDK.FSDKE_OK) return r;
            VideoFormatList = new[] { new VideoFormatInfo { Width = first.Width, Height = first.Height, BPP = 24 } };
            VideoFormatCount = 1;
            return FSDK.FSDKE_OK;
        }

        public static int OpenVideoCamera(ref string CameraName, ref int CameraHandle)
        {
            if (!Activated) return FSDK.FSDKE_NOT_ACTIVATED;
            if (Frames(CameraName) == null) return FSDK.FSDKE_FILE_NOT_FOUND;
            cameras[++lastCamera] = new FSDK.Cam(ref CameraName);
            CameraHandle = lastCamera;
            return FSDK.FSDKE_OK;
        }

        public static int GrabFrame(int CameraHandle, ref int Image)
        {
            if (!Activated) return FSDK.FSDKE_NOT_ACTIVATED;
            if (!cameras.TryGetValue(CameraHandle, out FSDK.Cam camera)) return FSDK.FSDKE_INVALID_ARGUMENT;
            Image = camera.GrabFrame().ImageHandle;
            return FSDK.FSDKE_OK;
        }

        public static int CloseVideoCamera(int CameraHandle)
        {
            if (!Activated) return FSDK.FSDKE_NOT_ACTIVATED;
            return cameras.Remove(CameraHandle) ? FSDK.FSDKE_OK : FSDK.FSDKE_INVALID_ARGUMENT;
        }
    }
}
