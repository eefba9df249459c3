/*
 * Holds one snapshot of a camera's state as Camera.UpdateCameraStatus decodes it, and turns it
 * into either a notification or a reply to a state request. Both paths share constructData, which
 * copies the fields into the message with each boolean written as 1 or 0. CheckValues lets the
 * camera decide whether a new snapshot differs from the stored one.
 */
using System;
using System.Linq;

namespace TrackingControl
{
  public class CameraStatus
  {
    public bool Connection;
    public bool Detection;
    public bool Tracking;
    public bool Lost;
    public bool Angle;
    public bool[] Preset;
    public ushort AngleType;
    public ushort[] TargetPosition;
    public SQUAREDATA TargetPositionSetArea;

    /// <summary>
    /// The defaults mark missing data: ushort.MaxValue for the target position and -1 for every
    /// area field. Camera.UpdateCameraStatus stores exactly this state when the library is not
    /// initialized or the state read fails.
    /// </summary>
    public CameraStatus()
    {
      this.Connection = false;
      this.Detection = false;
      this.Tracking = false;
      this.Lost = false;
      this.Angle = false;
      this.Preset = new bool[3];
      this.AngleType = 0;
      this.TargetPosition = new ushort[2]
      {
        ushort.MaxValue,
        ushort.MaxValue
      };
      this.TargetPositionSetArea.area_x = -1;
      this.TargetPositionSetArea.area_y = -1;
      this.TargetPositionSetArea.area_width = -1;
      this.TargetPositionSetArea.area_height = -1;
    }

    /// <summary>
    /// Builds the push message for camera id from the "CameraState" branch of constructData.
    /// </summary>
    public CommandBase NotifyCommand(ushort id)
    {
      NotifyCameraState notifyCameraState = (NotifyCameraState) this.constructData("CameraState");
      notifyCameraState.id = id;
      return notifyCameraState;
    }

    /// <summary>
    /// Builds the reply to a state request for camera id from the "GetCameraState" branch of
    /// constructData.
    /// </summary>
    public CommandBase ResponseCommand(ushort id)
    {
      ResponseGetCameraState responseGetCameraState = (ResponseGetCameraState) this.constructData("GetCameraState");
      responseGetCameraState.id = id;
      return responseGetCameraState;
    }

    /// <summary>
    /// Returns true when every compared field matches. TargetPositionSetArea is left out, and the
    /// loops take their lengths from this object, so input's arrays must be at least as long.
    /// </summary>
    public bool CheckValues(CameraStatus input)
    {
      if (this.Connection != input.Connection)
        return false;
      if (this.Detection != input.Detection)
        return false;
      if (this.Tracking != input.Tracking)
        return false;
      if (this.Lost != input.Lost)
        return false;
      if (this.Angle != input.Angle)
        return false;
      for (int index = 0; index < this.Preset.Length; ++index)
      {
        if (this.Preset[index] != input.Preset[index])
          return false;
      }
      if (this.AngleType != input.AngleType)
        return false;
      for (int index = 0; index < this.TargetPosition.Length; ++index)
      {
        if (this.TargetPosition[index] != input.TargetPosition[index])
          return false;
      }
      return true;
    }

    /// <summary>
    /// Picks the message type by string and returns null for any other value. Angle is written
    /// inverted, with true becoming 0, so given Camera's decoding the wire value equals state bit
    /// 16 as 0 or 1.
    /// </summary>
    private CommandBase constructData(string type)
    {
      if (type == "CameraState")
      {
        NotifyCameraState notifyCameraState = new NotifyCameraState();
        notifyCameraState.connection = this.Connection ? (ushort) 1 : (ushort) 0;
        notifyCameraState.detection = this.Detection ? (ushort) 1 : (ushort) 0;
        notifyCameraState.tracking = this.Tracking ? (ushort) 1 : (ushort) 0;
        notifyCameraState.lost = this.Lost ? (ushort) 1 : (ushort) 0;
        notifyCameraState.angle = this.Angle ? (ushort) 0 : (ushort) 1;
        for (int index = 0; index < this.Preset.Count<bool>(); ++index)
          notifyCameraState.preset[index] = this.Preset[index] ? (ushort) 1 : (ushort) 0;
        notifyCameraState.angle_type = this.AngleType;
        notifyCameraState.target_position[0] = this.TargetPosition[0];
        notifyCameraState.target_position[1] = this.TargetPosition[1];
        notifyCameraState.target_position_area[0] = this.TargetPositionSetArea.area_x;
        notifyCameraState.target_position_area[1] = this.TargetPositionSetArea.area_y;
        notifyCameraState.target_position_area[2] = this.TargetPositionSetArea.area_width;
        notifyCameraState.target_position_area[3] = this.TargetPositionSetArea.area_height;
        return notifyCameraState;
      }
      if (type != "GetCameraState")
        return null;
      // Filled field for field like the notification above.
      ResponseGetCameraState responseGetCameraState = new ResponseGetCameraState(true);
      responseGetCameraState.connection = this.Connection ? (ushort) 1 : (ushort) 0;
      responseGetCameraState.detection = this.Detection ? (ushort) 1 : (ushort) 0;
      responseGetCameraState.tracking = this.Tracking ? (ushort) 1 : (ushort) 0;
      responseGetCameraState.lost = this.Lost ? (ushort) 1 : (ushort) 0;
      responseGetCameraState.angle = this.Angle ? (ushort) 0 : (ushort) 1;
      for (int index = 0; index < this.Preset.Count<bool>(); ++index)
        responseGetCameraState.preset[index] = this.Preset[index] ? (ushort) 1 : (ushort) 0;
      responseGetCameraState.angle_type = this.AngleType;
      responseGetCameraState.target_position[0] = this.TargetPosition[0];
      responseGetCameraState.target_position[1] = this.TargetPosition[1];
      responseGetCameraState.target_position_area[0] = this.TargetPositionSetArea.area_x;
      responseGetCameraState.target_position_area[1] = this.TargetPositionSetArea.area_y;
      responseGetCameraState.target_position_area[2] = this.TargetPositionSetArea.area_width;
      responseGetCameraState.target_position_area[3] = this.TargetPositionSetArea.area_height;
      return responseGetCameraState;
    }
  }
}
