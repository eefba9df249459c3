/*
 * Wraps one tracking camera behind a native tracking library wrapper and holds its settings, its
 * last status snapshot, and its latest JPEG frame with four overlay rectangles. InitCamera turns
 * the IP address into a narrow null-terminated string and connects through the library. On success
 * it pushes every setting with updateTrackingLibSetting. After that, UpdateCameraSetting,
 * UpdateCameraStatus and UpdateCameraImageData keep the public fields in step with the library.
 * IsInitialized moves from NOT_INITIALIZED through INITIALIZING to INITIALIZED, and
 * finalizeTrackingLib tears the library down and leaves TrackingLib null.
 */
using System;
using System.Management;
using System.Text;
using System.Linq;

namespace TrackingControl
{
  public class Camera
  {
    /// <summary>
    /// Capacity of ImageBuffer in bytes; it is also the length handed to the library as the room
    /// available for each JPEG frame.
    /// </summary>
    private const uint MAX_IMAGE_BUF_SIZE = 512000;

    public ushort ID;
    public CameraSetting Setting;
    public CameraStatus Status;
    public CAutoTrackingLib_Wrapper TrackingLib;
    /// <summary>
    /// Holds CommonValue.NOT_INITIALIZED, INITIALIZING or INITIALIZED. UpdateCameraSetting,
    /// UpdateCameraStatus, GetConnected and GetZoom only talk to the library while it equals
    /// INITIALIZED.
    /// </summary>
    public ushort IsInitialized;
    /// <summary>
    /// The buffer is reused for every frame, and only its first ImageBufferLength bytes belong to
    /// the latest JPEG.
    /// </summary>
    public byte[] ImageBuffer;
    public uint ImageBufferLength;
    /// <summary>
    /// Stays at ushort.MaxValue until the first successful frame read, so before then the
    /// coordinate checks in SetTrackingTargetPos and SetControlCenterPos reject only 65535.
    /// </summary>
    public ushort ImageWidth;
    public ushort ImageHeight;
    /// <summary>
    /// Last raw zoom position read by GetZoom, before its scaling by 100.
    /// </summary>
    public double Zoom;
    /// <summary>
    /// These four rectangles are filled by each successful UpdateCameraImageData call and formatted
    /// by GetPattern, GetTrackingArea, GetFaceArea and GetUpperBodyArea.
    /// </summary>
    public SQUAREDATA PatternArea;
    public SQUAREDATA TrackingArea;
    public SQUAREDATA FaceDetectionArea;
    public SQUAREDATA UpperBodyDetectionArea;
    /// <summary>
    /// Kept so the previous WMI ping object can be disposed before the next PingCheck creates a new
    /// one.
    /// </summary>
    private ManagementObject pingChecker;

    /// <summary>
    /// Builds a camera with a fresh wrapper that is not yet connected; InitCamera must run before
    /// status, zoom or setting pushes reach the library.
    /// </summary>
    public Camera(ushort id)
    {
      this.ID = id;
      this.Setting = new CameraSetting(id);
      this.TrackingLib = new CAutoTrackingLib_Wrapper();
      this.Status = new CameraStatus();
      this.ImageBuffer = new byte[MAX_IMAGE_BUF_SIZE];
      this.ImageBufferLength = 0;
      this.ImageWidth = ushort.MaxValue;
      this.ImageHeight = ushort.MaxValue;
      this.Zoom = 0.0;
      this.PatternArea = new SQUAREDATA();
      this.TrackingArea = new SQUAREDATA();
      this.FaceDetectionArea = new SQUAREDATA();
      this.UpperBodyDetectionArea = new SQUAREDATA();
      this.IsInitialized = CommonValue.NOT_INITIALIZED;
    }

    /// <summary>
    /// Pings Setting.IpAddress through the WMI Win32_PingStatus class and returns true only when
    /// StatusCode is 0, meaning a reply came back. An empty address, a failed query or any other
    /// exception is logged, returns false and drops IsInitialized to NOT_INITIALIZED. A plain
    /// non-zero status returns false without touching IsInitialized.
    /// </summary>
    public bool PingCheck()
    {
      try
      {
        // An empty address is sent into the catch block below so it gets the same logging and
        // state reset as a failed query.
        if (this.Setting.IpAddress == "")
          throw new NullReferenceException();
        if (this.pingChecker != null)
          this.pingChecker.Dispose();
        this.pingChecker = new ManagementObject(string.Format("Win32_PingStatus.address='{0}'", this.Setting.IpAddress));
        // The property value is unboxed as uint, which needs that exact boxed type; a null value
        // throws and lands in the catch.
        return (uint)this.pingChecker.Properties["StatusCode"].Value == 0U;
      }
      catch (Exception ex)
      {
        CommonValue.Logger.Error(ex.Message);
        this.IsInitialized = CommonValue.NOT_INITIALIZED;
        return false;
      }
    }

    /// <summary>
    /// Connects the library to the camera and, on success, pushes all settings before marking
    /// INITIALIZED. It works only while TrackingLib is non-null; after DeleteCamera it just sets
    /// NOT_INITIALIZED. On a non-zero code the wrapper is finalized and replaced by a fresh one, so
    /// a later call can retry, and IsInitialized ends as NOT_INITIALIZED.
    /// </summary>
    public unsafe void InitCamera()
    {
      this.IsInitialized = CommonValue.INITIALIZING;
      if (this.TrackingLib == null)
      {
        this.IsInitialized = CommonValue.NOT_INITIALIZED;
      }
      else
      {
        CommonValue.Logger.Info("Camera ID:" + this.ID.ToString() + " Initializing...");
        Fleck.FleckLog.Info("Camera ID:" + this.ID.ToString() + " Initializing...");
        int err;
        try
        {
          // Encoding.Unicode yields UTF-16 little-endian, so each ASCII character becomes its byte
          // followed by a zero byte, and the loop drops the zero bytes. Example: "ab" gives 61 00
          // 62 00, which becomes 61 62 and then a terminating 0. bytes.Length + 1 always leaves
          // room for that terminator.
          byte[] bytes = Encoding.Unicode.GetBytes(this.Setting.IpAddress);
          sbyte* ipaddress = stackalloc sbyte[bytes.Length + 1];
          int index = 0;
          for (int index1 = 0; index1 < bytes.Length; ++index1)
          {
            if (bytes[index1] != 0)
            {
              ipaddress[index] = (sbyte)bytes[index1];
              ++index;
            }
          }
          ipaddress[index] = 0;
          // Init receives a pointer into the stack buffer, which stays valid only until this
          // method returns.
          err = this.TrackingLib.Init(ipaddress);
        }
        catch (Exception ex)
        {
          CommonValue.Logger.Error(ex.Message);
          // E_NG (-99) is this class's own failure code, used when the call throws or when an
          // argument is rejected before reaching the library.
          err = CommonValue.E_NG;
        }
        // Any non-zero code, including E_NG from the catch, takes the failure path.
        if (err != 0)
        {
          CommonValue.Logger.Error("Init is Failed:" + err.ToString());
          Fleck.FleckLog.Info("Init is Failed:" + err.ToString());
          // finalizeTrackingLib sets TrackingLib to null, so a new wrapper must be assigned before
          // InitCamera can run again.
          this.finalizeTrackingLib();
          this.TrackingLib = new CAutoTrackingLib_Wrapper();
        }
        else
        {
          // Passing false skips the template matching priority, so that level reaches the library
          // only when a later UpdateCameraSetting changes it.
          this.updateTrackingLibSetting(false);
          // IsInitialized is still INITIALIZING here, so this call takes its not-initialized path
          // and stores a default status.
          this.UpdateCameraStatus();
          this.IsInitialized = CommonValue.INITIALIZED;
          CommonValue.Logger.Info("Camera ID:" + this.ID.ToString() + " Initialized!");
          Fleck.FleckLog.Info("Camera ID:" + this.ID.ToString() + " Initialized!");
        }
      }
    }

    /// <summary>
    /// Tears down the library and leaves TrackingLib null; a later InitCamera on this object then
    /// only sets NOT_INITIALIZED.
    /// </summary>
    public void DeleteCamera()
    {
      this.finalizeTrackingLib();
    }

    /// <summary>
    /// Returns NOT_UPDATED and keeps the current Setting when CheckValues matches update. Otherwise
    /// it stores update and returns REQUIRE_RESTART if the IP address differs, or UPDATED if it
    /// does not. New values reach the library only if already INITIALIZED; an IP change is stored
    /// but the connection is not redone here.
    /// </summary>
    public int UpdateCameraSetting(CameraSetting update)
    {
      int result;
      if (this.Setting.CheckValues(update))
      {
        result = CommonValue.NOT_UPDATED;
      }
      else
      {
        if (this.Setting.IpAddress != update.IpAddress)
          result = CommonValue.REQUIRE_RESTART;
        else
          result = CommonValue.UPDATED;
        // Compared before the assignment below, because afterwards both sides would read the same
        // object.
        bool changed = this.Setting.TemplateMatchingLevel != update.TemplateMatchingLevel;
        this.Setting = update;
        if (this.IsInitialized == CommonValue.INITIALIZED)
          this.updateTrackingLibSetting(changed);
      }
      return result;
    }

    /// <summary>
    /// Reads the state bit field and three position values from the library into a new CameraStatus
    /// and replaces Status with it. It returns UPDATED or NOT_UPDATED depending on whether
    /// CameraStatus.CheckValues found a difference. If the library's auto-detect bit disagrees with
    /// Setting.Detection, the setting is flipped to match and REQUIRE_SETTING_UPDATE is added. It
    /// returns NOT_UPDATED at once only when TrackingLib is null.
    /// </summary>
    public unsafe int UpdateCameraStatus()
    {
      if (this.TrackingLib == null)
        return CommonValue.NOT_UPDATED;
      CameraStatus cameraStatus = new CameraStatus();
      int state = 0;
      int err;
      int errAngleType;
      int errCenterPos;
      int errCenterArea;
      // When not initialized, the new status keeps its defaults and err becomes E_NG, so Status is
      // reset and the detection sync below is skipped.
      if (this.IsInitialized == CommonValue.INITIALIZED)
      {
        // All four queries run before any result is checked; the three secondary values are used
        // only when GetTrackingState itself succeeded.
        err = this.TrackingLib.GetTrackingState(&state);
        sbyte angle_type;
        errAngleType = this.TrackingLib.GetAngleType(&angle_type);
        ushort x;
        ushort y;
        errCenterPos = this.TrackingLib.GetControlCenterPos(&x, &y);
        int area_x;
        int area_y;
        int area_width;
        int area_height;
        errCenterArea = this.TrackingLib.GetControlCenterPosArea(&area_x, &area_y, &area_width, &area_height);
        if (err == 0)
        {
          // State bits: 1 connection, 2 detection, 8 lost, 32 tracking, and bit 16 inverted into
          // Angle. Example: state 35 (1+2+32) gives Connection, Detection and Tracking true, Lost
          // false and Angle true.
          cameraStatus.Connection = (state & 1) != 0;
          cameraStatus.Detection = (state & 2) != 0;
          cameraStatus.Tracking = (state & 32) != 0;
          cameraStatus.Lost = (state & 8) != 0;
          cameraStatus.Angle = (state & 16) == 0;
          // All three presets are reported as available whenever the state read succeeds.
          cameraStatus.Preset[0] = true;
          cameraStatus.Preset[1] = true;
          cameraStatus.Preset[2] = true;
          if (errAngleType == 0)
            cameraStatus.AngleType = (ushort)angle_type;
          else
            CommonValue.Logger.Error("GetAngleType is Failed:" + errAngleType.ToString());
          if (errCenterPos == 0)
          {
            cameraStatus.TargetPosition[0] = x;
            cameraStatus.TargetPosition[1] = y;
          }
          else
            CommonValue.Logger.Error("GetControlCenterPos is Failed:" + errCenterPos.ToString());
          if (errCenterArea == 0)
          {
            cameraStatus.TargetPositionSetArea.area_x = area_x;
            cameraStatus.TargetPositionSetArea.area_y = area_y;
            cameraStatus.TargetPositionSetArea.area_width = area_width;
            cameraStatus.TargetPositionSetArea.area_height = area_height;
          }
          else
            CommonValue.Logger.Error("GetControlCenterPosArea is Failed:" + errCenterArea.ToString());
        }
        else if (err != CommonValue.E_INSUFFICIENT_MEMORY)
          CommonValue.Logger.Error("GetTrackingState is Failed:" + err.ToString());
      }
      else
        err = CommonValue.E_NG;
      int result;
      // CheckValues does not compare TargetPositionSetArea, so a change only in that rectangle
      // returns NOT_UPDATED even though Status still takes the new value.
      if (this.Status.CheckValues(cameraStatus))
      {
        result = CommonValue.NOT_UPDATED;
      }
      else
      {
        result = CommonValue.UPDATED;
      }
      // Status is replaced even when a query failed, so a failed read leaves a disconnected
      // default status.
      this.Status = cameraStatus;
      if (err == 0 && this.IsInitialized == CommonValue.INITIALIZED)
      {
        // Bit 64 is the library's auto-detect flag. At most one branch below fires, since each
        // needs the opposite bit value, so the result gains REQUIRE_SETTING_UPDATE at most once.
        bool autoDetect = (state & 64) != 0;
        if (this.Setting.Detection == "auto" && !autoDetect)
        {
          this.Setting.Detection = "manual";
          result += CommonValue.REQUIRE_SETTING_UPDATE;
        }
        if (this.Setting.Detection == "manual" && autoDetect)
        {
          this.Setting.Detection = "auto";
          result += CommonValue.REQUIRE_SETTING_UPDATE;
        }
      }
      return result;
    }

    /// <summary>
    /// Pins ImageBuffer so the library can write a JPEG frame into it. On success it records the
    /// byte count, the frame size and the four overlay rectangles. On a non-zero code the earlier
    /// frame data and rectangles stay as they were, and the code is returned without logging.
    /// </summary>
    public unsafe int UpdateCameraImageData()
    {
      int err;
      // Goes in as the buffer capacity and comes back as the number of bytes written.
      uint imgLength = MAX_IMAGE_BUF_SIZE;
      fixed (byte* imgData = this.ImageBuffer)
      {
        ushort width;
        ushort height;
        int area_x1;
        int area_y1;
        int area_width1;
        int area_height1;
        int area_x2;
        int area_y2;
        int area_width2;
        int area_height2;
        int area_x3;
        int area_y3;
        int area_width3;
        int area_height3;
        int area_x4;
        int area_y4;
        int area_width4;
        int area_height4;
        // The four rectangle groups map in order to PatternArea, TrackingArea, FaceDetectionArea
        // and UpperBodyDetectionArea.
        err = this.TrackingLib.GetJpegImageData((sbyte*)imgData, &imgLength, &width, &height, &area_x1, &area_y1, &area_width1, &area_height1, &area_x2, &area_y2, &area_width2, &area_height2, &area_x3, &area_y3, &area_width3, &area_height3, &area_x4, &area_y4, &area_width4, &area_height4);
        if (err == 0)
        {
          this.ImageBufferLength = imgLength;
          this.ImageWidth = width;
          this.ImageHeight = height;
          this.PatternArea.area_x = area_x1;
          this.PatternArea.area_y = area_y1;
          this.PatternArea.area_width = area_width1;
          this.PatternArea.area_height = area_height1;
          this.TrackingArea.area_x = area_x2;
          this.TrackingArea.area_y = area_y2;
          this.TrackingArea.area_width = area_width2;
          this.TrackingArea.area_height = area_height2;
          this.FaceDetectionArea.area_x = area_x3;
          this.FaceDetectionArea.area_y = area_y3;
          this.FaceDetectionArea.area_width = area_width3;
          this.FaceDetectionArea.area_height = area_height3;
          this.UpperBodyDetectionArea.area_x = area_x4;
          this.UpperBodyDetectionArea.area_y = area_y4;
          this.UpperBodyDetectionArea.area_width = area_width4;
          this.UpperBodyDetectionArea.area_height = area_height4;
        }
      }
      return err;
    }

    /// <summary>
    /// Reads the state afresh and returns true only when initialized, the read succeeds and bit 1
    /// is set; it leaves Status untouched.
    /// </summary>
    public unsafe bool GetConnected()
    {
      if (this.TrackingLib == null || this.IsInitialized != CommonValue.INITIALIZED)
        return false;
      int state;
      int err = this.TrackingLib.GetTrackingState(&state);
      return err == 0 && (state & 1) != 0;
    }

    /// <summary>
    /// Caches the position in Zoom and returns it times 100 as ASCII digits, at least three.
    /// Example: 0.5 becomes "050", and 12.3456 becomes 1234.56, which rounds to "1235". Returns
    /// null when not initialized or when the library call fails.
    /// </summary>
    public unsafe byte[] GetZoom()
    {
      if (this.IsInitialized != CommonValue.INITIALIZED)
        return null;
      double position;
      int err = this.TrackingLib.CamCmdGetZoomPos(&position);
      if (err == 0)
      {
        this.Zoom = position;
        return Encoding.ASCII.GetBytes((position * 100.0).ToString("000"));
      }
      CommonValue.Logger.Error("CamCmdGetZoomPos is Failed:" + err.ToString());
      return null;
    }

    /// <summary>
    /// Formats PatternArea as "x,y,width,height" in ASCII and zero-pads it to a fixed 32-byte
    /// field. Example: "10,20,300,400" is 13 characters, so 19 zero bytes follow. The pad length is
    /// 32 minus the text length, so the text must fit in 32 characters.
    /// </summary>
    public byte[] GetPattern()
    {
      string s = this.PatternArea.area_x + "," + this.PatternArea.area_y + "," + this.PatternArea.area_width + "," + this.PatternArea.area_height;
      return Encoding.ASCII.GetBytes(s).Concat(new byte[32 - s.Length]).ToArray();
    }

    /// <summary>
    /// Same 32-byte zero-padded layout as GetPattern, built from TrackingArea.
    /// </summary>
    public byte[] GetTrackingArea()
    {
      string s = this.TrackingArea.area_x + "," + this.TrackingArea.area_y + "," + this.TrackingArea.area_width + "," + this.TrackingArea.area_height;
      return Encoding.ASCII.GetBytes(s).Concat(new byte[32 - s.Length]).ToArray();
    }

    /// <summary>
    /// Same 32-byte zero-padded layout as GetPattern, built from FaceDetectionArea.
    /// </summary>
    public byte[] GetFaceArea()
    {
      string s = this.FaceDetectionArea.area_x + "," + this.FaceDetectionArea.area_y + "," + this.FaceDetectionArea.area_width + "," + this.FaceDetectionArea.area_height;
      return Encoding.ASCII.GetBytes(s).Concat(new byte[32 - s.Length]).ToArray();
    }

    /// <summary>
    /// Same 32-byte zero-padded layout as GetPattern, built from UpperBodyDetectionArea.
    /// </summary>
    public byte[] GetUpperBodyArea()
    {
      string s = this.UpperBodyDetectionArea.area_x + "," + this.UpperBodyDetectionArea.area_y + "," + this.UpperBodyDetectionArea.area_width + "," + this.UpperBodyDetectionArea.area_height;
      return Encoding.ASCII.GetBytes(s).Concat(new byte[32 - s.Length]).ToArray();
    }

    /// <summary>
    /// Returns E_NG for coordinates at or beyond the last frame's width or height without calling
    /// the library; other library codes are logged and returned.
    /// </summary>
    public int SetTrackingTargetPos(ushort posX, ushort posY)
    {
      if (posX < (ushort)0 || posX >= this.ImageWidth)
        return CommonValue.E_NG;
      if (posY < (ushort)0 || posY >= this.ImageHeight)
        return CommonValue.E_NG;
      int err = this.TrackingLib.SetTrackingTargetPos(posX, posY);
      if (err != 0)
        CommonValue.Logger.Error("SetTrackingTargetPos is Failed:" + err.ToString());
      return err;
    }

    /// <summary>
    /// Maps true to 1 and false to 0; an exception from the wrapper is logged and turned into E_NG.
    /// </summary>
    public int SetTrackingAction(bool action)
    {
      int err;
      try
      {
        if (action)
          err = this.TrackingLib.SetTrackingAction(1);
        else
          err = this.TrackingLib.SetTrackingAction(0);
        if (err != 0)
          CommonValue.Logger.Error("SetTrackingAction is Failed:" + err.ToString());
      }
      catch
      {
        CommonValue.Logger.Error("SetTrackingAction is Failed:" + CommonValue.E_NG.ToString());
        err = CommonValue.E_NG;
      }
      return err;
    }

    /// <summary>
    /// Applies the same bounds check as SetTrackingTargetPos before setting the control center.
    /// </summary>
    public int SetControlCenterPos(ushort posX, ushort posY)
    {
      if (posX < (ushort)0 || posX >= this.ImageWidth)
        return CommonValue.E_NG;
      if (posY < (ushort)0 || posY >= this.ImageHeight)
        return CommonValue.E_NG;
      int err = this.TrackingLib.SetControlCenterPos(posX, posY);
      if (err != 0)
        CommonValue.Logger.Error("SetControlCenterPos is Failed:" + err.ToString());
      return err;
    }

    /// <summary>
    /// type is narrowed to sbyte, so values above 127 wrap; 200, for example, arrives as -56.
    /// </summary>
    public int SetAngleType(ushort type)
    {
      int err = this.TrackingLib.SetAngleType((sbyte)type);
      if (err != 0)
        CommonValue.Logger.Error("SetAngleType is Failed:" + err.ToString());
      return err;
    }

    /// <summary>
    /// This and the other speed and zoom setters pass values straight to the library with no range
    /// check; a non-zero code is logged and returned.
    /// </summary>
    public int SetPanSpeed(double speed)
    {
      int err = this.TrackingLib.CamCmdSetPanSpeed(speed);
      if (err != 0)
        CommonValue.Logger.Error("CamCmdSetPanSpeed is Failed:" + err.ToString());
      return err;
    }

    public int SetTiltSpeed(double speed)
    {
      int err = this.TrackingLib.CamCmdSetTiltSpeed(speed);
      if (err != 0)
        CommonValue.Logger.Error("CamCmdSetTiltSpeed is Failed:" + err.ToString());
      return err;
    }

    public int SetPanTiltSpeed(double pan, double tilt)
    {
      int err = this.TrackingLib.CamCmdSetPanTiltSpeed(pan, tilt);
      if (err != 0)
        CommonValue.Logger.Error("CamCmdSetPanTiltSpeed is Failed:" + err.ToString());
      return err;
    }

    public int SetZoomSpeed(double speed)
    {
      int err = this.TrackingLib.CamCmdSetZoomSpeed(speed);
      if (err != 0)
        CommonValue.Logger.Error("CamCmdSetZoomSpeed is Failed:" + err.ToString());
      return err;
    }

    public int SetZoomPosition(double position)
    {
      int err = this.TrackingLib.CamCmdSetZoomPos(position);
      if (err != 0)
        CommonValue.Logger.Error("CamCmdSetZoomPos is Failed:" + err.ToString());
      return err;
    }

    /// <summary>
    /// number is narrowed to sbyte as in SetAngleType, so presets above 127 wrap to negative
    /// values.
    /// </summary>
    public int LoadPreset(ushort number)
    {
      int err = this.TrackingLib.CamCmdLoadPreset((sbyte)number);
      if (err != 0)
        CommonValue.Logger.Error("CamCmdLoadPreset is Failed:" + err.ToString());
      return err;
    }

    public int SavePreset(ushort number)
    {
      int err = this.TrackingLib.CamCmdSavePreset((sbyte)number);
      if (err != 0)
        CommonValue.Logger.Error("CamCmdSavePreset is Failed:" + err.ToString());
      return err;
    }

    public bool CheckDebugName()
    {
      return this.Setting.Name == CommonValue.CAMERA_NAME_DEBUG;
    }

    /// <summary>
    /// Pushes the values in Setting to the library in a fixed sequence. Each call logs a non-zero
    /// code and the sequence continues, so one rejected value does not stop the rest.
    /// </summary>
    private unsafe void updateTrackingLibSetting(bool templateMatchingLevelUpdate)
    {
      // MaxZoom, PositionHeight and PositionDistance are narrowed to short for the library.
      int err = this.TrackingLib.SetCameraMaxZoomRatio((short)this.Setting.MaxZoom);
      if (err != 0)
        CommonValue.Logger.Error("SetCameraMaxZoomRatio is Failed:" + err.ToString());
      err = this.TrackingLib.SetCameraPosHeight((short)this.Setting.PositionHeight);
      if (err != 0)
        CommonValue.Logger.Error("SetCameraPosHeight is Failed:" + err.ToString());
      err = this.TrackingLib.SetTargetDistance((short)this.Setting.PositionDistance);
      if (err != 0)
        CommonValue.Logger.Error("SetTargetDistance is Failed:" + err.ToString());
      err = this.TrackingLib.SetTargetAngle(this.Setting.PositionAngle);
      if (err != 0)
        CommonValue.Logger.Error("SetTargetAngle is Failed:" + err.ToString());
      // Each angle uses VAL_ANGLE_AUTO when its mode flag is set; otherwise its zoom percentage
      // becomes a ratio, so 150 becomes 1.5. Indexes 0, 1 and 2 follow the face, upper and full
      // argument order.
      double face_zoom_ratio = this.Setting.AngleMode[0] ? CommonValue.VAL_ANGLE_AUTO : this.Setting.AngleZoom[0] / 100.0;
      double upper_zoom_ratio = this.Setting.AngleMode[1] ? CommonValue.VAL_ANGLE_AUTO : this.Setting.AngleZoom[1] / 100.0;
      double full_zoom_ratio = this.Setting.AngleMode[2] ? CommonValue.VAL_ANGLE_AUTO : this.Setting.AngleZoom[2] / 100.0;
      err = this.TrackingLib.SetAngleTypeZoomPos(face_zoom_ratio, upper_zoom_ratio, full_zoom_ratio);
      if (err != 0)
        CommonValue.Logger.Error("SetAngleTypeZoomPos is Failed:" + err.ToString());
      // Only the exact strings "auto" here and "home" below select 1; any other text, including a
      // different letter case, selects 0.
      sbyte mode1 = this.Setting.Detection == "auto" ? (sbyte)1 : (sbyte)0;
      err = this.TrackingLib.SetDetectMode(mode1);
      if (err != 0)
        CommonValue.Logger.Error("SetDetectMode is Failed:" + err.ToString());
      sbyte mode2 = this.Setting.AutoStart ? (sbyte)1 : (sbyte)0;
      err = this.TrackingLib.SetAutoTrackingStartMode(mode2);
      if (err != 0)
        CommonValue.Logger.Error("SetAutoTrackingStartMode is Failed:" + err.ToString());
      sbyte action = this.Setting.Lost == "home" ? (sbyte)1 : (sbyte)0;
      err = this.TrackingLib.SetTargetLostAction(action, this.Setting.LostActionWaitSec);
      if (err != 0)
        CommonValue.Logger.Error("SetTargetLostAction is Failed:" + err.ToString());
      sbyte level = (sbyte)this.Setting.Sensitivity;
      err = this.TrackingLib.SetSensitivity(level);
      if (err != 0)
        CommonValue.Logger.Error("SetSensitivity is Failed:" + err.ToString());
      if (templateMatchingLevelUpdate)
      {
        sbyte priority = (sbyte)this.Setting.TemplateMatchingLevel;
        err = this.TrackingLib.SetTemplateMatchingPriority(priority);
        if (err != 0)
          CommonValue.Logger.Error("SetTemplateMatchingPriority is Failed:" + err.ToString());
      }
      int area_x1 = this.Setting.DisableArea.area_x;
      int area_y1 = this.Setting.DisableArea.area_y;
      int area_width1 = this.Setting.DisableArea.area_width;
      int area_height1 = this.Setting.DisableArea.area_height;
      // The mask is written, then read back into Setting.DisableArea, so Setting holds the
      // rectangle the library reports; a failed read leaves the requested values in place.
      err = this.TrackingLib.SetTrackingMaskArea(area_x1, area_y1, area_width1, area_height1);
      if (err != 0)
        CommonValue.Logger.Error("SetTrackingMaskArea is Failed:" + err.ToString());
      err = this.TrackingLib.GetTrackingMaskArea(&area_x1, &area_y1, &area_width1, &area_height1);
      if (err != 0)
      {
        CommonValue.Logger.Error("GetTrackingMaskArea is Failed:" + err.ToString());
      }
      else
      {
        this.Setting.DisableArea.area_x = area_x1;
        this.Setting.DisableArea.area_y = area_y1;
        this.Setting.DisableArea.area_width = area_width1;
        this.Setting.DisableArea.area_height = area_height1;
      }
      // Masks the band above DetectArea[0] and the band from DetectArea[1] down, across the whole
      // 4096-wide frame scale.
      const int frame = CommonValue.CAMERA_SETTING_MAX_DETECT_AREA;
      err = this.TrackingLib.SetAutoDetectMaskArea(0, 0, frame, this.Setting.DetectArea[0], 0, this.Setting.DetectArea[1], frame, frame);
      if (err != 0)
        CommonValue.Logger.Error("SetAutoDetectMaskArea is Failed:" + err.ToString());
      // An empty SceneFileName sends a null pointer instead of a path.
      if (this.Setting.SceneFileName != "")
      {
        // The full path under the user's roaming application data is narrowed to a null-terminated
        // byte string, in the same way as the IP address in InitCamera.
        string str = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Lorvolin\\TrackingControl\\sceneFiles\\";
        byte[] bytes = Encoding.Unicode.GetBytes(str + this.Setting.SceneFileName);
        sbyte* fp= stackalloc sbyte[bytes.Length + 1];
        int index = 0;
        for (int index1 = 0; index1 < bytes.Length; ++index1)
        {
          if (bytes[index1] != 0)
          {
            fp[index] = (sbyte)bytes[index1];
            ++index;
          }
        }
        fp[index] = 0;
        err = this.TrackingLib.SetSceneFile(fp);
      }
      else
        err = this.TrackingLib.SetSceneFile(null);
      if (err == 0)
        return;
      CommonValue.Logger.Error("SetSceneFile is Failed:" + err.ToString());
    }

    /// <summary>
    /// Clears and disposes the wrapper and sets TrackingLib to null. IsInitialized is held at
    /// INITIALIZING during teardown, so checks for INITIALIZED fail meanwhile. If Clear or Dispose
    /// throws, the error is logged and TrackingLib stays set with IsInitialized left at
    /// INITIALIZING. It does nothing when TrackingLib is already null.
    /// </summary>
    private void finalizeTrackingLib()
    {
      try
      {
        if (this.TrackingLib != null)
        {
          CommonValue.Logger.Info("Camera ID:" + this.ID.ToString() + " Finalizing...");
          Fleck.FleckLog.Info("Camera ID:" + this.ID.ToString() + " Finalizing...");
          this.IsInitialized = CommonValue.INITIALIZING;
          this.TrackingLib.Clear();
          this.TrackingLib.Dispose();
          this.TrackingLib = null;
          this.IsInitialized = CommonValue.NOT_INITIALIZED;
          CommonValue.Logger.Info("Camera ID:" + this.ID.ToString() + " Finalized!");
          Fleck.FleckLog.Info("Camera ID:" + this.ID.ToString() + " Finalized!");
        }
      }
      catch (Exception ex)
      {
        CommonValue.Logger.Info("Camera ID:" + this.ID.ToString() + " Finalized Error");
        Fleck.FleckLog.Info("Camera ID:" + this.ID.ToString() + " Finalized Error");
        CommonValue.Logger.Error("Clear of TrackingLib is Failed");
        CommonValue.Logger.Error(ex.Message);
      }
    }
  }
}
