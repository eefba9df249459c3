// STAND-IN for the native auto-tracking library and the PTZ camera it drives (a device that is not
// rebuilt here). It only lets TrackingControl run: every entry the wrapper calls keeps what it was
// told and answers from that. The camera is a blank 640x360 frame. The licence query always refuses
// (status 252, trial not started, licence count 0) and nothing can change that.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

[assembly: InternalsVisibleTo("TrackingControl.Tests")]

/// <summary>The 4-byte native object: a handle to the stand-in's state of one instance.</summary>
internal struct CAutoTrackingLib
{
    public int Handle;
}

/// <summary>State of one library instance and its camera.</summary>
internal class TrackingDevice
{
    public const int FrameWidth = 640;
    public const int FrameHeight = 360;

    public bool Connected;
    public string Address;
    public short MaxZoomRatio, CameraPosHeight, TargetDistance, TargetAngle;
    public double PanSpeed, TiltSpeed, ZoomSpeed, ZoomPos;
    public double[] Presets = new double[3];
    public sbyte AngleType;
    public double UpperBodyZoomPos, FullBodyZoomPos, FullZoomPos;
    public int TargetX, TargetY;
    public ushort CenterX = FrameWidth / 2, CenterY = FrameHeight / 2;
    public bool TrackingAction, DetectAuto, AutoStart, FaceDetection, UpperBodyDetection;
    public sbyte LostAction, Sensitivity;
    public ushort LostWaitTime;
    public int[] MaskArea = new int[4];
    public int[] AutoDetectMaskArea = new int[8];
    public int TemplateMatchingPriority;
    public string SceneFile;
}

/// <summary>The library's native entry points, under the names the wrapper calls.</summary>
internal static unsafe class Module1
{
    private const int E_NOERROR = 0, E_INVALID_ARG = -3, E_INSUFFICIENT_BUFFER = -4, E_NO_CAMERA_CONNECTION = -5;
    private const byte ACTIVATE_TRIAL_NOT_STARTED = 252;

    private static readonly ConcurrentDictionary<int, TrackingDevice> devices = new ConcurrentDictionary<int, TrackingDevice>();
    private static int lastHandle;
    private static byte[] blankJpeg;

    internal static TrackingDevice Device(CAutoTrackingLib* p)
    {
        return devices[p->Handle];
    }

    // true (and -5 for the caller) while the camera is not connected
    private static bool Off(CAutoTrackingLib* p, out TrackingDevice d)
    {
        d = Device(p);
        return !d.Connected;
    }

    private static bool InFrame(int x, int y)
    {
        return x >= 0 && x < TrackingDevice.FrameWidth && y >= 0 && y < TrackingDevice.FrameHeight;
    }

    private static bool Unit(double v)
    {
        return v >= 0.0 && v <= 1.0;
    }

    private static string Text(sbyte* s)
    {
        return s == null ? null : new string(s);
    }

    internal static void* @new(uint size) { return (void*)Marshal.AllocHGlobal((int)size); }

    internal static void delete(void* p) { Marshal.FreeHGlobal((IntPtr)p); }

    internal static CAutoTrackingLib* Construct(CAutoTrackingLib* p)
    {
        p->Handle = Interlocked.Increment(ref lastHandle);
        devices[p->Handle] = new TrackingDevice();
        return p;
    }

    internal static void Destruct(CAutoTrackingLib* p)
    {
        TrackingDevice d;
        devices.TryRemove(p->Handle, out d);
    }

    internal static int Init(CAutoTrackingLib* p, sbyte* IpAddress)
    {
        string address = Text(IpAddress);
        if (string.IsNullOrEmpty(address))
            return E_INVALID_ARG;
        TrackingDevice d = Device(p);
        d.Address = address;
        d.Connected = true;
        return E_NOERROR;
    }

    internal static int Init(CAutoTrackingLib* p, sbyte* IpAddress, short MaxZoomRatio, short CameraPosHeight, short TargetDistance, short TargetAngle)
    {
        int err = Init(p, IpAddress);
        if (err == E_NOERROR)
        {
            SetCameraMaxZoomRatio(p, MaxZoomRatio);
            SetCameraPosHeight(p, CameraPosHeight);
            SetTargetDistance(p, TargetDistance);
            SetTargetAngle(p, TargetAngle);
        }
        return err;
    }

    internal static void Clear(CAutoTrackingLib* p) { Device(p).Connected = false; }

    internal static int SetCameraMaxZoomRatio(CAutoTrackingLib* p, short v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.MaxZoomRatio = v; return E_NOERROR; }

    internal static int SetCameraPosHeight(CAutoTrackingLib* p, short v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.CameraPosHeight = v; return E_NOERROR; }

    internal static int SetTargetDistance(CAutoTrackingLib* p, short v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.TargetDistance = v; return E_NOERROR; }

    internal static int SetTargetAngle(CAutoTrackingLib* p, short v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.TargetAngle = v; return E_NOERROR; }

    /// <summary>The blank frame; the tracking rectangle is the tracking target.</summary>
    internal static int GetJpegImageData(CAutoTrackingLib* p, sbyte* data, uint* length, ushort* width, ushort* height, int* x1, int* y1, int* w1, int* h1, int* x2, int* y2, int* w2, int* h2, int* x3, int* y3, int* w3, int* h3, int* x4, int* y4, int* w4, int* h4)
    {
        TrackingDevice d;
        if (Off(p, out d))
            return E_NO_CAMERA_CONNECTION;
        byte[] jpeg = BlankJpeg();
        if (*length < (uint)jpeg.Length)
            return E_INSUFFICIENT_BUFFER;
        Marshal.Copy(jpeg, 0, (IntPtr)data, jpeg.Length);
        *length = (uint)jpeg.Length;
        *width = TrackingDevice.FrameWidth;
        *height = TrackingDevice.FrameHeight;
        *x1 = *y1 = *w1 = *h1 = 0;
        *x2 = d.TargetX;
        *y2 = d.TargetY;
        *w2 = *h2 = 0;
        *x3 = *y3 = *w3 = *h3 = 0;
        *x4 = *y4 = *w4 = *h4 = 0;
        return E_NOERROR;
    }

    internal static int CamCmdLoadPreset(CAutoTrackingLib* p, sbyte n)
    {
        TrackingDevice d;
        if (Off(p, out d)) return E_NO_CAMERA_CONNECTION;
        if (n < 0 || n >= d.Presets.Length) return E_INVALID_ARG;
        d.ZoomPos = d.Presets[n];
        return E_NOERROR;
    }

    internal static int CamCmdSavePreset(CAutoTrackingLib* p, sbyte n)
    {
        TrackingDevice d;
        if (Off(p, out d)) return E_NO_CAMERA_CONNECTION;
        if (n < 0 || n >= d.Presets.Length) return E_INVALID_ARG;
        d.Presets[n] = d.ZoomPos;
        return E_NOERROR;
    }

    internal static int CamCmdReset(CAutoTrackingLib* p) { TrackingDevice d; return Off(p, out d) ? E_NO_CAMERA_CONNECTION : E_NOERROR; }

    internal static int CamCmdStop(CAutoTrackingLib* p) { TrackingDevice d; return Off(p, out d) ? E_NO_CAMERA_CONNECTION : E_NOERROR; }

    internal static int CamCmdSetPanTiltSpeed(CAutoTrackingLib* p, double pan, double tilt)
    {
        TrackingDevice d;
        if (Off(p, out d)) return E_NO_CAMERA_CONNECTION;
        if (!Unit(pan) || !Unit(tilt)) return E_INVALID_ARG;
        d.PanSpeed = pan;
        d.TiltSpeed = tilt;
        return E_NOERROR;
    }

    internal static int CamCmdSetPanSpeed(CAutoTrackingLib* p, double v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; if (!Unit(v)) return E_INVALID_ARG; d.PanSpeed = v; return E_NOERROR; }

    internal static int CamCmdSetTiltSpeed(CAutoTrackingLib* p, double v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; if (!Unit(v)) return E_INVALID_ARG; d.TiltSpeed = v; return E_NOERROR; }

    internal static int CamCmdSetZoomSpeed(CAutoTrackingLib* p, double v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; if (!Unit(v)) return E_INVALID_ARG; d.ZoomSpeed = v; return E_NOERROR; }

    internal static int CamCmdSetZoomPos(CAutoTrackingLib* p, double v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; if (!Unit(v)) return E_INVALID_ARG; d.ZoomPos = v; return E_NOERROR; }

    internal static int CamCmdGetZoomPos(CAutoTrackingLib* p, double* v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; *v = d.ZoomPos; return E_NOERROR; }

    internal static int SetAngleType(CAutoTrackingLib* p, sbyte v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; if (v < 0 || v > 3) return E_INVALID_ARG; d.AngleType = v; return E_NOERROR; }

    internal static int GetAngleType(CAutoTrackingLib* p, sbyte* v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; *v = d.AngleType; return E_NOERROR; }

    internal static int SetAngleTypeZoomPos(CAutoTrackingLib* p, double upper, double fullBody, double full)
    {
        TrackingDevice d;
        if (Off(p, out d)) return E_NO_CAMERA_CONNECTION;
        d.UpperBodyZoomPos = upper;
        d.FullBodyZoomPos = fullBody;
        d.FullZoomPos = full;
        return E_NOERROR;
    }

    internal static int GetAngleTypeZoomPos(CAutoTrackingLib* p, double* upper, double* fullBody, double* full)
    {
        TrackingDevice d;
        if (Off(p, out d)) return E_NO_CAMERA_CONNECTION;
        *upper = d.UpperBodyZoomPos;
        *fullBody = d.FullBodyZoomPos;
        *full = d.FullZoomPos;
        return E_NOERROR;
    }

    internal static int SetTrackingTargetPos(CAutoTrackingLib* p, ushort x, ushort y)
    {
        TrackingDevice d;
        if (Off(p, out d)) return E_NO_CAMERA_CONNECTION;
        if (!InFrame(x, y)) return E_INVALID_ARG;
        d.TargetX = x;
        d.TargetY = y;
        return E_NOERROR;
    }

    internal static int SetTrackingAction(CAutoTrackingLib* p, sbyte v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.TrackingAction = v != 0; return E_NOERROR; }

    internal static int SetDetectMode(CAutoTrackingLib* p, sbyte v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.DetectAuto = v != 0; return E_NOERROR; }

    internal static int SetControlCenterPos(CAutoTrackingLib* p, ushort x, ushort y)
    {
        TrackingDevice d;
        if (Off(p, out d)) return E_NO_CAMERA_CONNECTION;
        if (!InFrame(x, y)) return E_INVALID_ARG;
        d.CenterX = x;
        d.CenterY = y;
        return E_NOERROR;
    }

    internal static int GetControlCenterPos(CAutoTrackingLib* p, ushort* x, ushort* y) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; *x = d.CenterX; *y = d.CenterY; return E_NOERROR; }

    internal static int GetControlCenterPosArea(CAutoTrackingLib* p, int* x, int* y, int* w, int* h)
    {
        TrackingDevice d;
        if (Off(p, out d)) return E_NO_CAMERA_CONNECTION;
        *x = 0;
        *y = 0;
        *w = TrackingDevice.FrameWidth;
        *h = TrackingDevice.FrameHeight;
        return E_NOERROR;
    }

    internal static int SetTargetLostAction(CAutoTrackingLib* p, sbyte mode, ushort wait) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.LostAction = mode; d.LostWaitTime = wait; return E_NOERROR; }

    internal static int SetTargetLostAction(CAutoTrackingLib* p, sbyte mode) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.LostAction = mode; return E_NOERROR; }

    internal static int SetAutoTrackingStartMode(CAutoTrackingLib* p, sbyte v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.AutoStart = v != 0; return E_NOERROR; }

    internal static int SetObjectDetectionMode(CAutoTrackingLib* p, sbyte face, sbyte upperBody) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.FaceDetection = face != 0; d.UpperBodyDetection = upperBody != 0; return E_NOERROR; }

    /// <summary>Bit 1 connected, bit 32 tracking action on, bit 64 detect mode auto.</summary>
    internal static int GetTrackingState(CAutoTrackingLib* p, int* state)
    {
        TrackingDevice d;
        if (Off(p, out d)) return E_NO_CAMERA_CONNECTION;
        *state = 1 | (d.TrackingAction ? 32 : 0) | (d.DetectAuto ? 64 : 0);
        return E_NOERROR;
    }

    internal static int SetSensitivity(CAutoTrackingLib* p, sbyte v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.Sensitivity = v; return E_NOERROR; }

    internal static int GetSensitivity(CAutoTrackingLib* p, sbyte* v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; *v = d.Sensitivity; return E_NOERROR; }

    internal static int SetTrackingMaskArea(CAutoTrackingLib* p, int x, int y, int w, int h)
    {
        TrackingDevice d;
        if (Off(p, out d)) return E_NO_CAMERA_CONNECTION;
        d.MaskArea = new int[] { x, y, w, h };
        return E_NOERROR;
    }

    internal static int GetTrackingMaskArea(CAutoTrackingLib* p, int* x, int* y, int* w, int* h)
    {
        TrackingDevice d;
        if (Off(p, out d)) return E_NO_CAMERA_CONNECTION;
        *x = d.MaskArea[0];
        *y = d.MaskArea[1];
        *w = d.MaskArea[2];
        *h = d.MaskArea[3];
        return E_NOERROR;
    }

    internal static int SetAutoDetectMaskArea(CAutoTrackingLib* p, int x1, int y1, int w1, int h1, int x2, int y2, int w2, int h2)
    {
        TrackingDevice d;
        if (Off(p, out d)) return E_NO_CAMERA_CONNECTION;
        d.AutoDetectMaskArea = new int[] { x1, y1, w1, h1, x2, y2, w2, h2 };
        return E_NOERROR;
    }

    internal static int SetTemplateMatchingPriority(CAutoTrackingLib* p, int v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.TemplateMatchingPriority = v; return E_NOERROR; }

    internal static int GetTemplateMatchingPriority(CAutoTrackingLib* p, int* v) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; *v = d.TemplateMatchingPriority; return E_NOERROR; }

    internal static int SetSceneFile(CAutoTrackingLib* p, sbyte* path) { TrackingDevice d; if (Off(p, out d)) return E_NO_CAMERA_CONNECTION; d.SceneFile = Text(path); return E_NOERROR; }

    internal static int SetTrackingCentering(CAutoTrackingLib* p, ushort x, ushort y) { return SetControlCenterPos(p, x, y); }

    /// <summary>GetActivationStatus: the licence. This stand-in always refuses.</summary>
    internal static int ec(CAutoTrackingLib* p, byte* status, byte* licenseCount)
    {
        *licenseCount = 0;
        return ec(p, status);
    }

    internal static int ec(CAutoTrackingLib* p, byte* status)
    {
        *status = ACTIVATE_TRIAL_NOT_STARTED;
        return E_NOERROR;
    }

    /// <summary>The stand-in's own version, 1.0.0.</summary>
    internal static int GetLibraryVersion(CAutoTrackingLib* p, byte* major, byte* minor, byte* build)
    {
        *major = 1;
        *minor = 0;
        *build = 0;
        return E_NOERROR;
    }

    private static byte[] BlankJpeg()
    {
        if (blankJpeg == null)
        {
            using (Bitmap frame = new Bitmap(TrackingDevice.FrameWidth, TrackingDevice.FrameHeight))
            using (Graphics g = Graphics.FromImage(frame))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.Gray);
                frame.Save(ms, ImageFormat.Jpeg);
                blankJpeg = ms.ToArray();
            }
        }
        return blankJpeg;
    }
}
