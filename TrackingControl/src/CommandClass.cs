/*
 * Defines the JSON message classes, each a set of public fields whose names are the JSON keys, all
 * deriving directly or indirectly from CommandBase. Each constructor sets type to "notify",
 * "request" or "response" and command to a fixed name that identifies the message. Most setting
 * and request classes start numeric fields at the largest value their type holds and strings and
 * arrays at null. The response classes reuse a notify shape or ResponseCommand and add an
 * "ack"/"nack" value. A derived constructor runs after its base constructor, so the values it
 * assigns replace the base defaults.
 */
using System;

namespace TrackingControl
{
    //-------- json command class --------
    public class CommandBase
    {
        /// <summary>
        /// The base leaves type and command as the literal text "null", not a null reference, so a
        /// bare CommandBase still carries both keys with a string value.
        /// </summary>
        public string type;
        public string command;
        public CommandBase()
        {
            type = "null";
            command = "null";
        }
    }

    /// <summary>
    /// Only this notify form carries total; RequestCameraSetting has the same remaining fields
    /// without it.
    /// </summary>
    public class NotifyCameraSetting : CommandBase
    {
        public ushort total;
        public ushort id;
        public string name;
        public string ip_addr;
        public ushort zoom;
        public uint height;
        public uint distance;
        /// <summary>
        /// angle is a signed Int16, unlike the ushort fields, so its starting value is 0x7fff
        /// (32767), the Int16 maximum, rather than 65535.
        /// </summary>
        public Int16 angle;
        /// <summary>
        /// In the default lines written by JsonFileControl, angle_mode and angle_zoom hold three
        /// elements, disable_area four and detect_area two.
        /// </summary>
        public ushort[] angle_mode;
        public ushort[] angle_zoom;
        public string detection;
        public string lost;
        public ushort lost_action_wait_sec;
        public ushort auto_start;
        public ushort sensitivity;
        public ushort template_matching_level;
        public int[] disable_area;
        public int[] detect_area;
        public string scene_file_name;
        public NotifyCameraSetting()
        {
            type = "notify";
            command = "CameraSetting";
            total = 0;
            // id starts at 65535 here, while every request class starts id at 0.
            id = 65535;
            name = null;
            ip_addr = null;
            zoom = 65535;
            // 0xffffffff is uint.MaxValue (4294967295), the largest value height and distance can
            // hold.
            height = 0xffffffff;
            distance = 0xffffffff;
            angle = 0x7fff;
            angle_mode = null;
            angle_zoom = null;
            detection = null;
            lost = null;
            lost_action_wait_sec = 65535;
            auto_start = 65535;
            sensitivity = 65535;
            template_matching_level = 65535;
            disable_area = null;
            detect_area = null;
            scene_file_name = null;
        }
    }

    public class NotifyCameraState : CommandBase
    {
        public ushort id;
        public ushort connection;
        public ushort detection;
        public ushort tracking;
        public ushort lost;
        public ushort angle;
        public ushort[] preset;
        public ushort angle_type;
        public ushort[] target_position;
        public int[] target_position_area;
        /// <summary>
        /// Only the arrays are created, at fixed lengths of 3, 2 and 4; the scalar fields stay at
        /// 0, so a fresh state reports zeros where NotifyCameraSetting starts at 65535, and the
        /// arrays serialize as zero-filled lists rather than null.
        /// </summary>
        public NotifyCameraState()
        {
            type = "notify";
            command = "CameraState";
            preset = new ushort[3];
            target_position = new ushort[2];
            target_position_area = new int[4];
        }
    }

    /// <summary>
    /// The activate and version byte fields are not set and stay 0 until assigned.
    /// </summary>
    public class NotifyApplicationState : CommandBase
    {
        public byte activate;
        public byte version_tracking_major;
        public byte version_tracking_minor;
        public byte version_tracking_build;
        public byte version_library_major;
        public byte version_library_minor;
        public byte version_library_build;
        public NotifyApplicationState ()
	    {
                type = "notify";
                command = "ApplicationState";
	    }
    }

    public class RequestCameraOperate : CommandBase
    {
        public ushort id;
        public string operate;
        public RequestCameraOperate()
        {
            type = "request";
            command = "CameraOperate";
            id = 0;
            operate = null;
        }
    }

    public class RequestCameraControl : CommandBase
    {
        public ushort id;
        public string control;
        public RequestCameraControl()
        {
            type = "request";
            command = "CameraControl";
            id = 0;
            control = null;
        }
    }

    /// <summary>
    /// Mirrors NotifyCameraSetting field for field except total, with the same starting values
    /// apart from id, which starts at 0.
    /// </summary>
    public class RequestCameraSetting : CommandBase
    {
        public ushort id;
        public string name;
        public string ip_addr;
        public ushort zoom;
        public uint height;
        public uint distance;
        public Int16 angle;
        public ushort[] angle_mode;
        public ushort[] angle_zoom;
        public string detection;
        public string lost;
        public ushort lost_action_wait_sec;
        public ushort auto_start;
        public ushort sensitivity;
        public ushort template_matching_level;
        public int[] disable_area;
        public int[] detect_area;
        public string scene_file_name;
        public RequestCameraSetting()
        {
            type = "request";
            command = "CameraSetting";
            id = 0;
            name = null;
            ip_addr = null;
            zoom = 65535;
            height = 0xffffffff;
            distance = 0xffffffff;
            angle = 0x7fff;
            angle_mode = null;
            angle_zoom = null;
            detection = null;
            lost = null;
            lost_action_wait_sec = 65535;
            auto_start = 65535;
            sensitivity = 65535;
            template_matching_level = 65535;
            disable_area = null;
            detect_area = null;
            scene_file_name = null;
        }
    }

    public class RequestDetect : CommandBase
    {
        public ushort id;
        public string process;
        public string mode;
        public uint position_x;
        public uint position_y;
        /// <summary>
        /// Both position fields start at 0xffffffff, the uint maximum, in the same way as
        /// RequestTarget.
        /// </summary>
        public RequestDetect()
        {
            type = "request";
            command = "Detect";
            id = 0;
            process = null;
            mode = null;
            position_x = 0xffffffff;
            position_y = 0xffffffff;
        }
    }

    public class RequestPreset : CommandBase
    {
        public ushort id;
        public ushort load;
        public RequestPreset()
        {
            type = "request";
            command = "Preset";
            id = 0;
            load = 65535;
        }
    }

    public class RequestAngle : CommandBase
    {
        public ushort id;
        public string mode;
        public RequestAngle()
        {
            type = "request";
            command = "Angle";
            id = 0;
            mode = null;
        }
    }

    public class RequestTracking : CommandBase
    {
        public ushort id;
        public string process;
        public RequestTracking()
        {
            type = "request";
            command = "Tracking";
            id = 0;
            process = null;
        }
    }

    public class RequestTarget : CommandBase
    {
        public ushort id;
        public uint position_x;
        public uint position_y;
        public RequestTarget()
        {
            type = "request";
            command = "Target";
            id = 0;
            position_x = 0xffffffff;
            position_y = 0xffffffff;
        }
    }

    public class RequestPTS : CommandBase
    {
        public ushort id;
        public ushort pan;
        public ushort tilt;
        /// <summary>
        /// pan and tilt start at 65535, the ushort maximum, like the other ushort fields of the
        /// request classes.
        /// </summary>
        public RequestPTS()
        {
            type = "request";
            command = "PTS";
            id = 0;
            pan = 65535;
            tilt = 65535;
        }
    }

    public class RequestRecord : CommandBase
    {
        public ushort id;
        public ushort preset;
        public RequestRecord()
        {
            type = "request";
            command = "Record";
            id = 0;
            preset = 65535;
        }
    }

    public class RequestZoom : CommandBase
    {
        public ushort id;
        public ushort zoom;
        public ushort position;
        public RequestZoom()
        {
            type = "request";
            command = "Zoom";
            id = 0;
            zoom = 65535;
            position = 65535;
        }
    }

    public class RequestGetCameraSetting : CommandBase
    {
        public ushort id;
        public RequestGetCameraSetting()
        {
            type = "request";
            command = "GetCameraSetting";
            id = 0;
        }
    }

    public class RequestGetCameraState : CommandBase
    {
        public ushort id;
        public RequestGetCameraState()
        {
            type = "request";
            command = "GetCameraState";
            id = 0;
        }
    }

    public class RequestGetThumbnail : CommandBase
    {
        public ushort id;
        public RequestGetThumbnail()
        {
            type = "request";
            command = "GetThumbnail";
            id = 0;
        }
    }

    public class RequestGetImage : CommandBase
    {
        public ushort id;
        public RequestGetImage()
        {
            type = "request";
            command = "GetImage";
            id = 0;
        }
    }

    public class RequestTrackingControl : CommandBase
    {
        public ushort id;
        public string enable;
        public RequestTrackingControl()
        {
            type = "request";
            command = "TrackingControl";
            id = 0;
            enable = null;
        }
    }

    public class RequestRegisterSceneFile : CommandBase
    {
        public string name;
        public string content;
        public RequestRegisterSceneFile()
        {
            type = "request";
            command = "RegisterSceneFile";
            name = null;
            content = null;
        }
    }


    /// <summary>
    /// value carries "ack" or "nack"; the two-argument constructor maps true to "ack" and false to
    /// "nack".
    /// </summary>
    public class ResponseCommand : CommandBase
    {
        public string value;
        /// <summary>
        /// With no arguments the response names command "null" and reports "nack", so a response
        /// that is never filled in reads as a refusal.
        /// </summary>
        public ResponseCommand()
        {
            type = "response";
            command = "null";
            value = "nack";
        }
        /// <summary>
        /// For example new ResponseCommand("Preset", true) yields type "response", command "Preset"
        /// and value "ack".
        /// </summary>
        public ResponseCommand(string cmd, bool val)
        {
            type = "response";
            command = cmd;
            value = (val) ? "ack" : "nack";
        }
    }

    public class ResponseCameraControl : ResponseCommand
    {
        public string message;
        /// <summary>
        /// The parameterless ResponseCommand constructor runs first and sets type to "response";
        /// this constructor then replaces only command and value and adds the message text.
        /// </summary>
        public ResponseCameraControl(bool val, string mesg)
        {
            command = "CameraControl";
            value = (val) ? "ack" : "nack";
            message = mesg;
        }
    }

    /// <summary>
    /// Extends the notify class to reuse all camera setting fields and their starting values; the
    /// base constructor sets type "notify" and the lines below replace it with "response".
    /// </summary>
    public class ResponseGetCameraSetting : NotifyCameraSetting
    {
        public string value;
        public ResponseGetCameraSetting(bool val)
        {
            type = "response";
            command = "GetCameraSetting";
            value = (val) ? "ack" : "nack";
        }
    }

    public class ResponseGetCameraState : NotifyCameraState
    {
        public string value;
        /// <summary>
        /// The base constructor has already created the preset, target_position and
        /// target_position_area arrays, so only type, command and value change here.
        /// </summary>
        public ResponseGetCameraState(bool val)
        {
            type = "response";
            command = "GetCameraState";
            value = (val) ? "ack" : "nack";
        }
    }
}
