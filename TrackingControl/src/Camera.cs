using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Linq;

namespace TrackingControl
{
  /// <summary>
  /// Wraps one configured camera: its settings, its tracking-library handle, the last reported
  /// status, and the most recent JPEG frame with its four overlay rectangles.
  /// </summary>
  public class Camera
  {
    /// <summary>
    /// Capacity handed to the library as the JPEG buffer size; a frame larger than this cannot be
    /// received into ImageBuffer.
    /// </summary>
    private const uint MAX_IMAGE_BUF_SIZE = 512000;

    public ushort ID;
    public CameraSetting Setting;
    public CameraStatus Status;
    public CAutoTrackingLib_Wrapper TrackingLib;
    /// <summary>
    /// Initialization state as used here: 0 means not initialized, 2 means initializing or
    /// finalizing, and 1 means ready. Library calls that need a live camera are gated on 1.
    /// </summary>
    public ushort IsInitialized;
    public byte[] ImageBuffer;
    public uint ImageBufferLength;
    public ushort ImageWidth;
    public ushort ImageHeight;
    public double Zoom;
    public SQUAREDATA PatternArea;
    public SQUAREDATA TrackingArea;
    public SQUAREDATA FaceDetectionArea;
    public SQUAREDATA UpperBodyDetectionArea;
    private ManagementObject pingChecker;

    public Camera(ushort id)
    {
      this.ID = id;
      this.Setting = new CameraSetting(id);
      this.TrackingLib = new CAutoTrackingLib_Wrapper();
      this.Status = new CameraStatus();
      this.ImageBuffer = new byte[(int)MAX_IMAGE_BUF_SIZE];
      this.ImageBufferLength = 0;
      // MaxValue acts as "no frame yet"; the position setters compare against these, so until a
      // frame arrives almost any coordinate passes their range check.
      this.ImageWidth = ushort.MaxValue;
      this.ImageHeight = ushort.MaxValue;
      this.Zoom = 0.0;
      this.PatternArea = new SQUAREDATA();
      this.TrackingArea = new SQUAREDATA();
      this.FaceDetectionArea = new SQUAREDATA();
      this.UpperBodyDetectionArea = new SQUAREDATA();
      this.IsInitialized = 0;
    }

    /// <summary>
    /// Returns true only when the WMI ping status code is 0. Any exception, including the one
    /// thrown for an empty address, is logged, resets IsInitialized to 0, and returns false.
    /// </summary>
    public bool PingCheck()
    {
      try
      {
        if (this.Setting.IpAddress == "")
          throw new NullReferenceException();
        if (this.pingChecker != null)
          this.pingChecker.Dispose();
        this.pingChecker = new ManagementObject(string.Format("Win32_PingStatus.address='{0}'", (object)this.Setting.IpAddress));
        // Reading the property runs the WMI ping; the unboxing cast expects StatusCode as a uint,
        // and a null value (for example, an unresolved host) throws and falls into the catch.
        uint num = (uint)this.pingChecker.Properties["StatusCode"].Value;
        if (num == 0U)
          return true;
        return false;
      }
      catch (Exception ex)
      {
        CommonValue.Logger.Error((object)ex.Message);
        this.IsInitialized = 0;
        return false;
      }
    }

    /// <summary>
    /// Starts the library session for this camera. On failure the old wrapper is finalized and
    /// replaced by a fresh one, so the next attempt starts clean; on success the settings are
    /// pushed and the status is read before the state becomes 1.
    /// </summary>
    public unsafe void InitCamera()
    {
      // Marks the camera as busy so other callers that check for 1 skip it while Init runs.
      this.IsInitialized = 2;
      if (this.TrackingLib == null)
      {
        this.IsInitialized = 0;
      }
      else
      {
        CommonValue.Logger.Info((object)("Camera ID:" + this.ID.ToString() + " Initializing..."));
        Fleck.FleckLog.Info("Camera ID:" + this.ID.ToString() + " Initializing...", (Exception)null);
        int err;
        try
        {
          byte[] bytes = Encoding.Unicode.GetBytes(this.Setting.IpAddress);
          sbyte* ipaddress = stackalloc sbyte[bytes.Length + 1];
          int index = 0;
          for (int index1 = 0; index1 < bytes.Length; ++index1)
          {
            if (bytes[index1] != (byte)0)
            {
              ipaddress[index] = (sbyte)bytes[index1];
              ++index;
            }
          }
          ipaddress[index] = 0;
          err = this.TrackingLib.Init(ipaddress);
        }
        catch (Exception ex)
        {
          CommonValue.Logger.Error((object)ex.Message);
          // -99 is this class's own failure code, used when the call throws or when an argument is
          // rejected before reaching the library.
          err = -99;
        }
        if (err != 0)
        {
          CommonValue.Logger.Error((object)("Init is Failed:" + err.ToString()));
          Fleck.FleckLog.Info("Init is Failed:" + err.ToString(), (Exception)null);
          // Finalizing leaves TrackingLib null, so it is recreated here; otherwise every later
          // call would dereference null.
          this.finalizeTrackingLib();
          this.TrackingLib = new CAutoTrackingLib_Wrapper();
        }
        else
        {
          // false means the template matching priority is not sent during initialization; it is
          // sent only when a later settings update changes it.
          this.updateTrackingLibSetting(false);
          this.UpdateCameraStatus();
          this.IsInitialized = (ushort)1;
          CommonValue.Logger.Info((object)("Camera ID:" + this.ID.ToString() + " Initialized!"));
          Fleck.FleckLog.Info("Camera ID:" + this.ID.ToString() + " Initialized!", (Exception)null);
        }
      }
    }

    public void DeleteCamera()
    {
      this.finalizeTrackingLib();
    }

    /// <summary>
    /// Returns 0 when nothing changed, 1 when settings changed, and 2 when the IP address changed,
    /// which tells the caller to reconnect. The library is updated only for an initialized camera;
    /// otherwise the new values are stored and applied on the next InitCamera.
    /// </summary>
    public int UpdateCameraSetting(CameraSetting update)
    {
      int num;
      if (this.Setting.CheckValues(update))
      {
        num = 0;
      }
      else
      {
        if (this.Setting.IpAddress != update.IpAddress)
          num = 2;
        else
          num = 1;
        // Computed before Setting is replaced, because the comparison needs the old value.
        bool changed = this.Setting.TemplateMatchingLevel != update.TemplateMatchingLevel;
        this.Setting = update;
        if ((int)this.IsInitialized == 1)
          this.updateTrackingLibSetting(changed);
      }
      return num;
    }

    /// <summary>
    /// Polls the library into a new status. It returns 1 if the status differs from the previous
    /// one and 0 if not, plus 10 when the detection mode flipped between auto and manual. For
    /// example, a status change together with a mode flip returns 11.
    /// </summary>
    public unsafe int UpdateCameraStatus()
    {
      if (this.TrackingLib == null)
        return 0;
      CameraStatus cameraStatus = new CameraStatus();
      int state = 0;
      int err2;
      int angleType;
      int controlCenterPos;
      int controlPosArea;
      if ((int)this.IsInitialized == 1)
      {
        err2 = this.TrackingLib.GetTrackingState(&state);
        sbyte angle_type;
        angleType = this.TrackingLib.GetAngleType(&angle_type);
        ushort x;
        ushort y;
        controlCenterPos = this.TrackingLib.GetControlCenterPos(&x, &y);
        int area_x;
        int area_y;
        int area_width;
        int area_height;
        controlPosArea = this.TrackingLib.GetControlCenterPosArea(&area_x, &area_y, &area_width, &area_height);
        if (err2 == 0)
        {
          // State bits as decoded here: 1 is connection, 2 is detection, 8 is lost, 16 is angle
          // (inverted), 32 is tracking, and 64 is the auto detect mode.
          cameraStatus.Connection = ((long)state & 1L) != 0L;
          cameraStatus.Detection = ((long)state & 2L) != 0L;
          cameraStatus.Tracking = ((long)state & 32L) != 0L;
          cameraStatus.Lost = ((long)state & 8L) != 0L;
          // The angle flag is stored inverted: bit 16 set gives false. constructData inverts it
          // again when it builds the messages.
          cameraStatus.Angle = (((long)state & 16L) != 0L ? 0 : 1) != 0;
          cameraStatus.Preset[0] = true;
          cameraStatus.Preset[1] = true;
          cameraStatus.Preset[2] = true;
          if (angleType == 0)
            cameraStatus.AngleType = (ushort)angle_type;
          else
            CommonValue.Logger.Error((object)("GetAngleType is Failed:" + angleType.ToString()));
          if (controlCenterPos == 0)
          {
            cameraStatus.TargetPosition[0] = x;
            cameraStatus.TargetPosition[1] = y;
          }
          else
            CommonValue.Logger.Error((object)("GetControlCenterPos is Failed:" + controlCenterPos.ToString()));
          if (controlPosArea == 0)
          {
            cameraStatus.TargetPositionSetArea.area_x = area_x;
            cameraStatus.TargetPositionSetArea.area_y = area_y;
            cameraStatus.TargetPositionSetArea.area_width = area_width;
            cameraStatus.TargetPositionSetArea.area_height = area_height;
          }
          else
            CommonValue.Logger.Error((object)("GetControlCenterPosArea is Failed:" + controlPosArea.ToString()));
        }
        else if (err2 != -8)
          CommonValue.Logger.Error((object)("GetTrackingState is Failed:" + err2.ToString()));
      }
      else
        err2 = -99;
      int num1;
      // TargetPositionSetArea is not part of CheckValues, so a change in that area alone yields 0
      // and does not count as a change.
      if (this.Status.CheckValues(cameraStatus))
      {
        num1 = 0;
      }
      else
      {
        num1 = 1;
      }
      this.Status = cameraStatus;
      // Keeps Setting.Detection in step with the mode the library reports, so a mode switched on
      // the camera side reaches the stored settings.
      if (err2 == 0 && (int)this.IsInitialized == 1)
      {
        bool flag = ((long)state & 64L) != 0L;
        if (this.Setting.Detection == "auto" && !flag)
        {
          this.Setting.Detection = "manual";
          num1 += 10;
        }
        if (this.Setting.Detection == "manual" && flag)
        {
          this.Setting.Detection = "auto";
          num1 += 10;
        }
      }
      return num1;
    }

    public unsafe int UpdateCameraImageData()
    {
      int err;
      // Set before the call: the library reads it as the buffer capacity and writes back the
      // actual JPEG length.
      uint imgLength = TrackingControl.Camera.MAX_IMAGE_BUF_SIZE;
      // Pins ImageBuffer so the native code can write into it without the GC moving it.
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
        err = this.TrackingLib.GetJpegImageData((sbyte*)imgData, &imgLength, &width, &height, &area_x1, &area_y1, &area_width1, &area_height1, &area_x2, &area_y2, &area_width2, &area_height2, &area_x3, &area_y3, &area_width3, &area_height3, &area_x4, &area_y4, &area_width4, &area_height4);
        // On error every image field keeps its previous value, so readers see the last good frame.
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

    public unsafe bool GetConnected()
    {
      if (this.TrackingLib == null || (int)this.IsInitialized != 1)
        return false;
      int state;
      int err = this.TrackingLib.GetTrackingState(&state);
      if (err == 0)
      {
        if (((long)state & 1L) == 0L)
          return false;
        return true;
      }
      return false;
    }

    public unsafe byte[] GetZoom()
    {
      if ((int)this.IsInitialized != 1)
        return (byte[])null;
      double position;
      int err = this.TrackingLib.CamCmdGetZoomPos(&position);
      if (err == 0)
      {
        this.Zoom = position;
        // The value is scaled by 100 and formatted with "000". For example, 0.5 becomes "050", and
        // values of 10 or more produce four or more characters.
        return Encoding.ASCII.GetBytes((position * 100.0).ToString("000"));
      }
      CommonValue.Logger.Error((object)("CamCmdGetZoomPos is Failed:" + err.ToString()));
      return (byte[])null;
    }

    public byte[] GetPattern()
    {
      string s = this.PatternArea.area_x.ToString() + "," + this.PatternArea.area_y.ToString() + "," + (object)this.PatternArea.area_width + "," + (object)this.PatternArea.area_height;
      // Pads the text with zero bytes to a fixed 32-byte record. If the string is longer than 32
      // characters, the array size is negative and an OverflowException is thrown.
      return Enumerable.ToArray<byte>(Enumerable.Concat<byte>((IEnumerable<byte>)Encoding.ASCII.GetBytes(s), (IEnumerable<byte>)new byte[32 - s.Length]));
    }

    public byte[] GetTrackingArea()
    {
      string s = string.Concat(new object[4]
      {
        (object) this.TrackingArea.area_x,
        (object) ",",
        (object) this.TrackingArea.area_y,
        (object) ","
      }) + (object)this.TrackingArea.area_width + "," + (object)this.TrackingArea.area_height;
      return Enumerable.ToArray<byte>(Enumerable.Concat<byte>((IEnumerable<byte>)Encoding.ASCII.GetBytes(s), (IEnumerable<byte>)new byte[32 - s.Length]));
    }

    public byte[] GetFaceArea()
    {
      string s = this.FaceDetectionArea.area_x.ToString() + "," + (object)this.FaceDetectionArea.area_y + "," + (object)this.FaceDetectionArea.area_width + "," + (object)this.FaceDetectionArea.area_height;
      return Enumerable.ToArray<byte>(Enumerable.Concat<byte>((IEnumerable<byte>)Encoding.ASCII.GetBytes(s), (IEnumerable<byte>)new byte[32 - s.Length]));
    }

    public byte[] GetUpperBodyArea()
    {
      string s = this.UpperBodyDetectionArea.area_x.ToString() + "," + (object)this.UpperBodyDetectionArea.area_y + "," + (object)this.UpperBodyDetectionArea.area_width + "," + (object)this.UpperBodyDetectionArea.area_height;
      return Enumerable.ToArray<byte>(Enumerable.Concat<byte>((IEnumerable<byte>)Encoding.ASCII.GetBytes(s), (IEnumerable<byte>)new byte[32 - s.Length]));
    }

    public int SetTrackingTargetPos(ushort posX, ushort posY)
    {
      // The < 0 test can never be true for ushort; only the upper bound against the last frame
      // size takes effect.
      if (posX < (ushort)0 || posX >= this.ImageWidth)
        return -99;
      if (posY < (ushort)0 || posY >= this.ImageHeight)
        return -99;
      int num = this.TrackingLib.SetTrackingTargetPos(posX, posY);
      if (num != 0)
        CommonValue.Logger.Error((object)("SetTrackingTargetPos is Failed:" + num.ToString()));
      return num;
    }

    public int SetTrackingAction(bool action)
    {
      int num;
      try
      {
        if (action)
          num = this.TrackingLib.SetTrackingAction((sbyte)1);
        else
          num = this.TrackingLib.SetTrackingAction((sbyte)0);
        if (num != 0)
          CommonValue.Logger.Error((object)("SetTrackingAction is Failed:" + num.ToString()));
      }
      catch
      {
        CommonValue.Logger.Error((object)("SetTrackingAction is Failed:" + (-99).ToString()));
        num = -99;
      }
      return num;
    }

    public int SetControlCenterPos(ushort posX, ushort posY)
    {
      if (posX < (ushort)0 || (int)posX >= (int)this.ImageWidth)
        return -99;
      if (posY < (ushort)0 || (int)posY >= (int)this.ImageHeight)
        return -99;
      int num = this.TrackingLib.SetControlCenterPos(posX, posY);
      if (num != 0)
        CommonValue.Logger.Error((object)("SetControlCenterPos is Failed:" + num.ToString()));
      return num;
    }

    public int SetAngleType(ushort type)
    {
      // The ushort is narrowed to sbyte, so values above 127 wrap around to negative numbers.
      int num = this.TrackingLib.SetAngleType((sbyte)type);
      if (num != 0)
        CommonValue.Logger.Error((object)("SetAngleType is Failed:" + num.ToString()));
      return num;
    }

    public int SetPanSpeed(double speed)
    {
      int num = this.TrackingLib.CamCmdSetPanSpeed(speed);
      if (num != 0)
        CommonValue.Logger.Error((object)("CamCmdSetPanSpeed is Failed:" + num.ToString()));
      return num;
    }

    public int SetTiltSpeed(double speed)
    {
      int num = this.TrackingLib.CamCmdSetTiltSpeed(speed);
      if (num != 0)
        CommonValue.Logger.Error((object)("CamCmdSetTiltSpeed is Failed:" + num.ToString()));
      return num;
    }

    public int SetPanTiltSpeed(double pan, double tilt)
    {
      int num = this.TrackingLib.CamCmdSetPanTiltSpeed(pan, tilt);
      if (num != 0)
        CommonValue.Logger.Error((object)("CamCmdSetPanTiltSpeed is Failed:" + num.ToString()));
      return num;
    }

    public int SetZoomSpeed(double speed)
    {
      int num = this.TrackingLib.CamCmdSetZoomSpeed(speed);
      if (num != 0)
        CommonValue.Logger.Error((object)("CamCmdSetZoomSpeed is Failed:" + num.ToString()));
      return num;
    }

    public int SetZoomPosition(double position)
    {
      int num = this.TrackingLib.CamCmdSetZoomPos(position);
      if (num != 0)
        CommonValue.Logger.Error((object)("CamCmdSetZoomPos is Failed:" + num.ToString()));
      return num;
    }

    public int LoadPreset(ushort number)
    {
      // The preset number is narrowed to sbyte; values above 127 wrap around before reaching the
      // library.
      int num = this.TrackingLib.CamCmdLoadPreset((sbyte)number);
      if (num != 0)
        CommonValue.Logger.Error((object)("CamCmdLoadPreset is Failed:" + num.ToString()));
      return num;
    }

    public int SavePreset(ushort number)
    {
      int num = this.TrackingLib.CamCmdSavePreset((sbyte)number);
      if (num != 0)
        CommonValue.Logger.Error((object)("CamCmdSavePreset is Failed:" + num.ToString()));
      return num;
    }

    public bool CheckDebugName()
    {
      return this.Setting.Name == CommonValue.CAMERA_NAME_DEBUG;
    }

    /// <summary>
    /// Pushes every setting to the library in turn, logging each failure and continuing, so one
    /// rejected value does not block the rest.
    /// </summary>
    private unsafe void updateTrackingLibSetting(bool templateMatchingLevelUpdate)
    {
      int err = this.TrackingLib.SetCameraMaxZoomRatio((short)this.Setting.MaxZoom);
      if (err != 0)
        CommonValue.Logger.Error((object)("SetCameraMaxZoomRatio is Failed:" + err.ToString()));
      err = this.TrackingLib.SetCameraPosHeight((short)this.Setting.PositionHeight);
      if (err != 0)
        CommonValue.Logger.Error((object)("SetCameraPosHeight is Failed:" + err.ToString()));
      err = this.TrackingLib.SetTargetDistance((short)this.Setting.PositionDistance);
      if (err != 0)
        CommonValue.Logger.Error((object)("SetTargetDistance is Failed:" + err.ToString()));
      err = this.TrackingLib.SetTargetAngle(this.Setting.PositionAngle);
      if (err != 0)
        CommonValue.Logger.Error((object)("SetTargetAngle is Failed:" + err.ToString()));
      // Angle mode on sends 255 in place of a ratio. Otherwise the zoom percentage is divided by
      // 100, so 150 becomes 1.5.
      double face_zoom_ratio = this.Setting.AngleMode[0] ? (double) byte.MaxValue : (double) this.Setting.AngleZoom[0] / 100.0;
      double upper_zoom_ratio = this.Setting.AngleMode[1] ? (double) byte.MaxValue : (double) this.Setting.AngleZoom[1] / 100.0;
      double full_zoom_ratio = this.Setting.AngleMode[2] ? (double) byte.MaxValue : (double) this.Setting.AngleZoom[2] / 100.0;
      err = this.TrackingLib.SetAngleTypeZoomPos(face_zoom_ratio, upper_zoom_ratio, full_zoom_ratio);
      if (err != 0)
        CommonValue.Logger.Error((object)("SetAngleTypeZoomPos is Failed:" + err.ToString()));
      sbyte mode1 = this.Setting.Detection == "auto" ? (sbyte)1 : (sbyte)0;
      err = this.TrackingLib.SetDetectMode(mode1);
      if (err != 0)
        CommonValue.Logger.Error((object)("SetDetectMode is Failed:" + err.ToString()));
      sbyte mode2 = this.Setting.AutoStart ? (sbyte)1 : (sbyte)0;
      err = this.TrackingLib.SetAutoTrackingStartMode(mode2);
      if (err != 0)
        CommonValue.Logger.Error((object)("SetAutoTrackingStartMode is Failed:" + err.ToString()));
      sbyte action = this.Setting.Lost == "home" ? (sbyte)1 : (sbyte)0;
      err = this.TrackingLib.SetTargetLostAction(action, this.Setting.LostActionWaitSec);
      if (err != 0)
        CommonValue.Logger.Error((object)("SetTargetLostAction is Failed:" + err.ToString()));
      sbyte level = (sbyte)this.Setting.Sensitivity;
      err = this.TrackingLib.SetSensitivity(level);
      if (err != 0)
        CommonValue.Logger.Error((object)("SetSensitivity is Failed:" + err.ToString()));
      if (templateMatchingLevelUpdate)
      {
        sbyte priority = (sbyte)this.Setting.TemplateMatchingLevel;
        err = this.TrackingLib.SetTemplateMatchingPriority((int)priority);
        if (err != 0)
          CommonValue.Logger.Error((object)("SetTemplateMatchingPriority is Failed:" + err.ToString()));
      }
      int area_x1 = this.Setting.DisableArea.area_x;
      int area_y1 = this.Setting.DisableArea.area_y;
      int area_width1 = this.Setting.DisableArea.area_width;
      int area_height1 = this.Setting.DisableArea.area_height;
      err = this.TrackingLib.SetTrackingMaskArea(area_x1, area_y1, area_width1, area_height1);
      if (err != 0)
        CommonValue.Logger.Error((object)("SetTrackingMaskArea is Failed:" + err.ToString()));
      // Reads the mask back and stores what the library accepted, so Setting reflects any value
      // the library adjusted.
      err = this.TrackingLib.GetTrackingMaskArea(&area_x1, &area_y1, &area_width1, &area_height1);
      if (err != 0)
      {
        CommonValue.Logger.Error((object)("GetTrackingMaskArea is Failed:" + err.ToString()));
      }
      else
      {
        this.Setting.DisableArea.area_x = area_x1;
        this.Setting.DisableArea.area_y = area_y1;
        this.Setting.DisableArea.area_width = area_width1;
        this.Setting.DisableArea.area_height = area_height1;
      }
      int left_x = 0;
      int right_x = 4096;
      int ratio_x = (int) this.Setting.DetectArea[0];
      int left_y = 0;
      int right_y = (int) this.Setting.DetectArea[1];
      int ratio_y = 4096;
      int frame_ratio = 4096;
      err = this.TrackingLib.SetAutoDetectMaskArea(left_x, left_y, right_x, ratio_x, left_y, right_y, ratio_y, frame_ratio);
      if (err != 0)
        CommonValue.Logger.Error((object)("SetAutoDetectMaskArea is Failed:" + err.ToString()));
      if (this.Setting.SceneFileName != "")
      {
        string str = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Lorvolin\\TrackingControl\\sceneFiles\\";
        // Converts the path the same way as the IP address, dropping UTF-16 zero bytes; only ASCII
        // paths come through intact.
        byte[] bytes = Encoding.Unicode.GetBytes(str + this.Setting.SceneFileName);
        sbyte* fp= stackalloc sbyte[bytes.Length + 1];
        int index = 0;
        for (int index1 = 0; index1 < bytes.Length; ++index1)
        {
          if (bytes[index1] != (byte)0)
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
      CommonValue.Logger.Error((object)("SetSceneFile is Failed:" + err.ToString()));
    }

    private void finalizeTrackingLib()
    {
      try
      {
        if (this.TrackingLib != null)
        {
          CommonValue.Logger.Info((object)("Camera ID:" + this.ID.ToString() + " Finalizing..."));
          Fleck.FleckLog.Info("Camera ID:" + this.ID.ToString() + " Finalizing...", (Exception)null);
          // IsInitialized becomes 2 during teardown so polling callers skip the camera; it returns
          // to 0 only if Clear and Dispose both succeed.
          this.IsInitialized = 2;
          this.TrackingLib.Clear();
          this.TrackingLib.Dispose();
          this.TrackingLib = (CAutoTrackingLib_Wrapper)null;
          this.IsInitialized = 0;
          CommonValue.Logger.Info((object)("Camera ID:" + this.ID.ToString() + " Finalized!"));
          Fleck.FleckLog.Info("Camera ID:" + this.ID.ToString() + " Finalized!", (Exception)null);
        }
      }
      catch (Exception ex)
      {
        CommonValue.Logger.Info((object)("Camera ID:" + this.ID.ToString() + " Finalized Error"));
        Fleck.FleckLog.Info("Camera ID:" + this.ID.ToString() + " Finalized Error", (Exception)null);
        CommonValue.Logger.Error((object)"Clear of TrackingLib is Failed");
        CommonValue.Logger.Error((object)ex.Message);
      }
    }
  }
}
