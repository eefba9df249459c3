/*
 * Owns one native CAutoTrackingLib object through a raw pointer and exposes its operations to
 * managed code as pass-through methods. The constructor allocates and constructs the native
 * object. Dispose destructs and frees it, then nulls the pointer, so every later call sees null.
 * Nearly every method reads the pointer once, returns -8 without entering native code when it is
 * null, and otherwise forwards its arguments unchanged and returns the native result. The
 * activation and version queries also work without a live object: they build a temporary one, call
 * through it and destroy it before returning.
 */
using System;

public class CAutoTrackingLib_Wrapper : IDisposable
{
    /// <summary>
    /// Null if construction produced no object, and again after teardown. Every method checks it
    /// before use, and each release path resets it to null, so releasing a second time does
    /// nothing.
    /// </summary>
    private unsafe CAutoTrackingLib* m_pCAutoTrackingLib;

    public unsafe CAutoTrackingLib_Wrapper()
    {
        // Raw storage is allocated first and constructed into separately, so a failure during
        // construction can be detected and the storage handed back.
        CAutoTrackingLib* ptr = (CAutoTrackingLib*)Module1.@new(4u);
        // flag turns true only after Construct returns. If Construct throws, the finally block
        // still sees false and deletes the raw allocation, and the exception then leaves the
        // constructor.
        bool flag = false;
        CAutoTrackingLib* ptr2;
        try
        {
            // If allocation yields null, Construct is skipped and the field ends up null. Every
            // status method then returns -8, and Clear does nothing.
            ptr2 = ptr != null ? Module1.Construct(ptr) : null;
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                Module1.delete(ptr);
            }
        }

        // The field is assigned only after the try block has finished, so it never holds a partly
        // constructed object.
        m_pCAutoTrackingLib = ptr2;
    }

    /// <summary>
    /// Destruct runs before delete because the object must be torn down while its memory is still
    /// valid. Nulling the field afterwards makes repeated calls harmless.
    /// </summary>
    private unsafe void ReleaseNative()
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        if (ptr != null)
        {
            Module1.Destruct(ptr);
            Module1.delete(ptr);
        }

        m_pCAutoTrackingLib = null;
    }

    /// <summary>
    /// Performs the same teardown as ReleaseNative. Dispose(false) takes this path.
    /// </summary>
    private unsafe void FinalizeNative()
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        if (ptr != null)
        {
            Module1.Destruct(ptr);
            Module1.delete(ptr);
        }

        m_pCAutoTrackingLib = null;
    }

    /// <summary>
    /// IpAddress is neither converted nor checked here; the pointer goes straight to the native
    /// call.
    /// </summary>
    public unsafe int Init(sbyte* IpAddress)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.Init(ptr, IpAddress) : -8;
    }

    /// <summary>
    /// This overload forwards four extra short values along with the address. Each of them also has
    /// its own single-value setter further down.
    /// </summary>
    public unsafe int Init(sbyte* IpAddress, short MaxZoomRatio, short CameraPosHeight, short TargetDistance, short TargetAngle)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.Init(ptr, IpAddress, MaxZoomRatio, CameraPosHeight, TargetDistance, TargetAngle) : -8;
    }

    /// <summary>
    /// Clear has no status to return, so on a null pointer it silently does nothing instead of
    /// reporting -8.
    /// </summary>
    public unsafe void Clear()
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        if (ptr != null)
        {
            Module1.Clear(ptr);
        }
    }

    /// <summary>
    /// This and the following setters share one shape: read the pointer once into a local, return
    /// -8 if it is null, and otherwise pass the arguments through unchanged and return the native
    /// status.
    /// </summary>
    public unsafe int SetCameraMaxZoomRatio(short MaxZoomRatio)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetCameraMaxZoomRatio(ptr, MaxZoomRatio) : -8;
    }

    public unsafe int SetCameraPosHeight(short CameraPosHeight)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetCameraPosHeight(ptr, CameraPosHeight) : -8;
    }

    public unsafe int SetTargetDistance(short TargetDistance)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetTargetDistance(ptr, TargetDistance) : -8;
    }

    public unsafe int SetTargetAngle(short TargetAngle)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetTargetAngle(ptr, TargetAngle) : -8;
    }

    /// <summary>
    /// On entry *pLength is the capacity of pData; on return it holds the JPEG length. The four
    /// rectangles are pattern, tracking, face and upper body, in that order.
    /// </summary>
    public unsafe int GetJpegImageData(sbyte* pData, uint* pLength, ushort* pWidth, ushort* pHeight, int* Area1_X, int* Area1_Y, int* Area1_Width, int* Area1_Height, int* Area2_X, int* Area2_Y, int* Area2_Width, int* Area2_Height, int* Area3_X, int* Area3_Y, int* Area3_Width, int* Area3_Height, int* Area4_X, int* Area4_Y, int* Area4_Width, int* Area4_Height)
    {
        // None of the twenty pointers is checked for null here. When the native pointer is null,
        // -8 comes back and nothing is written through any of them.
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.GetJpegImageData(ptr, pData, pLength, pWidth, pHeight, Area1_X, Area1_Y, Area1_Width, Area1_Height, Area2_X, Area2_Y, Area2_Width, Area2_Height, Area3_X, Area3_Y, Area3_Width, Area3_Height, Area4_X, Area4_Y, Area4_Width, Area4_Height) : -8;
    }

    /// <summary>
    /// The preset number is an sbyte, so only values from -128 to 127 can be passed.
    /// </summary>
    public unsafe int CamCmdLoadPreset(sbyte PresetNumber)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.CamCmdLoadPreset(ptr, PresetNumber) : -8;
    }

    public unsafe int CamCmdSavePreset(sbyte PresetNumber)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.CamCmdSavePreset(ptr, PresetNumber) : -8;
    }

    public unsafe int CamCmdReset()
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.CamCmdReset(ptr) : -8;
    }

    public unsafe int CamCmdStop()
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.CamCmdStop(ptr) : -8;
    }

    /// <summary>
    /// Sets both axes in one native call; the next two methods set one axis each.
    /// </summary>
    public unsafe int CamCmdSetPanTiltSpeed(double PanSpeed, double TiltSpeed)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.CamCmdSetPanTiltSpeed(ptr, PanSpeed, TiltSpeed) : -8;
    }

    public unsafe int CamCmdSetPanSpeed(double PanSpeed)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.CamCmdSetPanSpeed(ptr, PanSpeed) : -8;
    }

    public unsafe int CamCmdSetTiltSpeed(double TiltSpeed)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.CamCmdSetTiltSpeed(ptr, TiltSpeed) : -8;
    }

    public unsafe int CamCmdSetZoomSpeed(double ZoomSpeed)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.CamCmdSetZoomSpeed(ptr, ZoomSpeed) : -8;
    }

    public unsafe int CamCmdSetZoomPos(double ZoomPos)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.CamCmdSetZoomPos(ptr, ZoomPos) : -8;
    }

    /// <summary>
    /// The value arrives only through the pointer and only when the native call runs. On -8,
    /// *pZoomPos keeps whatever it held before, so check the return value before reading it.
    /// </summary>
    public unsafe int CamCmdGetZoomPos(double* pZoomPos)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.CamCmdGetZoomPos(ptr, pZoomPos) : -8;
    }

    public unsafe int SetAngleType(sbyte AngleType)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetAngleType(ptr, AngleType) : -8;
    }

    public unsafe int GetAngleType(sbyte* pAngleType)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.GetAngleType(ptr, pAngleType) : -8;
    }

    public unsafe int SetAngleTypeZoomPos(double UpperBodyZoomPos, double FullBodyZoomPos, double FullZoomPos)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetAngleTypeZoomPos(ptr, UpperBodyZoomPos, FullBodyZoomPos, FullZoomPos) : -8;
    }

    public unsafe int GetAngleTypeZoomPos(double* pUpperBodyZoomPos, double* pFullBodyZoomPos, double* pFullZoomPos)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.GetAngleTypeZoomPos(ptr, pUpperBodyZoomPos, pFullBodyZoomPos, pFullZoomPos) : -8;
    }

    public unsafe int SetTrackingTargetPos(ushort PosX, ushort PosY)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetTrackingTargetPos(ptr, PosX, PosY) : -8;
    }

    public unsafe int SetTrackingAction(sbyte Action)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetTrackingAction(ptr, Action) : -8;
    }

    public unsafe int SetDetectMode(sbyte Mode)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetDetectMode(ptr, Mode) : -8;
    }

    public unsafe int SetControlCenterPos(ushort PosX, ushort PosY)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetControlCenterPos(ptr, PosX, PosY) : -8;
    }

    public unsafe int GetControlCenterPos(ushort* pPosX, ushort* pPosY)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.GetControlCenterPos(ptr, pPosX, pPosY) : -8;
    }

    public unsafe int GetControlCenterPosArea(int* Area_X, int* Area_Y, int* Area_Width, int* Area_Height)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.GetControlCenterPosArea(ptr, Area_X, Area_Y, Area_Width, Area_Height) : -8;
    }

    /// <summary>
    /// The two overloads reach separate native overloads. This one also forwards WaitTime, while
    /// the single-argument one passes only ActionMode.
    /// </summary>
    public unsafe int SetTargetLostAction(sbyte ActionMode, ushort WaitTime)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetTargetLostAction(ptr, ActionMode, WaitTime) : -8;
    }

    public unsafe int SetTargetLostAction(sbyte ActionMode)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetTargetLostAction(ptr, ActionMode) : -8;
    }

    public unsafe int SetAutoTrackingStartMode(sbyte Mode)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetAutoTrackingStartMode(ptr, Mode) : -8;
    }

    public unsafe int SetObjectDetectionMode(sbyte FaceDetectionMode, sbyte UpperBodyDetectionMode)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetObjectDetectionMode(ptr, FaceDetectionMode, UpperBodyDetectionMode) : -8;
    }

    public unsafe int GetTrackingState(int* pState)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.GetTrackingState(ptr, pState) : -8;
    }

    public unsafe int SetSensitivity(sbyte Value)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetSensitivity(ptr, Value) : -8;
    }

    public unsafe int GetSensitivity(sbyte* pValue)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.GetSensitivity(ptr, pValue) : -8;
    }

    /// <summary>
    /// The rectangle travels as four separate ints, with no bounds or sign check on this side.
    /// </summary>
    public unsafe int SetTrackingMaskArea(int Area_X, int Area_Y, int Area_Width, int Area_Height)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetTrackingMaskArea(ptr, Area_X, Area_Y, Area_Width, Area_Height) : -8;
    }

    public unsafe int GetTrackingMaskArea(int* pArea_X, int* pArea_Y, int* pArea_Width, int* pArea_Height)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.GetTrackingMaskArea(ptr, pArea_X, pArea_Y, pArea_Width, pArea_Height) : -8;
    }

    /// <summary>
    /// Two rectangles are passed, each as X, Y, Width, Height in that order.
    /// </summary>
    public unsafe int SetAutoDetectMaskArea(int Area1_X, int Area1_Y, int Area1_Width, int Area1_Height, int Area2_X, int Area2_Y, int Area2_Width, int Area2_Height)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetAutoDetectMaskArea(ptr, Area1_X, Area1_Y, Area1_Width, Area1_Height, Area2_X, Area2_Y, Area2_Width, Area2_Height) : -8;
    }

    public unsafe int SetTemplateMatchingPriority(int value)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetTemplateMatchingPriority(ptr, value) : -8;
    }

    public unsafe int GetTemplateMatchingPriority(int* pValue)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.GetTemplateMatchingPriority(ptr, pValue) : -8;
    }

    /// <summary>
    /// As with Init, the path pointer is passed through without conversion.
    /// </summary>
    public unsafe int SetSceneFile(sbyte* pFilePath)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetSceneFile(ptr, pFilePath) : -8;
    }

    public unsafe int SetTrackingCentering(ushort PosX, ushort PosY)
    {
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        return ptr != null ? Module1.SetTrackingCentering(ptr, PosX, PosY) : -8;
    }

    /// <summary>
    /// Works whether or not the wrapper holds a live object. With none, because it was never
    /// created or has been disposed, it builds a temporary native object, calls Module1.ec on it
    /// and then destroys it. With one, it calls through the existing object and leaves that object
    /// in place.
    /// </summary>
    public unsafe int GetActivationStatus(byte* pStatus, byte* pLicenseCount)
    {
        CAutoTrackingLib* ptr3;
        int num;
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        if (ptr == null)
        {
            // Uses the same allocate-then-construct pattern as the constructor, with the flag
            // making sure the raw memory is deleted if Construct throws.
            ptr = (CAutoTrackingLib*)Module1.@new(4u);
            bool flag = false;
            CAutoTrackingLib* ptr2;
            try
            {
                ptr2 = ptr != null ? Module1.Construct(ptr) : null;
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    Module1.delete(ptr);
                }
            }

            ptr3 = ptr2;
            // A null here means allocation returned null, and -8 is reported as elsewhere.
            if (ptr3 == null)
            {
                return -8;
            }

            // The result is stored before teardown so the temporary object can be destroyed and
            // the status still returned.
            num = Module1.ec(ptr3, pStatus, pLicenseCount);
            Module1.Destruct(ptr3);
            Module1.delete(ptr3);
        }
        else
        {
            ptr3 = ptr;
            num = Module1.ec(ptr3, pStatus, pLicenseCount);
        }

        return num;
    }

    /// <summary>
    /// Same temporary-object logic as the two-pointer overload, but only pStatus is forwarded.
    /// </summary>
    public unsafe int GetActivationStatus(byte* pStatus)
    {
        CAutoTrackingLib* ptr3;
        int num;
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        if (ptr == null)
        {
            ptr = (CAutoTrackingLib*)Module1.@new(4u);
            bool flag = false;
            CAutoTrackingLib* ptr2;
            try
            {
                ptr2 = ptr != null ? Module1.Construct(ptr) : null;
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    Module1.delete(ptr);
                }
            }

            ptr3 = ptr2;
            if (ptr3 == null)
            {
                return -8;
            }

            num = Module1.ec(ptr3, pStatus);
            Module1.Destruct(ptr3);
            Module1.delete(ptr3);
        }
        else
        {
            ptr3 = ptr;
            num = Module1.ec(ptr3, pStatus);
        }

        return num;
    }

    /// <summary>
    /// Takes the same temporary-object path, so the version can be read both before and after the
    /// wrapper's own object exists.
    /// </summary>
    public unsafe int GetLibraryVersion(byte* pMajorVersion, byte* pMinorVersion, byte* pBuildNumber)
    {
        CAutoTrackingLib* ptr3;
        int num;
        CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
        if (ptr == null)
        {
            ptr = (CAutoTrackingLib*)Module1.@new(4u);
            bool flag = false;
            CAutoTrackingLib* ptr2;
            try
            {
                ptr2 = ptr != null ? Module1.Construct(ptr) : null;
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    Module1.delete(ptr);
                }
            }

            ptr3 = ptr2;
            if (ptr3 == null)
            {
                return -8;
            }

            num = Module1.GetLibraryVersion(ptr3, pMajorVersion, pMinorVersion, pBuildNumber);
            Module1.Destruct(ptr3);
            Module1.delete(ptr3);
        }
        else
        {
            ptr3 = ptr;
            num = Module1.GetLibraryVersion(ptr3, pMajorVersion, pMinorVersion, pBuildNumber);
        }

        return num;
    }

    /// <summary>
    /// When disposing is true the call came from Dispose(), and the native object is destroyed
    /// inline and the field nulled. When it is false, FinalizeNative performs the same teardown.
    /// Either way, every forwarding method returns -8 afterwards.
    /// </summary>
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual unsafe void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            CAutoTrackingLib* ptr = m_pCAutoTrackingLib;
            if (ptr != null)
            {
                Module1.Destruct(ptr);
                Module1.delete(ptr);
            }

            m_pCAutoTrackingLib = null;
            return;
        }

        FinalizeNative();
    }

    /// <summary>
    /// Tears down the native object, then GC.SuppressFinalize tells the runtime not to finalize
    /// this instance. A second call finds the pointer null and does nothing.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
