/*
 * Serves one WebSocket client: each text message is parsed into a request, checked, applied to the
 * shared camera array, and answered with JSON or a binary image frame. Initialize must run first.
 * It sends this client the application state and every camera setting and state, then starts a
 * periodic state timer. A CameraOperate start adds a second timer that streams frames of one
 * chosen camera to this client only. The camera array and socket list live in CommonValue and are
 * shared by every client, so setting changes, camera resets and state changes go out to all
 * sockets, while direct replies go only to the requester, looked up by socketID each time.
 */
using Fleck;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;

namespace TrackingControl
{
    public class WebSocketProcess
    {
        /// <summary>
        /// Key used to find this client's live connection in CommonValue.SocketList on every send;
        /// the IP and port are copied from the same connection info at construction.
        /// </summary>
        public Guid socketID;
        public string srcIP;
        public int srcPort;

        /// <summary>
        /// 1-based id of the camera whose frames the image timer sends, with 0 meaning none; the
        /// timer reads CameraArray[operateCameraID - 1], so it is set before that timer starts.
        /// </summary>
        private ushort operateCameraID;
        /// <summary>
        /// Set by doCameraSetting when a camera's stored setting really changed, and read at the
        /// end of DoProcess, which broadcasts the new setting and then clears it back to 0.
        /// </summary>
        private ushort settingChangedCameraID;
        /// <summary>
        /// True when UpdateCameraSetting reported REQUIRE_RESTART, which makes DoProcess replace
        /// and reconnect that camera after the reply is sent.
        /// </summary>
        private bool settingChangedCameraResetFlg;

        /// <summary>
        /// The state timer is created in Initialize; the isRunning flag tells StopTimer whether a
        /// timer object exists to stop.
        /// </summary>
        private System.Timers.Timer stateNotifyTimer;
        private bool isRunningStateNotifyTimer;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on pool threads and a tick can start while the
        /// previous one is still running; this flag makes the later tick return at once instead.
        /// </summary>
        private bool isProcessingStateNotify;
        /// <summary>
        /// Last camera-state JSON this instance handled per camera index, used to skip
        /// notifications whose text has not changed; its length is fixed from CameraArray at
        /// construction.
        /// </summary>
        private string[] lastUpdatedStateJson;
        /// <summary>
        /// Last application-state JSON sent to this client, compared in sendNotifyApplicationState
        /// so an unchanged state is not resent.
        /// </summary>
        private string lastAppStateJson;

        /// <summary>
        /// Created afresh by each CameraOperate start; its flags play the same roles as the state
        /// timer's.
        /// </summary>
        private System.Timers.Timer imageNotifyTimer;
        private bool isRunningImageNotifyTimer;
        private bool isProcessingImageNotify;
        /// <summary>
        /// Four timestamps of one frame build: [0] image timer tick, [1] after the zoom read, [2]
        /// after the image update, [3] after the buffer is assembled. The binary sendData writes
        /// all four into its log line.
        /// </summary>
        private DateTime[] imageProcTimeLog;

        /// <summary>
        /// Performs no cleanup; the timers are stopped only through StopTimer.
        /// </summary>
        ~WebSocketProcess()
        {
        }

        /// <summary>
        /// Copies the connection identity and leaves both timers unset. lastUpdatedStateJson gets
        /// one slot per camera, so CameraArray's length must not change while this instance lives,
        /// because the state timer indexes both arrays by the same i.
        /// </summary>
        public WebSocketProcess(IWebSocketConnection socket)
        {
            this.socketID = socket.ConnectionInfo.Id;
            this.srcIP = socket.ConnectionInfo.ClientIpAddress;
            this.srcPort = socket.ConnectionInfo.ClientPort;

            this.operateCameraID = 0;
            this.settingChangedCameraID = 0;
            this.settingChangedCameraResetFlg = false;

            this.stateNotifyTimer = null;
            this.isRunningStateNotifyTimer = false;
            this.isProcessingStateNotify = false;
            this.lastUpdatedStateJson = new string[CommonValue.CameraArray.Length];

            this.imageNotifyTimer = null;
            this.isRunningImageNotifyTimer = false;
            this.isProcessingImageNotify = false;
            imageProcTimeLog = new DateTime[4];
        }

        /// <summary>
        /// Sends the starting snapshot in a fixed order: application state (initFlag true always
        /// sends and primes lastAppStateJson), each camera setting, then each camera state. Each
        /// state JSON is stored so the first timer tick resends only what changed after this point.
        /// The periodic state timer starts only after the snapshot is sent.
        /// </summary>
        public void Initialize()
        {
            IWebSocketConnection socket = CommonValue.SocketList.Find(s => s.ConnectionInfo.Id == this.socketID);

            // application state notify
            sendNotifyApplicationState(socket, true);

            // camera setteing notify
            for (int i = 0; i < CommonValue.CameraArray.Count(); i++)
            {
                // Camera ids are 1-based: array index 0 is camera id 1, and every handler
                // subtracts 1 to index back.
                UInt16 id = (ushort)(i + 1);
                sendNotifyCameraSetting(id, socket);
            }

            // camera state notify
            for (int i = 0; i < CommonValue.CameraArray.Count(); i++)
            {
                UInt16 id = (ushort)(i + 1);
                // Recording the sent text here means the timer's comparison starts from what this
                // client actually received.
                string json = CommandControl.NotifyCameraState(id, CommonValue.CameraArray[i].Status);
                sendData(socket, json, CommonValue.LOG_LEVEL_DEBUG);
                this.lastUpdatedStateJson[i] = json;
            }

            // create state notify timer
            stateNotifyTimer = new System.Timers.Timer();
            stateNotifyTimer.Elapsed += new ElapsedEventHandler(OnElapsed_StateNotifyTimer);
            // StateInterval comes from the application settings and is taken by the timer as
            // milliseconds.
            stateNotifyTimer.Interval = Properties.Settings.Default.StateInterval;
            stateNotifyTimer.Start();
            isRunningStateNotifyTimer = true;

        }

        /// <summary>
        /// Stops whichever timers were started and leaves the flags set; calling Stop on an already
        /// stopped System.Timers.Timer has no effect, so a repeated call is harmless.
        /// </summary>
        public void StopTimer()
        {
            if (isRunningStateNotifyTimer)
            {
                stateNotifyTimer.Stop();
            }

            if (isRunningImageNotifyTimer)
            {
                imageNotifyTimer.Stop();
            }
        }

        /// <summary>
        /// Turns one text message into at most one direct reply. The command name picks a
        /// checkRequest overload; a failed check normally becomes a failure ResponseCommand, and a
        /// passed check runs the matching do-handler. Exactly one of the five reply variables is
        /// filled, and it is sent only to this client. After the reply, a setting change recorded
        /// by a handler is broadcast to every client and may trigger a camera restart, so clients
        /// get the reply before the change notices.
        /// </summary>
        public void DoProcess(string message)
        {
            CommandBase cmd = CommandControl.DeserializeCommand(message);

            // check the json keys
            ResponseCommand respCmd;
            ResponseGetCameraSetting respGetCameraSetting;
            ResponseGetCameraState respGetCameraState;
            byte[] respThumbnail;
            byte[] respImage;

            respCmd = null;
            respGetCameraSetting = null;
            respGetCameraState = null;
            respThumbnail = null;
            respImage = null;

            // A message whose command is set but whose type equals the text "null" gets a failure
            // reply without reaching any handler.
            if ((cmd.command != "null") && (cmd.type == "null"))
            {
                respCmd = new ResponseCommand(cmd.command, false);
            }
            else
            {
                // Each case casts to the request subclass for that name; if the deserialized
                // object is another type, the cast throws an InvalidCastException out of DoProcess
                // and nothing is sent.
                switch (cmd.command)
                {
                    case "CameraControl":
                        RequestCameraControl camCtrl = (RequestCameraControl)cmd;
                        if (checkRequest(camCtrl))
                        {
                            respCmd = doCameraControl(camCtrl);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    case "CameraOperate":
                        RequestCameraOperate camOpe = (RequestCameraOperate)cmd;
                        if (checkRequest(camOpe))
                        {
                            respCmd = doCameraOperate(camOpe);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    case "CameraSetting":
                        RequestCameraSetting camSet = (RequestCameraSetting)cmd;
                        if (checkRequest(camSet))
                        {
                            respCmd = doCameraSetting(camSet);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    case "Detect":
                        RequestDetect detect = (RequestDetect)cmd;
                        if (checkRequest(detect))
                        {
                            respCmd = doDetect(detect);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    case "Preset":
                        RequestPreset preset = (RequestPreset)cmd;
                        if (checkRequest(preset))
                        {
                            respCmd = doPreset(preset);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    case "Angle":
                        RequestAngle angle = (RequestAngle)cmd;
                        if (checkRequest(angle))
                        {
                            respCmd = doAngle(angle);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    case "Tracking":
                        RequestTracking track = (RequestTracking)cmd;
                        if (checkRequest(track))
                        {
                            respCmd = doTracking(track);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    case "Target":
                        RequestTarget target = (RequestTarget)cmd;
                        if (checkRequest(target))
                        {
                            respCmd = doTarget(target);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    case "PTS":
                        RequestPTS pts = (RequestPTS)cmd;
                        if (checkRequest(pts))
                        {
                            respCmd = doPTS(pts);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    case "Zoom":
                        RequestZoom zoom = (RequestZoom)cmd;
                        if (checkRequest(zoom))
                        {
                            respCmd = doZoom(zoom);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    case "Record":
                        RequestRecord record = (RequestRecord)cmd;
                        if (checkRequest(record))
                        {
                            respCmd = doRecord(record);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    // A valid GetCameraSetting gets its own response type; an invalid id falls
                    // back to a plain failure ResponseCommand.
                    case "GetCameraSetting":
                        RequestGetCameraSetting getCameraSetting = (RequestGetCameraSetting)cmd;
                        if (checkRequest(getCameraSetting))
                        {
                            respGetCameraSetting = doGetCameraSetting(getCameraSetting);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    case "GetCameraState":
                        RequestGetCameraState getCameraState = (RequestGetCameraState)cmd;
                        if (checkRequest(getCameraState))
                        {
                            respGetCameraState = doGetCameraState(getCameraState);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    // doGetThumbnail repeats the id check itself, so an invalid id yields only the
                    // 32-byte header. That frame is still delivered, because sendData keeps
                    // header-only frames of type "response".
                    case "GetThumbnail":
                        RequestGetThumbnail getThumbnail = (RequestGetThumbnail)cmd;
                        if (checkRequest(getThumbnail))
                        {
                            respThumbnail = doGetThumbnail(getThumbnail);
                        }
                        else
                        {
                            respThumbnail = doGetThumbnail(getThumbnail);
                        }
                        break;
                    // A valid id gets a full frame; an invalid one gets doGetImage(…, false),
                    // which returns just the header so the client still receives a tagged reply.
                    case "GetImage":
                        RequestGetImage getImage = (RequestGetImage)cmd;
                        if (checkRequest(getImage))
                        {
                            respImage = doGetImage(getImage, true);
                        }
                        else
                        {
                            respImage = doGetImage(getImage, false);
                        }
                        break;
                    case "TrackingControl":
                        RequestTrackingControl trackCtrl = (RequestTrackingControl)cmd;
                        if (checkRequest(trackCtrl))
                        {
                            respCmd = doTrackingControl(trackCtrl);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;
                    case "RegisterSceneFile":
                        RequestRegisterSceneFile reg = (RequestRegisterSceneFile)cmd;
                        if (checkRequest(reg))
                        {
                            respCmd = doRegisterSceneFile(reg);
                        }
                        else
                        {
                            respCmd = new ResponseCommand(cmd.command, false);
                        }
                        break;

                    // Unknown command names leave every reply variable null, so the client gets no
                    // answer at all.
                    default:
                        break;
                }
            }

            // The connection is looked up again by id rather than held, so a reply goes to
            // whatever connection object currently carries this id.
            if (respCmd != null)
            {
                IWebSocketConnection socket = CommonValue.SocketList.Find(s => s.ConnectionInfo.Id == this.socketID);
                string resp = CommandControl.CreateResponse(respCmd);
                sendData(socket, resp, CommonValue.LOG_LEVEL_INFO);
            }

            if (respGetCameraSetting != null)
            {
                IWebSocketConnection socket = CommonValue.SocketList.Find(s => s.ConnectionInfo.Id == this.socketID);
                string resp = CommandControl.CreateResponse(respGetCameraSetting);
                sendData(socket, resp, CommonValue.LOG_LEVEL_INFO);
            }

            if (respGetCameraState != null)
            {
                IWebSocketConnection socket = CommonValue.SocketList.Find(s => s.ConnectionInfo.Id == this.socketID);
                string resp = CommandControl.CreateResponse(respGetCameraState);
                sendData(socket, resp, CommonValue.LOG_LEVEL_INFO);
            }

            // Binary replies go out with type "response", which sendData never drops for being
            // header-only.
            if (respThumbnail != null)
            {
                IWebSocketConnection socket = CommonValue.SocketList.Find(s => s.ConnectionInfo.Id == this.socketID);
                sendData(socket, "response", respThumbnail, CommonValue.LOG_LEVEL_INFO);
            }

            if (respImage != null)
            {
                IWebSocketConnection socket = CommonValue.SocketList.Find(s => s.ConnectionInfo.Id == this.socketID);
                sendData(socket, "response", respImage, CommonValue.LOG_LEVEL_INFO);
            }

            // setting notify
            if (this.settingChangedCameraID != 0)
            {
                foreach (var socket in CommonValue.SocketList.ToList())
                {
                    // camera setting notify
                    sendNotifyCameraSetting(this.settingChangedCameraID, socket);
                }

                // camera reset
                if (this.settingChangedCameraResetFlg == true)
                {
                    //camera stop
                    RequestCameraOperate cmpOpe = new RequestCameraOperate();
                    cmpOpe.id = this.settingChangedCameraID;
                    cmpOpe.operate = "stop";
                    // Goes through doCameraOperate so the image timer and operateCameraID are
                    // reset the same way as a client's stop request; this affects only this
                    // instance's stream.
                    doCameraOperate(cmpOpe);
                    // Read from the old instance before it is replaced, so the reconnect decision
                    // reflects the camera as it was.
                    var wasConnected = CommonValue.CameraArray[this.settingChangedCameraID - 1].GetConnected();

                    //camera state notify (before)
                    lock (CommonValue.CameraArray)
                    {
                        CommonValue.CameraArray[this.settingChangedCameraID - 1].DeleteCamera();
                        CommonValue.CameraArray[this.settingChangedCameraID - 1] = new Camera(this.settingChangedCameraID);
                    }

                    foreach (var sockets in CommonValue.SocketList.ToList())
                    {
                        string jsons = CommandControl.NotifyCameraState(this.settingChangedCameraID,
                                                                 CommonValue.CameraArray[this.settingChangedCameraID - 1].Status);
                        sendData(sockets, jsons, CommonValue.LOG_LEVEL_DEBUG);
                    }

                    // Unlike a CameraControl start, this InitCamera runs on the request thread, so
                    // DoProcess returns only after it finishes and the second broadcast reflects
                    // its result.
                    if ((wasConnected) && (CommonValue.CameraArray[this.settingChangedCameraID - 1].PingCheck()))
                    {
                        //camera start
                        CommonValue.CameraArray[this.settingChangedCameraID - 1].InitCamera();
                    }

                    foreach (var sockets in CommonValue.SocketList.ToList())
                    {
                        string jsons = CommandControl.NotifyCameraState(this.settingChangedCameraID,
                                                                 CommonValue.CameraArray[this.settingChangedCameraID - 1].Status);
                        sendData(sockets, jsons, CommonValue.LOG_LEVEL_DEBUG);
                    }
                }

                // Cleared after use so the next message does not repeat the broadcast or the
                // restart.
                this.settingChangedCameraID = 0;
                this.settingChangedCameraResetFlg = false;
            }

        }

        /// <summary>
        /// Connects or disconnects camera cmd.id. A start passes through activation, duplicate-IP,
        /// current-state and license checks, then a ping, and queues InitCamera on the thread pool.
        /// The ack is sent before initialization finishes, and later state changes reach clients
        /// through the state timer. A stop replaces the connected Camera object with a fresh one
        /// and broadcasts its state at once.
        /// </summary>
        private ResponseCommand doCameraControl(RequestCameraControl cmd)
        {
            // Zero-based index; checkRequest has already limited cmd.id to 1..CameraArray.Count().
            int iCtrl = cmd.id - 1;

            // control Start
            if (cmd.control == "start")
            {
                // app activate check
                if (CommonValue.AppActivate == 0)
                {
                    return new ResponseCameraControl(false, "The trial period is expired.");
                }
                if (CommonValue.AppActivate == 252)
                {
                    return new ResponseCameraControl(false, "The trial has not started.");
                }
                if (CommonValue.AppActivate == 253)
                {
                    return new ResponseCameraControl(false, "Activation status is invalid.");
                }
                if (CommonValue.AppActivate == 254)
                {
                    return new ResponseCameraControl(false, "Deactivation was executed.");
                }

                // ipaddress check
                for (int i = 0; i < CommonValue.CameraArray.Length; i++)
                {
                    if (i != iCtrl)
                    {
                        if (CommonValue.CameraArray[i].Setting.IpAddress == CommonValue.CameraArray[iCtrl].Setting.IpAddress)
                        {
                            if (CommonValue.CameraArray[i].GetConnected())
                            {
                                return new ResponseCameraControl(false, "The same IP camera is already connected.");
                            }
                        }
                    }
                }

                // status check
                if (CommonValue.CameraArray[iCtrl].IsInitialized == CommonValue.INITIALIZED)
                {
                    return new ResponseCameraControl(false, "Target is already connected.");
                }

                // license check
                if (checkLisenceCount())
                {
                    return new ResponseCameraControl(false, "Max camera connections is up to " + CommonValue.LicenseCountAvailable.ToString());
                }

                // Only a NOT_INITIALIZED camera may start; any other state, such as INITIALIZING,
                // gets the last refusal message.
                if (CommonValue.CameraArray[iCtrl].IsInitialized == CommonValue.NOT_INITIALIZED)
                {
                    // connectivity check
                    if (CommonValue.CameraArray[iCtrl].PingCheck())
                    {
                        //camera start
                        ThreadPool.QueueUserWorkItem(new WaitCallback(initCamera), iCtrl);
                        return new ResponseCameraControl(true, "ok");
                    }
                    else
                    {
                        return new ResponseCameraControl(false, "Target is not connected.");
                    }
                }
                else
                {
                    return new ResponseCameraControl(false, "Currently, it is not possible to connect to the target.");
                }
            }
            else if (cmd.control == "stop")
            {
                // control Stop
                if (CommonValue.CameraArray[iCtrl].IsInitialized == CommonValue.INITIALIZED)
                {
                    //camera stop
                    lock (CommonValue.CameraArray)
                    {
                        CommonValue.CameraArray[iCtrl].DeleteCamera();
                        CommonValue.CameraArray[iCtrl] = new Camera(cmd.id);
                    }
                    // The new Camera object's state is broadcast to every client right away
                    // instead of waiting for a timer tick.
                    foreach (var socket in CommonValue.SocketList.ToList())
                    {
                        string json = CommandControl.NotifyCameraState(cmd.id, CommonValue.CameraArray[iCtrl].Status);
                        sendData(socket, json, CommonValue.LOG_LEVEL_DEBUG);
                    }
                    return new ResponseCameraControl(true, "ok");
                }
                else if (CommonValue.CameraArray[iCtrl].IsInitialized == CommonValue.INITIALIZING)
                {
                    return new ResponseCameraControl(false, "Currently, it is not possible to disconnect to the target.");
                }
                else
                {
                    return new ResponseCameraControl(false, "Target is already disconnected.");
                }
            }

            // Reached only when control is neither "start" nor "stop".
            return new ResponseCameraControl(false, "Parameter error.");
        }


        /// <summary>
        /// Selects or clears the camera streamed to this client. A start stops any running image
        /// timer, points operateCameraID at cmd.id and starts a new timer; it does not check that
        /// the camera is connected, and frames that come back header-only are dropped by sendData.
        /// A stop halts the timer and sets the id to 0.
        /// </summary>
        private ResponseCommand doCameraOperate(RequestCameraOperate cmd)
        {
            ResponseCommand resp = null;

            if (cmd.operate == "start")
            {
                // stop image notify timer
                if (this.isRunningImageNotifyTimer)
                {
                    imageNotifyTimer.Stop();
                }
                this.isRunningImageNotifyTimer = false;
                this.isProcessingImageNotify = false;

                // change camera id
                this.operateCameraID = 0;
                this.operateCameraID = cmd.id;

                // re-start image notify timer
                imageNotifyTimer = new System.Timers.Timer();
                imageNotifyTimer.Elapsed += new ElapsedEventHandler(OnElapsed_ImageNotifyTimer);
                // ImageInterval from the application settings sets the frame period in
                // milliseconds.
                imageNotifyTimer.Interval = Properties.Settings.Default.ImageInterval;

                // Flags are set before Start so the first tick already sees a running, idle
                // stream.
                this.isRunningImageNotifyTimer = true;
                this.isProcessingImageNotify = false;

                imageNotifyTimer.Start();

                resp = new ResponseCommand(cmd.command, true);
            }
            else if (cmd.operate == "stop")
            {
                // stop image notify timer
                if (this.isRunningImageNotifyTimer)
                {
                    imageNotifyTimer.Stop();
                }
                this.isRunningImageNotifyTimer = false;
                this.isProcessingImageNotify = false;

                // initialize operate camera id
                this.operateCameraID = 0;

                resp = new ResponseCommand(cmd.command, true);
            }
            else
            {
                resp = new ResponseCommand(cmd.command, false);
            }

            return resp;
        }

        /// <summary>
        /// Builds a CameraSetting from only the fields the request carries. Absent fields use
        /// sentinels: null for text and arrays, 65535 for the 16-bit numbers, 0xFFFFFFFF for height
        /// and distance, 0x7FFF for angle. The first out-of-range field returns failure before
        /// anything is applied. UpdateCameraSetting then decides whether anything changed and
        /// whether a restart is needed.
        /// </summary>
        private ResponseCommand doCameraSetting(RequestCameraSetting cmd)
        {
            // Checked again here because doTrackingControl calls this method without going through
            // checkRequest(RequestCameraSetting).
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return new ResponseCommand(cmd.command, false);
            }

            CameraSetting setting = new CameraSetting(cmd.id);
            if (cmd.name != null)
            {
                setting.SetName(cmd.name);
            }
            if (cmd.ip_addr != null)
            {
                setting.SetIPAddr(cmd.ip_addr);
            }
            // For example, a zoom of 65535 is left unchanged, a value inside the configured zoom
            // range is stored, and any other value rejects the whole request.
            if (cmd.zoom != 65535)
            {
                if ((cmd.zoom >= CommonValue.CAMERA_SETTING_MIN_ZOOM) && (cmd.zoom <= CommonValue.CAMERA_SETTING_MAX_ZOOM))
                {
                    setting.SetZoom(cmd.zoom);
                }
                else
                {
                    return new ResponseCommand(cmd.command, false);
                }
            }
            if (cmd.height != 0xFFFFFFFF)
            {
                setting.SetHeight(cmd.height);
            }
            if (cmd.distance != 0xFFFFFFFF)
            {
                setting.SetDistance(cmd.distance);
            }
            // The angle sentinel is 0x7FFF (32767), not 65535, unlike the other numeric fields.
            if (cmd.angle != 0x7FFF)
            {
                if ((cmd.angle >= CommonValue.CAMERA_SETTING_MIN_ANGLE) && (cmd.angle <= CommonValue.CAMERA_SETTING_MAX_ANGLE))
                {
                    setting.SetAngle(cmd.angle);
                }
                else
                {
                    return new ResponseCommand(cmd.command, false);
                }
            }
            // Needs exactly three entries, each 0 or 1: [1,0,1] is accepted, [1,2,0] or a
            // two-entry array is rejected.
            if (cmd.angle_mode != null)
            {
                if (cmd.angle_mode.Count() != 3)
                {
                    return new ResponseCommand(cmd.command, false);
                }

                for (int i = 0; i < cmd.angle_mode.Count(); i++)
                {
                    if ((cmd.angle_mode[i] != 1) && (cmd.angle_mode[i] != 0))
                    {
                        return new ResponseCommand(cmd.command, false);
                    }
                }
                setting.SetAngleMode(cmd.angle_mode);
            }
            // Three entries, each held to the same range as the single zoom value.
            if (cmd.angle_zoom != null)
            {
                if (cmd.angle_zoom.Count() != 3)
                {
                    return new ResponseCommand(cmd.command, false);
                }
                for (int i = 0; i < cmd.angle_zoom.Count(); i++)
                {
                    if ((cmd.angle_zoom[i] < CommonValue.CAMERA_SETTING_MIN_ZOOM) || (cmd.angle_zoom[i] > CommonValue.CAMERA_SETTING_MAX_ZOOM))
                    {
                        return new ResponseCommand(cmd.command, false);
                    }
                }
                setting.SetAngleZoom(cmd.angle_zoom);
            }
            if (cmd.detection != null)
            {
                if ((cmd.detection == "auto") || (cmd.detection == "manual"))
                {
                    setting.SetDetection(cmd.detection);
                }
                else
                {
                    return new ResponseCommand(cmd.command, false);
                }
            }
            if (cmd.lost != null)
            {
                if ((cmd.lost == "home") || (cmd.lost == "none"))
                {
                    setting.SetLost(cmd.lost);
                }
                else
                {
                    return new ResponseCommand(cmd.command, false);
                }
            }
            if (cmd.lost_action_wait_sec != 65535)
            {
                if ((cmd.lost_action_wait_sec >= CommonValue.CAMERA_SETTING_MIN_LOST_ACTION_WAIT_SEC) && (cmd.lost_action_wait_sec <= CommonValue.CAMERA_SETTING_MAX_LOST_ACTION_WAIT_SEC))
                {
                    setting.SetLostActionWaitSec(cmd.lost_action_wait_sec);
                }
                else
                {
                    return new ResponseCommand(cmd.command, false);
                }
            }
            if (cmd.auto_start != 65535)
            {
                if ((cmd.auto_start == 0) || (cmd.auto_start == 1))
                {
                    setting.SetAutoStart(cmd.auto_start);
                }
                else
                {
                    return new ResponseCommand(cmd.command, false);
                }
            }
            if (cmd.sensitivity != 65535)
            {
                if ((cmd.sensitivity >= CommonValue.CAMERA_SETTING_MIN_SENSITIVITY) && (cmd.sensitivity <= CommonValue.CAMERA_SETTING_MAX_SENSITIVITY))
                {
                    setting.SetSensitivity(cmd.sensitivity);
                }
                else
                {
                    return new ResponseCommand(cmd.command, false);
                }
            }
            if (cmd.template_matching_level != 65535)
            {
                if ((cmd.template_matching_level >= CommonValue.CAMERA_SETTING_MIN_TEMPLATE_MATCHING_LEVEL) && (cmd.template_matching_level <= CommonValue.CAMERA_SETTING_MAX_TEMPLATE_MATCHING_LEVEL))
                {
                    setting.SetTemplateMatchingLevel(cmd.template_matching_level);
                }
                else
                {
                    return new ResponseCommand(cmd.command, false);
                }
            }
            // Four values in order x, y, width, height, each within the disable-area range, copied
            // into SQUAREDATA in that order.
            if (cmd.disable_area != null)
            {
                if (cmd.disable_area.Count() != 4)
                {
                    return new ResponseCommand(cmd.command, false);
                }
                for (int i = 0; i < cmd.disable_area.Count(); i++)
                {
                    if ((cmd.disable_area[i] < CommonValue.CAMERA_SETTING_MIN_DISABLE_AREA) || (cmd.disable_area[i] > CommonValue.CAMERA_SETTING_MAX_DISABLE_AREA))
                    {
                        return new ResponseCommand(cmd.command, false);
                    }
                }
                SQUAREDATA square;
                square.area_x = cmd.disable_area[0];
                square.area_y = cmd.disable_area[1];
                square.area_width = cmd.disable_area[2];
                square.area_height = cmd.disable_area[3];
                setting.SetDisableArea(square);
            }
            // Exactly two values, each within the detect-area range.
            if (cmd.detect_area != null)
            {
                if (cmd.detect_area.Count() != 2)
                {
                    return new ResponseCommand(cmd.command, false);
                }
                for (int i = 0; i < cmd.detect_area.Count(); i++)
                {
                    if ((cmd.detect_area[i] < CommonValue.CAMERA_SETTING_MIN_DETECT_AREA) || (cmd.detect_area[i] > CommonValue.CAMERA_SETTING_MAX_DETECT_AREA))
                    {
                        return new ResponseCommand(cmd.command, false);
                    }
                }
                setting.SetDetectArea(cmd.detect_area);
            }
            // An empty name is accepted as is. Any other name must contain no invalid file-name
            // characters and name an existing file in the scene folder under the roaming
            // application-data folder.
            if (cmd.scene_file_name != null)
            {
                var fName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Lorvolin\\TrackingControl\\sceneFiles\\";
                // The character test runs first, and on Windows GetInvalidFileNameChars includes
                // both path separators, so a name such as "..\x" is rejected before File.Exists is
                // reached.
                if ((cmd.scene_file_name == "") ||
                    ((cmd.scene_file_name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0) && (File.Exists(fName + cmd.scene_file_name))))
                {
                    setting.SetSceneFileName(cmd.scene_file_name);
                }
                else
                {
                    return new ResponseCommand(cmd.command, false);
                }
            }

            try
            {
                // Any exception from the update is logged and becomes a failure reply; the
                // recorded change id and restart flag are set only after a successful call.
                int result = CommonValue.CameraArray[cmd.id - 1].UpdateCameraSetting(setting);

                // Any result other than NOT_UPDATED records the id for DoProcess to broadcast and
                // rewrites the camera JSON file; REQUIRE_RESTART also arms the restart.
                if (result != CommonValue.NOT_UPDATED)
                {
                    this.settingChangedCameraID = cmd.id;

                    // reset flg on
                    if (result == CommonValue.REQUIRE_RESTART)
                    {
                        this.settingChangedCameraResetFlg = true;
                    }

                    //update json file data
                    JsonFileControl.UpdateCameraJson();
                }

                // The ack is also returned when the values matched the stored setting and nothing
                // changed.
                return new ResponseCommand(cmd.command, true);
            }
            catch (Exception ex)
            {
                CommonValue.Logger.Error(ex.Message);
                return new ResponseCommand(cmd.command, false);
            }
        }

        /// <summary>
        /// Only a manual start reaches the camera, aiming tracking at the given position; an auto
        /// start or a stop is acknowledged without a camera call. The positions are cast to ushort,
        /// which keeps the low 16 bits, so 70000 becomes 4464.
        /// </summary>
        private ResponseCommand doDetect(RequestDetect cmd)
        {
            if (cmd.process == "start")
            {
                if (cmd.mode == "manual")
                {
                    int result = CommonValue.CameraArray[cmd.id - 1].SetTrackingTargetPos((ushort)cmd.position_x, (ushort)cmd.position_y);

                    if (result == 0)
                    {
                        return new ResponseCommand(cmd.command, true);
                    }
                    else
                    {
                        return new ResponseCommand(cmd.command, false);
                    }
                }
                else
                {
                    return new ResponseCommand(cmd.command, true);
                }
            }
            else
            {
                return new ResponseCommand(cmd.command, true);
            }
        }

        /// <summary>
        /// checkRequest limits process to "start" or "stop"; start switches tracking on, stop
        /// switches it off, and a camera result of 0 means success.
        /// </summary>
        private ResponseCommand doTracking(RequestTracking cmd)
        {
            int result;

            if (cmd.process == "start")
            {
                result = CommonValue.CameraArray[cmd.id - 1].SetTrackingAction(true);
            }
            else
            {
                result = CommonValue.CameraArray[cmd.id - 1].SetTrackingAction(false);
            }

            if (result == 0)
            {
                return new ResponseCommand(cmd.command, true);
            }
            else
            {
                return new ResponseCommand(cmd.command, false);
            }
        }

        /// <summary>
        /// Loads the preset number that checkRequest already held within
        /// MIN_PRESET_VAL..MAX_PRESET_VAL.
        /// </summary>
        private ResponseCommand doPreset(RequestPreset cmd)
        {
            int result = CommonValue.CameraArray[cmd.id - 1].LoadPreset(cmd.load);

            if (result == 0)
            {
                return new ResponseCommand(cmd.command, true);
            }
            else
            {
                return new ResponseCommand(cmd.command, false);
            }
        }

        /// <summary>
        /// Sets the control centre; positions are cast to ushort, keeping the low 16 bits.
        /// </summary>
        private ResponseCommand doTarget(RequestTarget cmd)
        {
            int result = CommonValue.CameraArray[cmd.id - 1].SetControlCenterPos((ushort)cmd.position_x, (ushort)cmd.position_y);

            if (result == 0)
            {
                return new ResponseCommand(cmd.command, true);
            }
            else
            {
                return new ResponseCommand(cmd.command, false);
            }
        }

        /// <summary>
        /// Maps the four mode names to CommonValue angle codes; any other name returns failure
        /// without calling the camera.
        /// </summary>
        private ResponseCommand doAngle(RequestAngle cmd)
        {
            ushort angleMode;

            switch (cmd.mode)
            {
                case "breast":
                    angleMode = CommonValue.VAL_ANGLE_BREAST;
                    break;
                case "body":
                    angleMode = CommonValue.VAL_ANGLE_BODY;
                    break;
                case "full":
                    angleMode = CommonValue.VAL_ANGLE_FULL;
                    break;
                case "off":
                    angleMode = CommonValue.VAL_ANGLE_OFF;
                    break;
                default:
                    return new ResponseCommand(cmd.command, false);
            }

            int result = CommonValue.CameraArray[cmd.id - 1].SetAngleType(angleMode);

            if (result == 0)
            {
                return new ResponseCommand(cmd.command, true);
            }
            else
            {
                return new ResponseCommand(cmd.command, false);
            }
        }

        /// <summary>
        /// Recentres the client's pan and tilt on 50 and scales them into a speed around 0.5 with
        /// PTZ_VAL_WEIGHT: 50 maps to exactly 0.5, and 60 maps to 0.5 + 10 × PTZ_VAL_WEIGHT.
        /// </summary>
        private ResponseCommand doPTS(RequestPTS cmd)
        {
            int result;
            var pan = 0.5 + ((cmd.pan - 50.0) * CommonValue.PTZ_VAL_WEIGHT);
            var tilt = 0.5 + ((cmd.tilt - 50.0) * CommonValue.PTZ_VAL_WEIGHT);
            // Times the camera call for the debug log; the "hh" format is the 12-hour clock with
            // milliseconds.
            DateTime T1 = DateTime.Now;
            result = CommonValue.CameraArray[cmd.id - 1].SetPanTiltSpeed(pan, tilt);
            DateTime T2 = DateTime.Now;
            CommonValue.Logger.Debug("PTS-Time:" + T1.ToString("hh:mm:ss:fff") + "," + T2.ToString("hh:mm:ss:fff"));

            if (result == 0)
            {
                return new ResponseCommand(cmd.command, true);
            }
            else
            {
                return new ResponseCommand(cmd.command, false);
            }
        }

        /// <summary>
        /// A zoom speed other than 65535 wins over position and is scaled like pan and tilt, so 50
        /// is 0.5. Otherwise a position other than 65535 is divided by 100, so 25 becomes 0.25.
        /// With both absent the reply is a failure.
        /// </summary>
        private ResponseCommand doZoom(RequestZoom cmd)
        {
            int result;
            double zoom;

            if (cmd.zoom != 65535)
            {
                zoom = (0.5 + ((cmd.zoom - 50.0) * CommonValue.PTZ_VAL_WEIGHT));
                result = CommonValue.CameraArray[cmd.id - 1].SetZoomSpeed(zoom);

                if (result == 0)
                {
                    return new ResponseCommand(cmd.command, true);
                }
                else
                {
                    return new ResponseCommand(cmd.command, false);
                }
            }
            else if (cmd.position != 65535)
            {
                zoom = (double)cmd.position / 100.0;
                result = CommonValue.CameraArray[cmd.id - 1].SetZoomPosition(zoom);

                if (result == 0)
                {
                    return new ResponseCommand(cmd.command, true);
                }
                else
                {
                    return new ResponseCommand(cmd.command, false);
                }
            }
            return new ResponseCommand(cmd.command, false);
        }

        /// <summary>
        /// Saves the current camera position under the preset number checked by checkRequest.
        /// </summary>
        private ResponseCommand doRecord(RequestRecord cmd)
        {
            int result = CommonValue.CameraArray[cmd.id - 1].SavePreset(cmd.preset);

            if (result == 0)
            {
                return new ResponseCommand(cmd.command, true);
            }
            else
            {
                return new ResponseCommand(cmd.command, false);
            }
        }

        /// <summary>
        /// Any exception, including a failed cast of the camera's response object, becomes a
        /// failure response of the same type, so the client still gets a GetCameraSetting reply.
        /// </summary>
        private ResponseGetCameraSetting doGetCameraSetting(RequestGetCameraSetting cmd)
        {
            try
            {
                return (ResponseGetCameraSetting)CommonValue.CameraArray[cmd.id - 1].Setting.ResponseCommand(cmd.id);
            }
            catch
            {
                return new ResponseGetCameraSetting(false);
            }

        }

        /// <summary>
        /// Same pattern as doGetCameraSetting, built from the camera's Status instead of its
        /// Setting.
        /// </summary>
        private ResponseGetCameraState doGetCameraState(RequestGetCameraState cmd)
        {
            try
            {
                return (ResponseGetCameraState)CommonValue.CameraArray[cmd.id - 1].Status.ResponseCommand(cmd.id);
            }
            catch
            {
                return new ResponseGetCameraState(false);
            }
        }

        /// <summary>
        /// Runs checkRequest again so an invalid id yields a header-only frame instead of reading
        /// the camera array.
        /// </summary>
        private byte[] doGetThumbnail(RequestGetThumbnail cmd)
        {
            return createImageCommandData(cmd.command, cmd.id, checkRequest(cmd));
        }


        /// <summary>
        /// Turns tracking on or off in two steps. It stores detection "auto" or "manual" through
        /// doCameraSetting, which can record a setting change that DoProcess broadcasts afterwards,
        /// then sets the camera's tracking action. The tracking action runs whatever the setting
        /// step returned; the ack requires both the setting reply value "ack" and a camera result
        /// of 0.
        /// </summary>
        private ResponseCommand doTrackingControl(RequestTrackingControl cmd)
        {
            int result;

            RequestCameraSetting reqSet = new RequestCameraSetting();
            reqSet.id = cmd.id;
            ResponseCommand rslt;

            if (cmd.enable == "on")
            {
                reqSet.detection = "auto";
                rslt = doCameraSetting(reqSet);
                result = CommonValue.CameraArray[cmd.id - 1].SetTrackingAction(true);
            }
            else
            {
                reqSet.detection = "manual";
                rslt = doCameraSetting(reqSet);
                result = CommonValue.CameraArray[cmd.id - 1].SetTrackingAction(false);
            }

            if ((result == 0) && (rslt.value == "ack"))
            {
                return new ResponseCommand(cmd.command, true);
            }
            else
            {
                return new ResponseCommand(cmd.command, false);
            }
        }

        /// <summary>
        /// Writes the request's content as UTF-8 into the scene folder, creating the folder first.
        /// An existing file of that name is overwritten, and any exception becomes a failure reply.
        /// </summary>
        private ResponseCommand doRegisterSceneFile(RequestRegisterSceneFile cmd)
        {
            try
            {
                var dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    CommonValue.SCENE_FILE_FOLDER_PATH;
                if (!(Directory.Exists(dir)))
                {
                    Directory.CreateDirectory(dir);
                }
                // File exist -> over write
                var sw = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    CommonValue.SCENE_FILE_FOLDER_PATH + Path.GetFileName(cmd.name), false, Encoding.UTF8);
                sw.Write(cmd.content);
                sw.Close();
                return new ResponseCommand(cmd.command, true);
            }
            catch
            {
                return new ResponseCommand(cmd.command, false);
            }
        }

        /// <summary>
        /// With resp false the result is only the 32-byte header, which DoProcess sends as an empty
        /// reply for an invalid id.
        /// </summary>
        private byte[] doGetImage(RequestGetImage cmd, Boolean resp)
        {
            return createImageCommandData(cmd.command, cmd.id, resp);
        }

        /// <summary>
        /// Builds one binary frame. It starts with a 32-byte ASCII key padded with zero bytes. With
        /// resp true it adds a two-digit ASCII camera id, zoom, pattern and tracking-area bytes,
        /// plus face and upper-body areas for ImageDebug, then the raw image buffer. Missing zoom,
        /// a failed image update or resp false return the header alone; an unknown command name
        /// returns null.
        /// </summary>
        private byte[] createImageCommandData(String cmdName, ushort cameraId, Boolean resp)
        {
            ushort tmpId = (ushort)(cameraId - 1);

            string key;

            if (cmdName == "Image")
            {
                key = "notify,Image";
            }
            else if (cmdName == "ImageDebug")
            {
                key = "notify,ImageDebug";
            }
            else if (cmdName == "GetImage")
            {
                key = "response,GetImage";
            }
            else if (cmdName == "GetThumbnail")
            {
                key = "response,GetThumbnail";
            }
            else
            {
                return null;
            }

            // Padding is 32 minus the key length: "response,GetImage" has 17 characters, so 15
            // zero bytes follow. The longest key, "response,GetThumbnail", has 21 characters, and
            // a key over 32 would make the array size negative and throw.
            byte[] header = Encoding.ASCII.GetBytes(key).Concat(new byte[32 - key.Length]).ToArray();

            if (!resp)
            {
                return header;
            }

            // create response-data
            byte[] cameraID = Encoding.ASCII.GetBytes(cameraId.ToString("00"));
            byte[] zoom = CommonValue.CameraArray[tmpId].GetZoom();
            imageProcTimeLog[1] = DateTime.Now;

            if (zoom == null)
            {
                return header;
            }

            // update image data
            if (CommonValue.CameraArray[tmpId].UpdateCameraImageData() != 0)
            {
                return header;
            }
            imageProcTimeLog[2] = DateTime.Now;
            byte[] pattern = CommonValue.CameraArray[tmpId].GetPattern();
            byte[] trackingArea = CommonValue.CameraArray[tmpId].GetTrackingArea();
            byte[] faceArea = CommonValue.CameraArray[tmpId].GetFaceArea();
            byte[] upperBodyArea = CommonValue.CameraArray[tmpId].GetUpperBodyArea();

            // create response command
            byte[] command;

            if (cmdName == "ImageDebug")
            {
                command = header.Concat(cameraID).Concat(zoom).Concat(pattern).Concat(trackingArea).Concat(faceArea).Concat(upperBodyArea).ToArray();
            }
            else
            {
                command = header.Concat(cameraID).Concat(zoom).Concat(pattern).Concat(trackingArea).ToArray();
            }


            int commandSize = command.Length;
            // ImageBufferLength decides how many bytes of ImageBuffer follow the command part.
            int imageSize = (int)CommonValue.CameraArray[tmpId].ImageBufferLength;

            byte[] dataArray = new byte[commandSize + imageSize];
            // The element type is byte, so size is 1 and the first copy moves exactly commandSize
            // bytes.
            int size = Marshal.SizeOf(dataArray.GetType().GetElementType());

            Buffer.BlockCopy(command, 0, dataArray, 0, commandSize * size);
            Buffer.BlockCopy(CommonValue.CameraArray[tmpId].ImageBuffer, 0, dataArray, commandSize, imageSize);
            imageProcTimeLog[3] = DateTime.Now;

            return dataArray;
        }

        /// <summary>
        /// Sends camera id's current setting as JSON to one socket; callers loop over sockets when
        /// a broadcast is needed.
        /// </summary>
        private void sendNotifyCameraSetting(UInt16 id, IWebSocketConnection socket)
        {
            string json = CommandControl.NotifyCameraSetting(id, CommonValue.CameraArray[id - 1].Setting);
            sendData(socket, json, CommonValue.LOG_LEVEL_INFO);
        }

        /// <summary>
        /// With initFlag true the state is always sent; otherwise it is sent only when its JSON
        /// text differs from the last one sent to this client, which is then updated.
        /// </summary>
        private void sendNotifyApplicationState(IWebSocketConnection socket, bool initFlag)
        {
            string json = CommandControl.NotifyApplicationState();

            if (initFlag == true)
            {
                sendData(socket, json, CommonValue.LOG_LEVEL_INFO);
                this.lastAppStateJson = json;
            }
            else
            {
                if (this.lastAppStateJson != json)
                {
                    sendData(socket, json, CommonValue.LOG_LEVEL_INFO);
                    this.lastAppStateJson = json;
                }
            }
        }

        /// <summary>
        /// Sends one frame of operateCameraID to this client per tick and skips a tick while the
        /// previous one is still running. Any exception, including a bad camera index, is logged,
        /// and the finally block always clears the busy flag so later ticks continue.
        /// </summary>
        private void OnElapsed_ImageNotifyTimer(Object sender, ElapsedEventArgs e)
        {
            if (this.isProcessingImageNotify)
            {
                return;
            }

            try
            {
                this.isProcessingImageNotify = true;

                imageProcTimeLog[0] = DateTime.Now;
                // target socket
                IWebSocketConnection socket = CommonValue.SocketList.Find(s => s.ConnectionInfo.Id == this.socketID);

                // A camera whose CheckDebugName is true gets the ImageDebug frame with face and
                // upper-body areas; any other gets the plain Image frame.
                if (CommonValue.CameraArray[operateCameraID - 1].CheckDebugName() == false)
                {
                    sendData(socket, "notify", createImageCommandData("Image", this.operateCameraID, true), CommonValue.LOG_LEVEL_DEBUG);
                }
                else
                {
                    sendData(socket, "notify", createImageCommandData("ImageDebug", this.operateCameraID, true), CommonValue.LOG_LEVEL_DEBUG);
                }
            }
            catch
            {
                CommonValue.Logger.Error("Image Notify Failed...");
            }
            finally
            {
                this.isProcessingImageNotify = false;
            }
        }

        /// <summary>
        /// Each tick sends this client a changed application state, replaces cameras that lost
        /// connection, and refreshes every camera's status. A camera state that differs from this
        /// instance's last JSON, or is reported as updated, goes to every socket. When the status
        /// update also asks for a settings save, the JSON file is rewritten and that camera's
        /// setting is broadcast. Exceptions are logged, and the busy flag is cleared in finally.
        /// </summary>
        private void OnElapsed_StateNotifyTimer(Object sender, ElapsedEventArgs e)
        {
            if (this.isProcessingStateNotify)
            {
                return;
            }

            try
            {
                this.isProcessingStateNotify = true;

                // target socket
                IWebSocketConnection socket = CommonValue.SocketList.Find(s => s.ConnectionInfo.Id == this.socketID);

                // application state notify
                sendNotifyApplicationState(socket, false);

                // every client's timer runs this check, so one at a time finalizes and replaces a camera
                lock (CommonValue.CameraArray)
                {
                    for (var i = 0; i < CommonValue.CameraArray.Count(); i++)
                    {
                        // Only INITIALIZED cameras are checked; one whose GetConnected is false is
                        // logged, deleted and replaced with a fresh Camera for the same id.
                        if (CommonValue.CameraArray[i].IsInitialized == CommonValue.INITIALIZED)
                        {
                            // detect error
                            if (!CommonValue.CameraArray[i].GetConnected())
                            {
                                CommonValue.Logger.Warn("Detected Camera Communication Error : id = " + (i + 1).ToString());
                                CommonValue.CameraArray[i].DeleteCamera();
                                CommonValue.CameraArray[i] = new Camera((ushort)(i + 1));
                            }
                        }
                    }
                }

                for (var i = 0; i < CommonValue.CameraArray.Count(); i++)
                {
                    UInt16 id = (ushort)(i + 1);

                    // The returned value can carry REQUIRE_SETTING_UPDATE added on top of the
                    // change code. Values at or above it set the save marker, and subtracting it
                    // leaves the code compared with UPDATED.
                    int flagChanged = CommonValue.CameraArray[i].UpdateCameraStatus();
                    int flagSaveSettingFile;
                    if (flagChanged >= CommonValue.REQUIRE_SETTING_UPDATE)
                    {
                        flagChanged -= CommonValue.REQUIRE_SETTING_UPDATE;
                        flagSaveSettingFile = 0x01;
                    }
                    else
                    {
                        flagSaveSettingFile = 0x00;
                    }

                    string json = CommandControl.NotifyCameraState(id, CommonValue.CameraArray[i].Status);

                    // It is updated or it changed from the previous
                    if ((flagChanged == CommonValue.UPDATED) || (this.lastUpdatedStateJson[i] != json))
                    {
                        foreach (var sockets in CommonValue.SocketList.ToList())
                        {
                            sendData(sockets, json, CommonValue.LOG_LEVEL_DEBUG);
                        }
                        this.lastUpdatedStateJson[i] = json;
                    }

                    if (flagSaveSettingFile == 0x01)
                    {
                        // The JSON file is written before the setting broadcast, so clients are
                        // told only after the stored file holds the new values.
                        JsonFileControl.UpdateCameraJson();
                        var cameraId = (ushort)(i + 1);
                        foreach (var sockets in CommonValue.SocketList.ToList())
                        {
                            // camera setting notify
                            sendNotifyCameraSetting(cameraId, sockets);
                        }
                    }
                }
            }
            catch
            {
                CommonValue.Logger.Error("State Notify Failed...");
            }
            finally
            {
                this.isProcessingStateNotify = false;
            }
        }

        /// <summary>
        /// Runs on a pool thread with the zero-based index boxed as param, and starts the camera
        /// only if it is still NOT_INITIALIZED when the work item runs.
        /// </summary>
        private void initCamera(object param)
        {
            if (CommonValue.CameraArray[(int)param].IsInitialized == CommonValue.NOT_INITIALIZED)
            {
                CommonValue.CameraArray[(int)param].InitCamera();
            }
        }

        /// <summary>
        /// Counts connected cameras into LicenseCountUsing as a side effect and returns true when
        /// that count has reached or passed LicenseCountAvailable.
        /// </summary>
        private bool checkLisenceCount()
        {
            Byte trans = 0;

            for (int i = 0; i < CommonValue.CameraArray.Count(); i++)
            {
                if (CommonValue.CameraArray[i].GetConnected())
                {
                    trans++;
                }
            }

            CommonValue.LicenseCountUsing = trans;

            if (CommonValue.LicenseCountUsing >= CommonValue.LicenseCountAvailable)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Sends text only when the connection reports IsAvailable and then logs it at the
        /// requested level; a level outside the five handled values sends without logging. An
        /// unavailable socket is only warned about.
        /// </summary>
        private void sendData(IWebSocketConnection socket, String json, ushort logLevel)
        {
            if (socket.IsAvailable)
            {
                socket.Send(json);

                switch (logLevel)
                {
                    case CommonValue.LOG_LEVEL_INFO:
                        CommonValue.Logger.Info("Data Send : " + json);
                        break;
                    case CommonValue.LOG_LEVEL_WARN:
                        CommonValue.Logger.Warn("Data Send : " + json);
                        break;
                    case CommonValue.LOG_LEVEL_ERROR:
                        CommonValue.Logger.Error("Data Send : " + json);
                        break;
                    case CommonValue.LOG_LEVEL_FATAL:
                        CommonValue.Logger.Fatal("Data Send : " + json);
                        break;
                    case CommonValue.LOG_LEVEL_DEBUG:
                        CommonValue.Logger.Debug("Data Send : " + json);
                        break;
                }
            }
            else
            {
                CommonValue.Logger.Warn("Cannot Send String Data(socket unavailable)");
            }
        }

        /// <summary>
        /// Binary send. Null data is refused. A notify frame of 32 bytes or fewer holds only the
        /// header and is silently dropped, while a response frame is always sent. Any other type is
        /// refused. The log line prints the four shared imageProcTimeLog stamps, so the first one
        /// comes from the most recent image timer tick.
        /// </summary>
        void sendData(IWebSocketConnection socket, String commandType, Byte[] data, ushort logLevel)
        {
            if (data == null)
            {
                CommonValue.Logger.Warn("Cannot Send Binary Data(Data is null)");
                return;
            }

            if (commandType == "notify")
            {
                // header only, no image data
                if (data.Length <= 32)
                {
                    return;
                }
            }
            else if (commandType == "response")
            {
                // nothing to do
            }
            else
            {
                //error
                CommonValue.Logger.Warn("Invalid Command Type");
                return;
            }

            if (socket.IsAvailable)
            {
                socket.Send(data);

                string strLog;

                strLog = "Data Send : [Binary]" + imageProcTimeLog[0].ToString("hh:mm:ss:fff") + "," +
                         imageProcTimeLog[1].ToString("hh:mm:ss:fff") + "," +
                         imageProcTimeLog[2].ToString("hh:mm:ss:fff") + "," +
                         imageProcTimeLog[3].ToString("hh:mm:ss:fff");

                switch (logLevel)
                {
                    case CommonValue.LOG_LEVEL_INFO:
                        CommonValue.Logger.Info(strLog);
                        break;
                    case CommonValue.LOG_LEVEL_WARN:
                        CommonValue.Logger.Warn(strLog);
                        break;
                    case CommonValue.LOG_LEVEL_ERROR:
                        CommonValue.Logger.Error(strLog);
                        break;
                    case CommonValue.LOG_LEVEL_FATAL:
                        CommonValue.Logger.Fatal(strLog);
                        break;
                    case CommonValue.LOG_LEVEL_DEBUG:
                        CommonValue.Logger.Debug(strLog);
                        break;
                }
            }
            else
            {
                CommonValue.Logger.Warn("Cannot Send Binary Data(socket unavailable)");
            }
        }

        /// <summary>
        /// Every checkRequest overload keeps camera ids within 1..CameraArray.Count(). This one
        /// also accepts control values of "start" or "stop" only.
        /// </summary>
        private bool checkRequest(RequestCameraControl cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            if ((cmd.control != "start") && (cmd.control != "stop"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Limits operate to "start" or "stop" so doCameraOperate's failure branch is reached only
        /// by internal callers.
        /// </summary>
        private bool checkRequest(RequestCameraOperate cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            if ((cmd.operate != "start") && (cmd.operate != "stop"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refuses a camera that is INITIALIZING, and refuses a request whose fields all hold their
        /// absent sentinels. Value ranges are checked later in doCameraSetting.
        /// </summary>
        private bool checkRequest(RequestCameraSetting cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            if (CommonValue.CameraArray[cmd.id - 1].IsInitialized == CommonValue.INITIALIZING)
            {
                return false;
            }

            if ((cmd.name == null) &&
                (cmd.ip_addr == null) &&
                (cmd.zoom == 0xFFFF) &&
                (cmd.height == 0xFFFFFFFF) &&
                (cmd.distance == 0xFFFFFFFF) &&
                (cmd.angle == 0x7FFF) &&
                (cmd.angle_mode == null) &&
                (cmd.angle_zoom == null) &&
                (cmd.detection == null) &&
                (cmd.lost == null) &&
                (cmd.lost_action_wait_sec == 0xFFFF) &&
                (cmd.auto_start == 0xFFFF) &&
                (cmd.sensitivity == 0xFFFF) &&
                (cmd.template_matching_level == 0xFFFF) &&
                (cmd.disable_area == null) &&
                (cmd.detect_area == null) &&
                (cmd.scene_file_name == null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Valid when process is start or stop and mode is "auto", or "manual" with both positions
        /// given (not 0xFFFFFFFF); any other mode is refused.
        /// </summary>
        private bool checkRequest(RequestDetect cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            if ((cmd.process != "start") && (cmd.process != "stop"))
            {
                return false;
            }

            if (cmd.mode == "auto")
            {
                return true;
            }
            else if (cmd.mode == "manual")
            {
                if ((cmd.position_x == 0xFFFFFFFF) || (cmd.position_y == 0xFFFFFFFF))
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The preset number must lie within MIN_PRESET_VAL..MAX_PRESET_VAL.
        /// </summary>
        private bool checkRequest(RequestPreset cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            if ((cmd.load < CommonValue.MIN_PRESET_VAL) || (cmd.load > CommonValue.MAX_PRESET_VAL))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the four names doAngle maps are accepted.
        /// </summary>
        private bool checkRequest(RequestAngle cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            if ((cmd.mode != "breast") && (cmd.mode != "body") && (cmd.mode != "full") && (cmd.mode != "off"))
            {
                return false;
            }

            return true;
        }

        private bool checkRequest(RequestTracking cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            if ((cmd.process != "start") && (cmd.process != "stop"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both positions must be present, not 0xFFFFFFFF, before doTarget casts them to ushort.
        /// </summary>
        private bool checkRequest(RequestTarget cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            if ((cmd.position_x == 0xFFFFFFFF) || (cmd.position_y == 0xFFFFFFFF))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pan and tilt must each lie within MIN_PTZ_VAL..MAX_PTZ_VAL before doPTS scales them.
        /// </summary>
        private bool checkRequest(RequestPTS cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            if ((cmd.pan < CommonValue.MIN_PTZ_VAL) || (cmd.pan > CommonValue.MAX_PTZ_VAL))
            {
                return false;
            }

            if ((cmd.tilt < CommonValue.MIN_PTZ_VAL) || (cmd.tilt > CommonValue.MAX_PTZ_VAL))
            {
                return false;
            }

            return true;
        }

        private bool checkRequest(RequestRecord cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            if ((cmd.preset < CommonValue.MIN_PRESET_VAL) || (cmd.preset > CommonValue.MAX_PRESET_VAL))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes when zoom is within the PTZ range, or otherwise when position is within
        /// MIN_ZOOM_POS..MAX_ZOOM_POS; only both out of range fails.
        /// </summary>
        private bool checkRequest(RequestZoom cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            if ((cmd.zoom < CommonValue.MIN_PTZ_VAL) || (cmd.zoom > CommonValue.MAX_PTZ_VAL))
            {
                if ((cmd.position < CommonValue.MIN_ZOOM_POS) || (cmd.position > CommonValue.MAX_ZOOM_POS))
                {
                    return false;
                }
            }

            return true;
        }

        private bool checkRequest(RequestGetCameraSetting cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            return true;
        }

        private bool checkRequest(RequestGetCameraState cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            return true;
        }

        private bool checkRequest(RequestGetThumbnail cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            return true;
        }

        private bool checkRequest(RequestGetImage cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// enable must be "on" or "off"; doTrackingControl treats anything but "on" as off.
        /// </summary>
        private bool checkRequest(RequestTrackingControl cmd)
        {
            if ((cmd.id <= 0) || (cmd.id > CommonValue.CameraArray.Count()))
            {
                return false;
            }

            if ((cmd.enable != "on") && (cmd.enable != "off"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs only non-null name and content; there is no camera id to check, and the name is
        /// reduced to its file part when written.
        /// </summary>
        private bool checkRequest(RequestRegisterSceneFile cmd)
        {
            if ((cmd.name != null) && (cmd.content != null))
            {
                return true;
            }

            return false;
        }

    }
}
