/*
 * Holds the constants shared by the tracking program and the static state the other classes read.
 * The constants cover command and type strings, parameter values, value ranges, folder paths and
 * return codes. The state includes the logger, the open sockets, the camera array and the
 * application version bytes. Apart from CAMERA_NAME_DEBUG, the static fields keep their defaults
 * until other code assigns them. CameraSetting needs Logger and CameraJsonFilePath set first, and
 * ComWebApp creates SocketList.
 */
using System;
using System.Collections.Generic;
using Fleck;
using log4net;

namespace TrackingControl
{
    /// <summary>
    /// A value type, so assigning it copies all four members. CameraSetting moves it to and from
    /// JSON as a four-element array in the order x, y, width, height.
    /// </summary>
    public struct SQUAREDATA             // 追尾除外エリア格納用構造体
    {
        public Int32 area_x;      // 除外エリア(矩形)の左上座標(X座標)
        public Int32 area_y;      // 除外エリア(矩形)の左上座標(Y座標)
        public Int32 area_width;  // 除外エリア(矩形)の幅
        public Int32 area_height; // 除外エリア(矩形)の高さ
    }

    public class CommonValue
    {
        /*--------------------
            Constant ValueS
         ------------------- */
        /* 動作モード */
        public const int EXEC_MODE_LOCAL = 0;
        public const int EXEC_MODE_SERVER = 1;

        /* log4net Level */
        public const ushort LOG_LEVEL_NULL = 0;
        public const ushort LOG_LEVEL_INFO = 1;
        public const ushort LOG_LEVEL_WARN = 2;
        public const ushort LOG_LEVEL_ERROR = 3;
        public const ushort LOG_LEVEL_FATAL = 4;
        public const ushort LOG_LEVEL_DEBUG = 5;

        /* 通信用コマンド系 */
        /* コマンドタイプ */
        public const string TYPE_NULL = "null";
        public const string TYPE_REQUEST = "request";
        public const string TYPE_RESPONSE = "response";
        public const string TYPE_NOTIFY = "notify";

        /* コマンド */
        public const string CMD_NULL = "null";
        public const string CMD_APPLICATION_STATE = "ApplicationState";
        public const string CMD_CAMERA_SETTING = "CameraSetting";
        public const string CMD_CAMERA_STATE = "CameraState";
        public const string CMD_CAMERA_OPERATE = "CameraOperate";
        public const string CMD_CAMERA_CONTROL = "CameraControl";
        public const string CMD_PRESET = "Preset";
        public const string CMD_DETECT = "Detect";
        public const string CMD_TRACKING = "Tracking";
        public const string CMD_TARGET = "Target";
        public const string CMD_ANGLE = "Angle";
        public const string CMD_PTS = "PTS";
        public const string CMD_ZOOM = "Zoom";
        public const string CMD_RECORD = "Record";
        public const string CMD_THUMBNAIL = "Thumbnail";
        public const string CMD_IMAGE = "Image";
        public const string CMD_IMAGE_DEBUG = "ImageDebug";
        public const string CMD_GET_CAMERA_SETTING = "GetCameraSetting";
        public const string CMD_GET_CAMERA_STATE = "GetCameraState";
        public const string CMD_GET_THUMBNAIL = "GetThumbnail";
        public const string CMD_GET_IMAGE = "GetImage";
        public const string CMD_TRACKING_CONTROL = "TrackingControl";
        public const string CMD_REGISTER_SCENE_FILE = "RegisterSceneFile";

        /* 応答用コマンド */
        public const string CMD_ACK = "ack";
        public const string CMD_NACK = "nack";
        /* パラメータ */
        /* Disable用 */
        public const string PARAM_START = "start";
        public const string PARAM_STOP = "stop";
        /* Mode用 */
        public const string PARAM_MODE_AUTO = "auto";
        public const string PARAM_MODE_MANUAL = "manual";
        /* Behavior用 */
        public const string PARAM_LOST_HOME = "home";
        public const string PARAM_LOST_NONE = "none";
        /* Tracking用, Record用 */
        public const ushort PARAM_ON = 1;
        public const ushort PARAM_OFF = 0;
        /* Angle用 */
        public const string PARAM_ANGLE_BREAST = "breast";
        public const string PARAM_ANGLE_BODY = "body";
        public const string PARAM_ANGLE_FULL = "full";
        public const string PARAM_ANGLE_OFF = "off";
        /* CameraLib Angle Param */
        public const ushort VAL_ANGLE_BREAST = 0;
        public const ushort VAL_ANGLE_BODY = 1;
        public const ushort VAL_ANGLE_FULL = 2;
        public const ushort VAL_ANGLE_OFF = 3;
        public const double VAL_ANGLE_AUTO = 255.0f;
        /* Zoom用 */
        public const string PARAM_ENABLE_ON = "on";
        public const string PARAM_ENABLE_OFF = "off";

        /* Speed値 */
        public const ushort MIN_PTZ_VAL = 1;
        public const ushort MAX_PTZ_VAL = 99;
        /* ズーム値 */
        public const ushort MIN_ZOOM_POS = 0;
        public const ushort MAX_ZOOM_POS = 100;
        /* 変換比率 */
        public const double PTZ_VAL_WEIGHT = 0.01;

        /* プリセット系 */
        public const ushort PRESET_HOME = 0;
        public const ushort PRESET_POS1 = 1;
        public const ushort PRESET_POS2 = 2;
        /* 値範囲 */
        public const ushort MIN_PRESET_VAL = 0;
        public const ushort MAX_PRESET_VAL = 2;

        /* camera.json設定ファイルのパス
            基本フォルダ：myDocuments
            応用フォルダ：myDocuments + フォルダパス
            Lorvolin\TrackingControl\camera.json */

        /* カメラ設定ファイルのフォルダパス(myDocuments以降) */
        public const string CAMERA_SETTING_FOLDER_PATH = @"\Lorvolin\TrackingControl\";
        /* シーンファイル保存のフォルダパス */
        public const string SCENE_FILE_FOLDER_PATH = @"\Lorvolin\TrackingControl\sceneFiles\";
        /* カメラ設定ファイル名 */
        public const string CAMERA_SETTING_FILE_NAME = @"camera.json";

        /* カメラ設定値の範囲 */
        public const ushort CAMERA_SETTING_MIN_ZOOM = 0;
        public const ushort CAMERA_SETTING_MAX_ZOOM = 100;
        public const short CAMERA_SETTING_MIN_ANGLE = -90;
        public const short CAMERA_SETTING_MAX_ANGLE = 90;
        public const ushort CAMERA_SETTING_MIN_LOST_ACTION_WAIT_SEC = 1;
        public const ushort CAMERA_SETTING_MAX_LOST_ACTION_WAIT_SEC = 30;
        public const ushort CAMERA_SETTING_MIN_SENSITIVITY = 1;
        public const ushort CAMERA_SETTING_MAX_SENSITIVITY = 10;
        public const ushort CAMERA_SETTING_MIN_TEMPLATE_MATCHING_LEVEL = 1;
        public const ushort CAMERA_SETTING_MAX_TEMPLATE_MATCHING_LEVEL = 10;
        public const ushort CAMERA_SETTING_MIN_DISABLE_AREA = 0;
        public const ushort CAMERA_SETTING_MAX_DISABLE_AREA = 4096;
        public const ushort CAMERA_SETTING_MIN_DETECT_AREA = 0;
        public const ushort CAMERA_SETTING_MAX_DETECT_AREA = 4096;

        /* Status Define */
        public const int NOT_UPDATED = 0;
        public const int UPDATED = 1;
        public const int REQUIRE_RESTART = 2;
        public const int REQUIRE_SETTING_UPDATE = 10;

        /* Camera Init State */
        public const ushort NOT_INITIALIZED = 0;
        public const ushort INITIALIZED = 1;
        public const ushort INITIALIZING = 2;

        /* ReturnCode */
        public const int E_NOERROR = 0;                  /* 正常終了 */
        public const int E_FAILED = (-1);                /* 一般的なエラー */
        public const int E_BUSY = (-2);                  /* 処理中 */
        public const int E_INVALID_ARG = (-3);           /* 無効な引数 */
        public const int E_INSUFFICIENT_BUFFER = (-4);   /* バッファ不足 */
        public const int E_NO_CAMERA_CONNECTION = (-5);  /* 対応カメラとの通信未確立 */
        public const int E_NO_CAMERA_IPSTREAM = (-6);    /* 動画ストリーム未取得 */
        public const int E_REQUEST_REFUSED = (-7);       /* API実行が棄却された */
        public const int E_INSUFFICIENT_MEMORY = (-8);   /* メモリ不足 */
        public const int E_NG = (-99);                   /* 想定NG */

        /*------------------
            Values
         * --------------- */
        public static ILog Logger;
        /// <summary>
        /// The ComWebApp constructor creates this list empty, and ComWebApp adds and removes
        /// connections while holding its lock on the process list.
        /// </summary>
        public static List<IWebSocketConnection> SocketList;
        /// <summary>
        /// ComWebApp sets this to true each time a connection opens.
        /// </summary>
        public static bool InitialConnectionFlag;
        /// <summary>
        /// Its length becomes the total field of each camera setting command CameraSetting builds,
        /// cast to ushort.
        /// </summary>
        public static Camera[] CameraArray;
        public static CAutoTrackingLib_Wrapper ActivateCheckLib;
        /// <summary>
        /// CommandControl copies AppActivate and the six version bytes as they stand into the
        /// application state notify.
        /// </summary>
        public static byte AppActivate;
        public static byte LicenseCountAvailable;
        public static byte LicenseCountUsing;
        public static byte AppVerTrackingMajor;
        public static byte AppVerTrackingMinor;
        public static byte AppVerTrackingBuild;
        public static byte AppVerLibraryMajor;
        public static byte AppVerLibraryMinor;
        public static byte AppVerLibraryBuild;
        /// <summary>
        /// Each CameraSetting constructor reads this file as Shift_JIS text, so it must be set
        /// before the first one is built.
        /// </summary>
        public static string CameraJsonFilePath;
        /* Debug */
        public static string CAMERA_NAME_DEBUG = "CameraDebug";
    }
}
