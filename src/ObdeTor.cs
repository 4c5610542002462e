using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;

namespace ObdeTor
{
    // ---------------
    //                                   SDK.cs
    // ---------------

    public class SDK
    {
        #region Structures

        public class TFacePosition
        {
            /// <summary>
            /// Plain managed copy of the engine face position: centre xc, yc, width w and rotation
            /// angle. It is filled field by field in both directions because the engine type cannot
            /// be passed through directly.
            /// </summary>
            public TFacePosition()
            {
                // Each construction copies the engine's structure size into the shared static
                // field. The value is therefore only set once at least one face position has been
                // created.
                SDK.sizeofTFacePosition = Luxand.FSDK.sizeofTFacePosition;
            }

            public int xc;
            public int yc;
            public int w;
            public double angle;
        }

        public class TPoint
        {

            public TPoint() { }

            public int x;
            public int y;
        }
        #endregion

        #region Constants

        public enum FacialFeatures
        {
            FSDKP_LEFT_EYE = 0, // index of array is equal to value of the constant
            FSDKP_RIGHT_EYE = 1,
            FSDKP_NOSE_TIP = 2,
            FSDKP_MOUTH_RIGHT_CORNER = 3,
            FSDKP_MOUTH_LEFT_CORNER = 4,
            FSDKP_FACE_CONTOUR2 = 5,
            FSDKP_FACE_CONTOUR12 = 6,
            FSDKP_FACE_CONTOUR1 = 7,
            FSDKP_FACE_CONTOUR13 = 8,
            FSDKP_CHIN_LEFT = 9,
            FSDKP_CHIN_RIGHT = 10,
            FSDKP_CHIN_BOTTOM = 11,
            FSDKP_LEFT_EYEBROW_OUTER_CORNER = 12,
            FSDKP_LEFT_EYEBROW_INNER_CORNER = 13,
            FSDKP_RIGHT_EYEBROW_INNER_CORNER = 14,
            FSDKP_RIGHT_EYEBROW_OUTER_CORNER = 15,
            FSDKP_LEFT_EYEBROW_MIDDLE = 16,
            FSDKP_RIGHT_EYEBROW_MIDDLE = 17,
            FSDKP_LEFT_EYEBROW_MIDDLE_LEFT = 18,
            FSDKP_LEFT_EYEBROW_MIDDLE_RIGHT = 19,
            FSDKP_RIGHT_EYEBROW_MIDDLE_LEFT = 20,
            FSDKP_RIGHT_EYEBROW_MIDDLE_RIGHT = 21,
            FSDKP_NOSE_BRIDGE = 22,
            FSDKP_LEFT_EYE_OUTER_CORNER = 23,
            FSDKP_LEFT_EYE_INNER_CORNER = 24,
            FSDKP_RIGHT_EYE_INNER_CORNER = 25,
            FSDKP_RIGHT_EYE_OUTER_CORNER = 26,
            FSDKP_LEFT_EYE_LOWER_LINE2 = 27,
            FSDKP_LEFT_EYE_UPPER_LINE2 = 28,
            FSDKP_LEFT_EYE_LEFT_IRIS_CORNER = 29,
            FSDKP_LEFT_EYE_RIGHT_IRIS_CORNER = 30,
            FSDKP_RIGHT_EYE_LOWER_LINE2 = 31,
            FSDKP_RIGHT_EYE_UPPER_LINE2 = 32,
            FSDKP_RIGHT_EYE_LEFT_IRIS_CORNER = 33,
            FSDKP_RIGHT_EYE_RIGHT_IRIS_CORNER = 34,
            FSDKP_LEFT_EYE_UPPER_LINE1 = 35,
            FSDKP_LEFT_EYE_UPPER_LINE3 = 36,
            FSDKP_LEFT_EYE_LOWER_LINE3 = 37,
            FSDKP_LEFT_EYE_LOWER_LINE1 = 38,
            FSDKP_RIGHT_EYE_UPPER_LINE3 = 39,
            FSDKP_RIGHT_EYE_UPPER_LINE1 = 40,
            FSDKP_RIGHT_EYE_LOWER_LINE1 = 41,
            FSDKP_RIGHT_EYE_LOWER_LINE3 = 42,
            FSDKP_NOSE_LEFT_WING = 43,
            FSDKP_NOSE_RIGHT_WING = 44,
            FSDKP_NOSE_LEFT_WING_OUTER = 45,
            FSDKP_NOSE_RIGHT_WING_OUTER = 46,
            FSDKP_NOSE_LEFT_WING_LOWER = 47,
            FSDKP_NOSE_RIGHT_WING_LOWER = 48,
            FSDKP_NOSE_BOTTOM = 49,
            FSDKP_NASOLABIAL_FOLD_LEFT_UPPER = 50,
            FSDKP_NASOLABIAL_FOLD_RIGHT_UPPER = 51,
            FSDKP_NASOLABIAL_FOLD_LEFT_LOWER = 52,
            FSDKP_NASOLABIAL_FOLD_RIGHT_LOWER = 53,
            FSDKP_MOUTH_TOP = 54,
            FSDKP_MOUTH_BOTTOM = 55,
            FSDKP_MOUTH_LEFT_TOP = 56,
            FSDKP_MOUTH_RIGHT_TOP = 57,
            FSDKP_MOUTH_LEFT_BOTTOM = 58,
            FSDKP_MOUTH_RIGHT_BOTTOM = 59,
            FSDKP_MOUTH_LEFT_TOP_INNER = 60,
            FSDKP_MOUTH_TOP_INNER = 61,
            FSDKP_MOUTH_RIGHT_TOP_INNER = 62,
            FSDKP_MOUTH_LEFT_BOTTOM_INNER = 63,
            FSDKP_MOUTH_BOTTOM_INNER = 64,
            FSDKP_MOUTH_RIGHT_BOTTOM_INNER = 65,
            FSDKP_FACE_CONTOUR14 = 66,
            FSDKP_FACE_CONTOUR15 = 67,
            FSDKP_FACE_CONTOUR16 = 68,
            FSDKP_FACE_CONTOUR17 = 69,
        };
        /// <summary>
        /// Engine error codes are negative and OK is 0, so a result below zero means failure. These
        /// are static fields, not constants, so they can be reassigned at run time.
        /// </summary>
        public static int FSDKE_ATTRIBUTE_NOT_DETECTED = -25;	//Feature attribute could not be detected in the requested area of the image
        public static int FSDKE_BAD_FILE_FORMAT = -11;		//Unknown image format
        public static int FSDKE_CANNOT_CREATE_FILE = -7;	//Cannot create file in the specified directory
        public static int FSDKE_CANNOT_OPEN_FILE = -6;	//Cannot open specified file
        public static int FSDKE_CONNECTION_CLOSED = -31;	//Connection was reset by peer
        public static int FSDKE_CONNECTION_FAILED = -29;	//Connection failure
        public static int FSDKE_FACE_NOT_FOUND = -19;	//No face found at the specified position
        public static int FSDKE_FAILED = -1;	//General error. Use this as the default error code when no other error code fits
        public static int FSDKE_FILE_NOT_FOUND = -5;	//Specified file was not found
        public static int FSDKE_ID_NOT_FOUND = -16;	//There is no valid tracker id with the specified value
        public static int FSDKE_IMAGE_TOO_SMALL = -22;	//Image too small? Check the image values of Width and Height
        public static int FSDKE_INSUFFICIENT_BUFFER_SIZE = -32;	//Insufficient buffer size
        public static int FSDKE_INSUFFICIENT_TRACKER_MEMORY_LIMIT = -14;	//LimitedTrackerMemorySize option specified in TrackerParamters is too small to create new object
        public static int FSDKE_INVALID_ARGUMENT = -2;	//If on of the dubious arguments passed to a function
        public static int FSDKE_INVALID_TEMPLATE = -4;	//Invalid template/image format? Double check for transposed image width/height
        public static int FSDKE_IO_ERROR = -3;	//Input/Output error
        public static int FSDKE_IP_INIT_FAILED = -30;	//Cannot initialize Internet connection
        public static int FSDKE_NEED_SERVER_ACTIVATION = -13;	//Call ActivateLibrary before this function. See description of ActivateLibrary.
        public static int FSDKE_NOT_ACTIVATED = -10;	//FSDK is not activated
        public static int FSDKE_OK = 0;	//No error
        public static int FSDKE_OUT_OF_MEMORY = -18;	//Out of memory
        public static int FSDKE_PARAMETER_NOT_FOUND = -15;	//Specify parameter not found in the tracker parameters list
        public static int FSDKE_SYNTAX_ERROR = -21;	//	 Parameter assignment is invalid
        public static int FSDKE_UNKNOWN_ATTRIBUTE = -24;	//Requested attribute is unknow using current face template format
        public static int FSDKE_UNSUPPORTED_FILE_VERSION = -9;	//Specified file version is not supported
        public static int FSDKE_UNSUPPORTED_IMAGE_EXTENSION = -8;	//Specified image file extension is not supported, refer to the documentation
        public static int FSDKE_UNSUPPORTED_TEMPLATE_VERSION = -23;	//Requested operation is unsupported for the used template
        /// <summary>
        /// The FacialFeatures enumeration runs from 0 to 69, matching this count of 70 points.
        /// </summary>
        public static int FSDK_FACIAL_FEATURE_COUNT = 70;	//70 characteristic points of a face  
        public static int sizeofTFacePosition;
        /// <summary>
        /// Never assigned in this file, so it keeps its default of 0 unless set elsewhere.
        /// </summary>
        public static int TemplateSize;

        /// <summary>
        /// Values must match the engine's image mode numbering.
        /// </summary>
        public enum FSDK_IMAGEMODE
        {
            FSDK_IMAGE_GRAYSCALE_8BIT = 0,
            FSDK_IMAGE_COLOR_24BIT = 1,
            FSDK_IMAGE_COLOR_32BIT = 2
        };
        #endregion


		#region Functions

        /// <summary>
        /// Wraps an engine camera. Every constructor swallows exceptions, so a failed open leaves
        /// the inner camera null and the failure only appears when GrabFrame returns null.
        /// </summary>
        public class Cam : IDisposable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Luxand.FSDK.Cam c;

            public Cam(ref String CameraName)
            {
                try
                {
                    c = new Luxand.FSDK.Cam(ref CameraName);
                }
                catch (Exception /*ex*/)
                {
                }
            }

            public Cam(ref String CameraName, ObdeTor.SDKCam.VideoFormatInfo VideoFormat)
            {
                try
                {
                    // Only height, bits per pixel and width are copied into the engine format; any
                    // other engine field keeps its default.
                    Luxand.FSDKCam.VideoFormatInfo vfi = new Luxand.FSDKCam.VideoFormatInfo();
                    vfi.Height = VideoFormat.Height;
                    vfi.BPP = VideoFormat.BPP;
                    vfi.Width = VideoFormat.Width;
                    c = new Luxand.FSDK.Cam(ref CameraName, vfi);
                }
                catch (Exception /*ex*/)
                {
                }
            }

            public Cam(ObdeTor.SDKCam.SDK_VIDEOCOMPRESSIONTYPE CompressionType, String URL, String Username, String Password,
               int TimeoutSeconds)
            {
                try
                {
                    // The cast relies on SDK_VIDEOCOMPRESSIONTYPE keeping the same numeric values
                    // as the engine enumeration; SDK_MJPEG is 0 on this side.
                    c = new Luxand.FSDK.Cam((Luxand.FSDKCam.FSDK_VIDEOCOMPRESSIONTYPE)CompressionType, URL, Username, Password, TimeoutSeconds);
                }
                catch (Exception /*ex*/)
                {
                }
            }

            /// <summary>
            /// The finalizer and Dispose are empty, so neither releases the engine camera or image;
            /// resource lifetime is left to the wrapped engine objects.
            /// </summary>
            ~Cam()
            {
            }

            public void Dispose()
            {
            }

            public CImage GrabFrame()
            {
                try
                {
                    // If construction failed, the inner camera is null, and the resulting
                    // exception is caught below, giving null.
                    Luxand.FSDK.CImage frame = c.GrabFrame();
                    // The returned image wraps the grabbed frame's engine image by its handle.
                    return new CImage(frame.ImageHandle);
                }
                catch (Exception /*ex*/)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Wraps an engine image and mirrors its Height, Width and ImageHandle as settable
        /// properties. After construction these are copies: changing them does not change the
        /// engine image.
        /// </summary>
        public class CImage : IDisposable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private Luxand.FSDK.CImage ci;

            public CImage()
            {
                try
                {
                    ci = new Luxand.FSDK.CImage();
                    Height = ci.Height;
                    Width = ci.Width;
                    ImageHandle = ci.ImageHandle;
                }
                catch (Exception /*ex*/)
                {
                }
            }

            /// <summary>
            /// On any failure the properties stay 0 and the inner image may be null, so callers
            /// should check ImageHandle or dimensions rather than expect an exception.
            /// </summary>
            public CImage(System.Drawing.Image ImageObject)
            {
                try
                {
                    ci = new Luxand.FSDK.CImage(ImageObject);
                    Height = ci.Height;
                    Width = ci.Width;
                    ImageHandle = ci.ImageHandle;
                }
                catch (Exception /*ex*/)
                {
                }
            }

            public CImage(IntPtr BitmapHandle)
            {
                try
                {
                    ci = new Luxand.FSDK.CImage(BitmapHandle);
                    Height = ci.Height;
                    Width = ci.Width;
                    ImageHandle = ci.ImageHandle;
                }
                catch (Exception /*ex*/)
                {
                }
            }

            public CImage(string FileName)
            {
                try
                {
                    ci = new Luxand.FSDK.CImage(FileName);
                    Height = ci.Height;
                    Width = ci.Width;
                    ImageHandle = ci.ImageHandle;
                }
                catch (Exception /*ex*/)
                {
                }
            }

            public CImage(Int32 ImageHandle)
            {
                try
                {
                    ci = new Luxand.FSDK.CImage(ImageHandle);
                    Height = ci.Height;
                    Width = ci.Width;
                    this.ImageHandle = ci.ImageHandle;
                }
                catch (Exception /*ex*/)
                {
                }
            }

            ~CImage()
            {
            }

            public Int32 Height { get; set; }
            public Int32 ImageHandle { get; set; }
            public Int32 Width { get; set; }

            /// <summary>
            /// Returns null instead of throwing when conversion fails or the inner image was never
            /// created.
            /// </summary>
            public System.Drawing.Image ToCLRImage()
            {
                try
                {
                    return ci.ToCLRImage();
                }
                catch (Exception /*ex*/)
                {
                    return null;
                }
            }

            public void Dispose()
            {
            }
        }

        public static int Initialise()
        {
            // The handler is hooked before ActivateLibrary, so that the first call into Luxand
            // types can load the embedded engine. Reversing these two steps would make activation
            // fail to resolve the engine assembly.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            ActivateLibrary();
            // Always returns FSDKE_OK, whatever the activation result. A failed activation surfaces later
            // as error codes from engine calls, not here.
            return FSDKE_OK;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Runs whenever the runtime cannot find an assembly by normal probing. A request for
        /// FaceSDK is answered with the embedded FaceSDK assembly; any other name, or anything
        /// here throwing, gives null.
        /// </summary>
        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                if (new System.Reflection.AssemblyName(args.Name).Name != "FaceSDK")
                    return null;
                // The engine is written to a temporary file once; after a complete write, later
                // resolutions load that file, and a failed write is tried again.
                if (engineAssemblyPath != null)
                    return System.Reflection.Assembly.LoadFrom(engineAssemblyPath);

                using (var resourceStream = System.Reflection.Assembly.GetExecutingAssembly()
                   .GetManifestResourceStream("ObdeTor.FaceSDK.dll"))
                {
                    // The path must stay valid after return because LoadFrom reads the assembly
                    // from that file.
                    string tempPath = Path.GetTempFileName();
                    FileStream fileStream = new FileStream(tempPath, FileMode.Create);

                    using (BinaryWriter writer = new BinaryWriter(fileStream))
                    {
                        // The buffer is sized from the resource stream length, so the whole
                        // embedded assembly is read in a single call; the result of Read is not
                        // checked.
                        byte[] assemblyBytes = new byte[resourceStream.Length];
                        resourceStream.Read(assemblyBytes, 0, assemblyBytes.Length);
                        writer.Write(assemblyBytes);
                        // Both the writer and the file stream are closed before LoadFrom, so the
                        // file is complete and not held open when the loader reads it.
                        writer.Close();
                        fileStream.Close();
                        engineAssemblyPath = tempPath;
                        return System.Reflection.Assembly.LoadFrom(engineAssemblyPath);
                    }
                }
            }
            catch (Exception /*ex*/)
            {
                return null;
            }
        }

        static string engineAssemblyPath;

        static int ActivateLibrary()
        {
            // Any result other than OK from the engine is reported as FSDKE_NOT_ACTIVATED, so the
            // specific activation error is not passed on.
            if (Luxand.FSDK.FSDKE_OK != Luxand.FSDK.ActivateLibrary("YOUR_LICENSE_KEY"))
            {
                return SDK.FSDKE_NOT_ACTIVATED;
            }
            return SDK.FSDKE_OK;
        }

        #endregion Helpers

        /// <summary>
        /// Constructing the engine object is attempted only for its side effects; any failure is
        /// ignored and the instance holds no state.
        /// </summary>
        public SDK()
        {
            try
            {
                new Luxand.FSDK();
            }
            catch (Exception /*ex*/)
            { }
        }

        public static int ClearTracker(int Tracker)
        {
            try
            {
                return Luxand.FSDK.ClearTracker(Tracker);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        public static int CreateTracker(ref int Tracker)
        {
            try
            {
                return Luxand.FSDK.CreateTracker(ref Tracker);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// Converts the engine result into managed positions. The output array length follows the
        /// engine array, not DetectedCount, so callers should bound loops by DetectedCount.
        /// </summary>
        public static int DetectMultipleFaces(int Image, ref int DetectedCount, out TFacePosition[] FaceArray,
            int MaxSizeInBytes)
        {
            try
            {
                Luxand.FSDK.TFacePosition[] engineFaces;
                // The engine return code is passed back unchanged even when it is an error, as
                // long as no exception is thrown. If the engine leaves the array null, Length
                // throws and the method reports FSDKE_FAILED with a null array.
                int r = Luxand.FSDK.DetectMultipleFaces(Image, ref DetectedCount, out engineFaces, MaxSizeInBytes);

                TFacePosition[] faces = new TFacePosition[engineFaces.Length];

                for (int i = 0; i < engineFaces.Length; i++)
                {
                    TFacePosition f = new TFacePosition();
                    f.angle = engineFaces[i].angle;
                    f.w = engineFaces[i].w;
                    f.xc = engineFaces[i].xc;
                    f.yc = engineFaces[i].yc;
                    faces[i] = f;
                }
                FaceArray = faces;
                return r;
            }
            catch (Exception /*ex*/)
            {
                // Out parameters must be assigned on every path, so the failure path sets the
                // array to null.
                FaceArray = null;
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// Passes the engine result straight through. IDs is set to null only when an exception is
        /// thrown; otherwise it is whatever the engine returns.
        /// </summary>
        public static int FeedFrame(int Tracker, long CameraIdx, int Image, ref long FaceCount, out long[] IDs,
            long MaxSizeInBytes)
        {
            try
            {
                return Luxand.FSDK.FeedFrame(Tracker, CameraIdx, Image, ref FaceCount, out IDs, MaxSizeInBytes);
            }
            catch (Exception /*ex*/)
            {
                IDs = null;
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        public static int FreeTracker(int Tracker)
        {
            try
            {
                return Luxand.FSDK.FreeTracker(Tracker);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// Names comes straight from the engine on success and is null only when an exception
        /// occurs.
        /// </summary>
        public static int GetAllNames(int Tracker, long ID, out string Names, long MaxSizeInBytes)
        {
            try
            {
                return Luxand.FSDK.GetAllNames(Tracker, ID, out Names, MaxSizeInBytes);
            }
            catch (Exception /*ex*/)
            {
                Names = null;
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// The template buffer is produced by the engine; on an exception it is null and the result
        /// is FSDKE_FAILED.
        /// </summary>
        public static int GetFaceTemplate(int Image, out byte[] FaceTemplate)
        {
            try
            {
                return Luxand.FSDK.GetFaceTemplate(Image, out FaceTemplate);
            }
            catch (Exception /*ex*/)
            {
                FaceTemplate = null;
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// Threshold is left unchanged when an exception occurs, since only the return code signals
        /// failure.
        /// </summary>
        public static int GetMatchingThresholdAtFAR(float FARValue, ref float Threshold)
        {
            try
            {
                return Luxand.FSDK.GetMatchingThresholdAtFAR(FARValue, ref Threshold);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// The caller's position is copied in before the call and copied back after it, so on
        /// success the same object is updated in place.
        /// </summary>
        public static int GetTrackerFacePosition(int Tracker, long CameraIdx, long ID, ref ObdeTor.SDK.TFacePosition FacePosition)
        {
            try
            {
                Luxand.FSDK.TFacePosition enginePosition = new Luxand.FSDK.TFacePosition();
                enginePosition.w = FacePosition.w;
                enginePosition.xc = FacePosition.xc;
                enginePosition.yc = FacePosition.yc;
                enginePosition.angle = FacePosition.angle;
                int r = Luxand.FSDK.GetTrackerFacePosition(Tracker, CameraIdx, ID, ref enginePosition);
                FacePosition.w = enginePosition.w;
                FacePosition.xc = enginePosition.xc;
                FacePosition.yc = enginePosition.yc;
                FacePosition.angle = enginePosition.angle;
                return r;
            }
            catch (Exception /*ex*/)
            {
                // On an exception the caller's reference is replaced with null, not left
                // unchanged; callers must check for null before reading it again.
                FacePosition = null;
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        public static int InitializeLibrary()
        {
            try
            {
                return Luxand.FSDK.InitializeLibrary();
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        public static int LoadImageFromFileW(ref int Image, string FileName)
        {
            try
            {
                return Luxand.FSDK.LoadImageFromFileW(ref Image, FileName);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        public static int LoadTrackerMemoryFromFile(ref int Tracker, string FileName)
        {
            try
            {
                return Luxand.FSDK.LoadTrackerMemoryFromFile(ref Tracker, FileName);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        public static int LockID(int Tracker, long ID)
        {
            try
            {
                return Luxand.FSDK.LockID(Tracker, ID);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// Both templates are passed by reference to match the engine signature; Similarity is only
        /// meaningful when the result is FSDKE_OK.
        /// </summary>
        public static int MatchFaces(ref byte[] FaceTemplate1, ref byte[] FaceTemplate2, ref float Similarity)
        {
            try
            {
                return Luxand.FSDK.MatchFaces(ref FaceTemplate1, ref FaceTemplate2, ref Similarity);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        public static int PurgeID(int Tracker, long ID)
        {
            try
            {
                return Luxand.FSDK.PurgeID(Tracker, ID);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        public static int SaveTrackerMemoryToFile(int Tracker, string FileName)
        {
            try
            {
                return Luxand.FSDK.SaveTrackerMemoryToFile(Tracker, FileName);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        public static int SetFaceDetectionParameters(bool HandleArbitraryRotations, bool DetermineFaceRotationAngle, int InternalResizeWidth)
        {
            try
            {
                return Luxand.FSDK.SetFaceDetectionParameters(HandleArbitraryRotations, DetermineFaceRotationAngle, InternalResizeWidth);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        public static int SetName(int Tracker, long ID, string Name)
        {
            try
            {
                return Luxand.FSDK.SetName(Tracker, ID, Name);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// ErrorPosition comes from the engine and points into Parameters when the parameter string
        /// cannot be parsed.
        /// </summary>
        public static int SetTrackerMultipleParameters(int Tracker, string Parameters, ref int ErrorPosition)
        {
            try
            {
                return Luxand.FSDK.SetTrackerMultipleParameters(Tracker, Parameters, ref ErrorPosition);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }
        public static int UnlockID(int Tracker, long ID)
        {
            try
            {
                return Luxand.FSDK.UnlockID(Tracker, ID);
            }
            catch (Exception /*ex*/)
            {
                return ObdeTor.SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// Unlike the other wrappers, the thread count calls are not guarded, so engine exceptions
        /// reach the caller.
        /// </summary>
        public static int GetNumThreads(ref int Num)
        {
            return Luxand.FSDK.GetNumThreads(ref Num);
        }

        /// <summary>
        /// Any exception from the engine propagates directly to the caller.
        /// </summary>
        public static int SetNumThreads(int Num)
        {
            return Luxand.FSDK.SetNumThreads(Num);
        }
    }



    // ---------------
    //                                   SDKCam.cs
    // ---------------
    public class SDKCam
    {
        #region Structures

        public class VideoFormatInfo
        {
            public int BPP;
            public int Height;
            public int Width;
        };

        #endregion

        #region Constants

        /// <summary>
        /// Numeric values must stay aligned with the engine's compression type, because the camera
        /// constructor casts between the two.
        /// </summary>
        public enum SDK_VIDEOCOMPRESSIONTYPE
        {
            SDK_MJPEG = 0
        };
        #endregion

        #region Functions

        /// <summary>
        /// Set by the constructor but never read here; the camera functions below are all static.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Luxand.FSDKCam sc;

        public SDKCam()
        {
            try
            {
                sc = new Luxand.FSDKCam();
            }
            catch (Exception /*ex*/)
            {
            }
        }

        public static int CloseVideoCamera(int CameraHandle)
        {
            try
            {
                return Luxand.FSDKCam.CloseVideoCamera(CameraHandle);
            }
            catch (Exception /*ex*/)
            {
                return SDK.FSDKE_FAILED;
            }
        }

        public static int FinalizeCapturing()
        {
            try
            {
                return Luxand.FSDKCam.FinalizeCapturing();
            }
            catch (Exception /*ex*/)
            {
                return SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// On an exception the list is null and the count is 0, so callers can loop on the count
        /// without checking for null.
        /// </summary>
        public static int GetCameraList(out string[] CameraList, out int CameraCount)
        {
            try
            {
                return Luxand.FSDKCam.GetCameraList(out CameraList, out CameraCount);
            }
            catch (Exception /*ex*/)
            {
                CameraList = null;
                CameraCount = 0;
                return SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// On failure both lists are null and the count is 0. On success the name and device path
        /// lists are meant to be indexed in parallel.
        /// </summary>
        public static int GetCameraListEx(out string[] CameraNameList,
           out string[] CameraDevicePathList, out Int32 CameraCount)
        {
            try
            {
                return Luxand.FSDKCam.GetCameraListEx(out CameraNameList, out CameraDevicePathList, out CameraCount);
            }
            catch (Exception /*ex*/)
            {
                CameraCount = 0;
                CameraDevicePathList = null;
                CameraNameList = null;
                return SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// Copies the engine formats into managed format records. The list length follows the
        /// engine array, and VideoFormatCount is whatever the engine reports.
        /// </summary>
        public static int GetVideoFormatList(ref string CameraName, out ObdeTor.SDKCam.VideoFormatInfo[] VideoFormatList,
            out int VideoFormatCount)
        {
            try
            {
                Luxand.FSDKCam.VideoFormatInfo[] formats;
                // If the engine leaves formats null, Length throws, and the failure path returns
                // FSDKE_FAILED with a null list and a count of 0.
                int r = Luxand.FSDKCam.GetVideoFormatList(ref CameraName, out formats, out VideoFormatCount);
                ObdeTor.SDKCam.VideoFormatInfo[] list = new ObdeTor.SDKCam.VideoFormatInfo[formats.Length];
                for (int i = 0; i < formats.Length; i++)
                {
                    ObdeTor.SDKCam.VideoFormatInfo v = new SDKCam.VideoFormatInfo();
                    v.BPP = formats[i].BPP;
                    v.Height = formats[i].Height;
                    v.Width = formats[i].Width;
                    list[i] = v;
                }
                VideoFormatList = list;
                return r;
            }
            catch (Exception /*ex*/)
            {
                VideoFormatList = null;
                VideoFormatCount = 0;
                return SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// Image receives an engine image handle only on success; on an exception it is left
        /// unchanged.
        /// </summary>
        public static int GrabFrame(int CameraHandle, ref int Image)
        {
            try
            {
                return Luxand.FSDKCam.GrabFrame(CameraHandle, ref Image);
            }
            catch (Exception /*ex*/)
            {
                return SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// Starts the engine's capture subsystem; the camera functions are meant to be called
        /// between this and FinalizeCapturing.
        /// </summary>
        public static int InitializeCapturing()
        {
            try
            {
                return Luxand.FSDKCam.InitializeCapturing();
            }
            catch (Exception /*ex*/)
            {
                return SDK.FSDKE_FAILED;
            }
        }

        /// <summary>
        /// CameraHandle is written by the engine only on success.
        /// </summary>
        public static int OpenVideoCamera(ref string CameraName, ref int CameraHandle)
        {
            try
            {
                return Luxand.FSDKCam.OpenVideoCamera(ref CameraName, ref CameraHandle);
            }
            catch (Exception /*ex*/)
            {
                return SDK.FSDKE_FAILED;
            }
        }
        #endregion

    }

}
