using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using static ObdeTor.SDK;

namespace ObdeTor.Tests
{
    public class CameraTests : EngineTest
    {
        /// <summary>
        /// Only the left 32 of the 64 columns are filled, so pixel (5, 5) shows the frame's colour
        /// against the white right half.
        /// </summary>
        static readonly Bitmap red = Picture(64, 48, g => g.FillRectangle(Brushes.Red, 0, 0, 32, 48));
        static readonly Bitmap blue = Picture(64, 48, g => g.FillRectangle(Brushes.Blue, 0, 0, 32, 48));
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary folder of
        /// frames.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "desk");

        public CameraTests()
        {
            Directory.CreateDirectory(folder);
            red.Save(Path.Combine(folder, "1.png"), ImageFormat.Png);
            blue.Save(Path.Combine(folder, "2.png"), ImageFormat.Png);
            // A file that is not an image sits beside the frames. The grab order below expects it
            // to be skipped.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a frame");
            // The variable names the parent folder. The tests expect each folder under it to be
            // listed as a camera named after that folder.
            Environment.SetEnvironmentVariable("FACESDK_CAMERAS", Path.GetDirectoryName(folder));
        }

        static int LeftColour(int image)
        {
            return ((Bitmap)new CImage(image).ToCLRImage()).GetPixel(5, 5).ToArgb();
        }

        [Fact]
        public void AFolderCameraListsOpensAndGrabsItsFramesInTurn()
        {
            string name = "desk";
            int camera = 0, image = 0;
            Assert.Equal(FSDKE_OK, SDKCam.InitializeCapturing());
            Assert.Equal(FSDKE_OK, SDKCam.GetCameraList(out string[] names, out int count));
            Assert.Equal(new[] { name }, names);
            Assert.Equal(FSDKE_OK, SDKCam.GetCameraListEx(out names, out string[] paths, out count));
            Assert.Equal(new[] { folder }, paths);
            Assert.Equal(FSDKE_OK, SDKCam.GetVideoFormatList(ref name, out SDKCam.VideoFormatInfo[] formats, out count));
            Assert.Equal(1, count);
            // The one format offered is the size of the first frame, with 24 bits per pixel.
            Assert.Equal((64, 48, 24), (formats[0].Width, formats[0].Height, formats[0].BPP));
            Assert.Equal(FSDKE_OK, SDKCam.OpenVideoCamera(ref name, ref camera));
            // The third grab comes back to 1.png after 2.png, so frames go round in name order.
            foreach (var expected in new[] { Color.Red, Color.Blue, Color.Red })
            {
                Assert.Equal(FSDKE_OK, SDKCam.GrabFrame(camera, ref image));
                Assert.Equal(expected.ToArgb(), LeftColour(image));
            }
            Assert.Equal(FSDKE_OK, SDKCam.CloseVideoCamera(camera));
            Assert.Equal(FSDKE_OK, SDKCam.FinalizeCapturing());
        }

        [Fact]
        public void CamObjectsHandBackTheGrabbedFrame()
        {
            string name = "desk";
            CImage frame = new Cam(ref name).GrabFrame();
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)frame.ToCLRImage()).GetPixel(5, 5).ToArgb());
            // Asking for a 32×24 format gives frames of that size from the 64×48 files.
            frame = new Cam(ref name, new SDKCam.VideoFormatInfo { Width = 32, Height = 24, BPP = 24 }).GrabFrame();
            Assert.Equal((32, 24), (frame.Width, frame.Height));
        }

        [Fact]
        public async Task AnIPCameraFetchesItsURLWithItsCredentials()
        {
            // Binding port 0 lets the system pick a free port. It is released at once so that
            // HttpListener can take it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/frame/";
            port.Stop();
            using (var server = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic })
            {
                server.Prefixes.Add(url);
                server.Start();
                // GetContext blocks until the camera's request arrives. The credentials it carried
                // are handed back for the check after the grab.
                var served = Task.Run(() =>
                {
                    var context = server.GetContext();
                    var user = (HttpListenerBasicIdentity)context.User.Identity;
                    blue.Save(context.Response.OutputStream, ImageFormat.Png);
                    context.Response.Close();
                    return user.Name + ":" + user.Password;
                });
                CImage frame = new Cam(SDKCam.SDK_VIDEOCOMPRESSIONTYPE.SDK_MJPEG, url, "user", "secret", 10).GrabFrame();
                Assert.NotNull(frame);
                Assert.Equal("user:secret", await served);
                Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)frame.ToCLRImage()).GetPixel(5, 5).ToArgb());
            }
        }

        [Fact]
        public void UnknownCamerasAndClosedHandlesGiveTheirErrors()
        {
            string name = "desk", unknown = "porch";
            int camera = 0, image = 0;
            Assert.Equal(FSDKE_FILE_NOT_FOUND, SDKCam.OpenVideoCamera(ref unknown, ref camera));
            Assert.Equal(FSDKE_FILE_NOT_FOUND, SDKCam.GetVideoFormatList(ref unknown, out SDKCam.VideoFormatInfo[] formats, out int count));
            // An unknown camera gives a null frame from Cam rather than an exception.
            Assert.Null(new Cam(ref unknown).GrabFrame());
            Assert.Equal(FSDKE_OK, SDKCam.OpenVideoCamera(ref name, ref camera));
            Assert.Equal(FSDKE_OK, SDKCam.CloseVideoCamera(camera));
            Assert.Equal(FSDKE_INVALID_ARGUMENT, SDKCam.GrabFrame(camera, ref image));
            Assert.Equal(FSDKE_INVALID_ARGUMENT, SDKCam.CloseVideoCamera(camera));
            // The variable is process-wide, but each test's constructor sets it again. With it
            // cleared, no cameras are listed.
            Environment.SetEnvironmentVariable("FACESDK_CAMERAS", null);
            Assert.Equal(FSDKE_OK, SDKCam.GetCameraList(out string[] names, out count));
            Assert.Equal(0, count);
        }
    }
}
