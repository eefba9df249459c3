/*
 * Converts command objects to JSON strings for sending and parses received JSON into typed request
 * objects, all with JavaScriptSerializer. The notify helpers take their data from a CameraSetting,
 * a CameraStatus or the application fields in CommonValue. CreateResponse serializes any
 * ready-made command. DeserializeCommand reads a message twice: first as a CommandBase to learn
 * its type and command, then as the matching request class.
 */
using System;
using System.Web.Script.Serialization;
using Fleck;

namespace TrackingControl
{
    /* Command Control */
    public class CommandControl
    {
        /* Notify Command */
        public static string NotifyCameraSetting(ushort id, CameraSetting setting)
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            CommandBase data = setting.NotifyCommand(id);
            string json = jsonSerializer.Serialize(data);
            return json;
        }

        public static string NotifyCameraState(ushort id, CameraStatus status)
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            CommandBase data = status.NotifyCommand(id);
            string json = jsonSerializer.Serialize(data);
            return json;
        }

        /// <summary>
        /// Reads the activation byte and the six version bytes from CommonValue at call time, so
        /// they carry whatever other code has assigned by then.
        /// </summary>
        public static string NotifyApplicationState()
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            NotifyApplicationState data = new NotifyApplicationState();
            data.activate = CommonValue.AppActivate;
            data.version_tracking_major = CommonValue.AppVerTrackingMajor;
            data.version_tracking_minor = CommonValue.AppVerTrackingMinor;
            data.version_tracking_build = CommonValue.AppVerTrackingBuild;
            data.version_library_major = CommonValue.AppVerLibraryMajor;
            data.version_library_minor = CommonValue.AppVerLibraryMinor;
            data.version_library_build = CommonValue.AppVerLibraryBuild;
            string json = jsonSerializer.Serialize(data);
            return json;
        }
        /* Response Command */
        public static string CreateResponse(CommandBase resp)
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            string json = jsonSerializer.Serialize(resp);
            return json;
        }

        /* Command Deserialize Process */
        public static CommandBase DeserializeCommand(string message)
        {
            CommandBase nullCommand = new CommandBase();
            CommandBase data = null;
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            try
            {
                data = (CommandBase)jsonSerializer.Deserialize(message, typeof(CommandBase));
                // A message that parses to null makes this line throw, and the catch then returns
                // the plain CommandBase.
                if (data.type == "request")
                {
                    // The case labels are the same strings as the CMD_ constants in CommonValue,
                    // for example CMD_CAMERA_CONTROL. A command added there must also get a case
                    // here to be parsed.
                    switch (data.command)
                    {
                        case "CameraControl":
                            RequestCameraControl camControl = (RequestCameraControl)jsonSerializer.Deserialize(message, typeof(RequestCameraControl));
                            return camControl;
                        case "CameraOperate":
                            RequestCameraOperate camOperate = (RequestCameraOperate)jsonSerializer.Deserialize(message, typeof(RequestCameraOperate));
                            return camOperate;
                        case "CameraSetting":
                            RequestCameraSetting camSetting = (RequestCameraSetting)jsonSerializer.Deserialize(message, typeof(RequestCameraSetting));
                            return camSetting;
                        case "Detect":
                            RequestDetect camDetect = (RequestDetect)jsonSerializer.Deserialize(message, typeof(RequestDetect));
                            return camDetect;
                        case "Preset":
                            RequestPreset camPreset = (RequestPreset)jsonSerializer.Deserialize(message, typeof(RequestPreset));
                            return camPreset;
                        case "Angle":
                            RequestAngle camAngle = (RequestAngle)jsonSerializer.Deserialize(message, typeof(RequestAngle));
                            return camAngle;
                        case "Tracking":
                            RequestTracking camTrack = (RequestTracking)jsonSerializer.Deserialize(message, typeof(RequestTracking));
                            return camTrack;
                        case "Target":
                            RequestTarget camTarget = (RequestTarget)jsonSerializer.Deserialize(message, typeof(RequestTarget));
                            return camTarget;
                        case "PTS":
                            RequestPTS camPTS = (RequestPTS)jsonSerializer.Deserialize(message, typeof(RequestPTS));
                            return camPTS;
                        case "Record":
                            RequestRecord camRecord = (RequestRecord)jsonSerializer.Deserialize(message, typeof(RequestRecord));
                            return camRecord;
                        case "Zoom":
                            RequestZoom camZoom = (RequestZoom)jsonSerializer.Deserialize(message, typeof(RequestZoom));
                            return camZoom;
                        case "GetCameraSetting":
                            RequestGetCameraSetting getCamSetting = (RequestGetCameraSetting)jsonSerializer.Deserialize(message, typeof(RequestGetCameraSetting));
                            return getCamSetting;
                        case "GetCameraState":
                            RequestGetCameraState getCamState = (RequestGetCameraState)jsonSerializer.Deserialize(message, typeof(RequestGetCameraState));
                            return getCamState;
                        case "GetThumbnail":
                            RequestGetThumbnail getCamThumb = (RequestGetThumbnail)jsonSerializer.Deserialize(message, typeof(RequestGetThumbnail));
                            return getCamThumb;
                        case "GetImage":
                            RequestGetImage getCamImage = (RequestGetImage)jsonSerializer.Deserialize(message, typeof(RequestGetImage));
                            return getCamImage;
                        case "TrackingControl":
                            RequestTrackingControl camControlTrack = (RequestTrackingControl)jsonSerializer.Deserialize(message, typeof(RequestTrackingControl));
                            return camControlTrack;
                        case "RegisterSceneFile":
                            RequestRegisterSceneFile camRegScene = (RequestRegisterSceneFile)jsonSerializer.Deserialize(message, typeof(RequestRegisterSceneFile));
                            return camRegScene;
                        // The comparison is case-sensitive, so a name such as "cameracontrol"
                        // falls through to the plain CommandBase.
                        default:
                            return nullCommand;
                    }
                }
                // Notify, response or any other type is not parsed further.
                return nullCommand;
            }
            catch (Exception e)
            {
                CommonValue.Logger.Error(e.Message);
                // data is non-null only when the first pass succeeded. This separates a bad
                // request body from a message that could not be read at all.
                if (data != null)
                {
                    data.type = "null";
                    return data;
                }
                return nullCommand;
            }
        }
    }
}
