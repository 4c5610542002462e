using System;
using ObdeTor;

static class Program
{
    // Names no class of the engine, so that Mono resolves the engine only after Initialise has
    // hooked the loader.
    static void Main(string[] args)
    {
        SDK.Initialise();
        Detect(args.Length > 0 ? args[0] : "face.png");
    }

    static void Detect(string fileName)
    {
        Console.WriteLine("InitializeLibrary: " + SDK.InitializeLibrary());
        int image = 0;
        Console.WriteLine("LoadImageFromFileW: " + SDK.LoadImageFromFileW(ref image, fileName));
        Console.WriteLine("SetFaceDetectionParameters: " + SDK.SetFaceDetectionParameters(false, true, 384));
        int count = 0;
        Console.WriteLine("DetectMultipleFaces: " + SDK.DetectMultipleFaces(image, ref count, out SDK.TFacePosition[] faces, 24 * 16));
        for (int i = 0; i < count; i++)
            Console.WriteLine("face " + i + ": xc=" + faces[i].xc + " yc=" + faces[i].yc + " w=" + faces[i].w + " angle=" + faces[i].angle);
    }
}
