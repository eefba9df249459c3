/*
 * Holds one camera's tracking settings, loads them from the camera settings file and turns them
 * back into outgoing command objects. The constructor reads the file line by line, parses each
 * line as a NotifyCameraSetting and copies the first entry whose id matches. It sets Enable only
 * when every check passes. The Set methods overwrite single fields in place. NotifyCommand and
 * ResponseCommand build a notify or a get-response object through constructData, and CheckValues
 * compares two instances field by field. The constructor creates the arrays AngleMode, AngleZoom
 * and DetectArea, and the array setters and constructData expect them to exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using log4net;

namespace TrackingControl
{
    /// <summary>
    /// Enable tells whether the constructor found a complete entry for its id. When it is false,
    /// fields copied before the failing check keep their values and the rest stay at their
    /// defaults.
    /// </summary>
    public class CameraSetting
    {
        /* カメラ設定項目 */
        public bool Enable;                     // 有効/無効
        public string Name;                     // 名称
        public string IpAddress;                // IPアドレス
        public ushort MaxZoom;                  // ズーム上限値
        public uint PositionHeight;             // カメラ設置高さ
        public uint PositionDistance;           // カメラ設置距離
        public Int16 PositionAngle;             // カメラ設置角度
        /// <summary>
        /// Built from the file's 0/1 array, one entry per element; only 1 counts as true.
        /// </summary>
        public bool[] AngleMode;                // アングルモード
        public ushort[] AngleZoom;              // アングルズーム
        public string Detection;                // 検出部位
        public string Lost;                     // 追尾ロスト時の動作
        public ushort LostActionWaitSec;        // 待ち秒数
        public bool AutoStart;                  // 自動追尾開始
        public ushort Sensitivity;              // 検出感度
        public ushort TemplateMatchingLevel;    // テンプレートマッチングしきい値
        /// <summary>
        /// A SQUAREDATA struct held by value, so the constructor can set its members one by one and
        /// SetDisableArea stores a copy.
        /// </summary>
        public SQUAREDATA DisableArea;          // 除外座標(左上(x座標, y座標, 幅, 高さ))
        /// <summary>
        /// Holds exactly two values when loaded from the file; any other length makes the
        /// constructor reject the entry.
        /// </summary>
        public int[] DetectArea;                // 検知座標
        public string SceneFileName;            // シーンファイル名
        
        /* Contructor */
        public CameraSetting(ushort id)
        {
            // Any failure, including a missing file or no matching id, ends in the outer catch.
            // That catch clears Enable and logs the message instead of throwing to the caller.
            try
            {
                // The file is read as Shift_JIS text with one JSON object per line.
                // CommonValue.CameraJsonFilePath must be set before any CameraSetting is built.
                using (StreamReader sr = new StreamReader(CommonValue.CameraJsonFilePath, Encoding.GetEncoding("Shift_JIS")))
                {
                    JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                    NotifyCameraSetting json = null;
                    while (!sr.EndOfStream)
                    {
                        string readData = sr.ReadLine();
                        // A line that fails to parse, or parses to null so that reading json.id
                        // throws, is logged by the inner catch, and the scan moves on to the next
                        // line.
                        try
                        {
                            json = (NotifyCameraSetting)jsonSerializer.Deserialize(readData, typeof(NotifyCameraSetting));
                            // Only the first line with this id is used: every path inside this
                            // branch returns, so later lines with the same id are never examined.
                            if (json.id == id)
                            {
                                // The entry is rejected if any string or array is missing or any
                                // number equals the largest value of its type. That is 0xffff for
                                // the ushort fields, including auto_start, 0xffffffff for height
                                // and distance, and 0x7fff for the Int16 angle.
                                if (json.name == null || json.ip_addr == null || json.zoom == 0xffff ||
                                    json.height == 0xffffffff || json.distance == 0xffffffff || json.angle == 0x7fff ||
                                    json.angle_mode == null || json.angle_zoom == null || json.detection == null || json.lost == null ||
                                    json.lost_action_wait_sec == 0xffff || json.auto_start == 0xffff || json.sensitivity == 0xffff ||
                                    json.template_matching_level == 0xffff || json.disable_area == null ||
                                    json.detect_area == null || json.scene_file_name == null)
                                {
                                    Enable = false;
                                    CommonValue.Logger.Error("camera.json is invalid");
                                    // Returning here leaves every field except Enable unassigned,
                                    // since no copy has happened yet.
                                    return;
                                }
                                Name = json.name;
                                IpAddress = json.ip_addr;
                                MaxZoom = json.zoom;
                                PositionHeight = json.height;
                                PositionDistance = json.distance;
                                PositionAngle = json.angle;
                                AngleMode = new bool[json.angle_mode.Count()];
                                for (int i = 0; i < AngleMode.Count(); i++)
                                {
                                    // Only 1 maps to true; 0, 2 or any other value becomes false.
                                    // Example: [1, 0, 2] gives [true, false, false].
                                    AngleMode[i] = (json.angle_mode[i] == 1) ? true : false;
                                }
                                // AngleZoom gets its own array, filled element by element from the
                                // parsed one.
                                AngleZoom = new ushort[json.angle_zoom.Count()];
                                for (int i = 0; i < AngleZoom.Count(); i++)
                                {
                                    AngleZoom[i] = json.angle_zoom[i];
                                }
                                Detection = json.detection;
                                Lost = json.lost;
                                LostActionWaitSec = json.lost_action_wait_sec;
                                // Same rule as for angle modes: only 1 gives true, so a stored 2
                                // turns auto start off.
                                AutoStart = (json.auto_start == 1) ? true : false;
                                Sensitivity = json.sensitivity;
                                TemplateMatchingLevel = json.template_matching_level;
                                // disable_area must hold exactly four values in the order x, y,
                                // width, height. Any other length rejects the entry after the
                                // fields above have already been copied.
                                if (json.disable_area.Length == 4)
                                {
                                    DisableArea.area_x = json.disable_area[0];
                                    DisableArea.area_y = json.disable_area[1];
                                    DisableArea.area_width = json.disable_area[2];
                                    DisableArea.area_height = json.disable_area[3];
                                }
                                else
                                {
                                    Enable = false;
                                    CommonValue.Logger.Error("camera.json(Disable Area) is invalid");
                                    return;

                                }
                                // detect_area must hold exactly two values. A three-element array
                                // is rejected and leaves DetectArea null, while the earlier fields
                                // stay set.
                                if (json.detect_area.Length == 2)
                                {
                                    DetectArea = new int[json.detect_area.Count()];
                                    for (int i = 0; i < DetectArea.Count(); i++)
                                    {
                                        DetectArea[i] = json.detect_area[i];
                                    }
                                }
                                else
                                {
                                    Enable = false;
                                    CommonValue.Logger.Error("camera.json(Detect Area) is invalid");
                                    return;
                                }
                                SceneFileName = json.scene_file_name;
                                // Enable becomes true only here, after every check above has
                                // passed.
                                Enable = true;
                                return;
                            }
                        }
                        catch (Exception e)
                        {
                            CommonValue.Logger.Error(e.Message);
                        }

                    }
                    // Reached only when no line carries this id. The bare exception sends control
                    // to the outer catch, which logs its default message and leaves Enable false.
                    Exception ex = new Exception();
                    throw ex;
                }
            }
            catch (Exception e)
            {
                Enable = false;
                CommonValue.Logger.Error(e.Message);
            }
        }
        /* Setter */
        public void SetName(string val)
        {
            Name = val;
        }

        public void SetIPAddr(string val)
        {
            IpAddress = val;
        }

        public void SetZoom(ushort val)
        {
            MaxZoom = val;
        }

        public void SetHeight(uint val)
        {
            PositionHeight = val;
        }

        public void SetDistance(uint val)
        {
            PositionDistance = val;
        }

        public void SetAngle(Int16 val)
        {
            PositionAngle = val;
        }

        /// <summary>
        /// Writes in place by index into the existing AngleMode, so val must not be longer than it.
        /// Entries past val's length keep their values, and an element other than 0 or 1 leaves its
        /// entry unchanged. Example: val [1, 5] on [false, true] gives [true, true].
        /// </summary>
        public void SetAngleMode(ushort[] val)
        {
            for (int i = 0; i < val.Count(); i++)
            {
                if (val[i] == 1)
                {
                    AngleMode[i] = true;
                }
                if (val[i] == 0)
                {
                    AngleMode[i] = false;
                }
            }
        }

        /// <summary>
        /// Copies element by element into the existing array rather than replacing it. A command
        /// already built by constructData shares this array, so it sees the new values too. val
        /// must not be longer than AngleZoom.
        /// </summary>
        public void SetAngleZoom(ushort[] val)
        {
            for (int i = 0; i < val.Count(); i++)
            {
                AngleZoom[i] = val[i];
            }
        }

        public void SetDetection(string val)
        {
            Detection = val;
        }

        public void SetLost(string val)
        {
            Lost = val;
        }

        public void SetLostActionWaitSec(ushort val)
        {
            LostActionWaitSec = val;
        }

        /// <summary>
        /// Only 1 and 0 change AutoStart; any other value, such as 2, leaves it as it was. This
        /// differs from the constructor, where every value except 1 gives false.
        /// </summary>
        public void SetAutoStart(ushort val)
        {
            if (val == 1)
            {
                AutoStart = true;
            }
            if (val == 0)
            {
                AutoStart = false;
            }
        }

        public void SetSensitivity(ushort val)
        {
            Sensitivity = val;
        }

        public void SetTemplateMatchingLevel(ushort val)
        {
            TemplateMatchingLevel = val;
        }

        /// <summary>
        /// Stores a copy of the struct, so changing val afterwards does not affect this setting.
        /// </summary>
        public void SetDisableArea(SQUAREDATA val)
        {
            DisableArea = val;
        }

        /// <summary>
        /// Overwrites DetectArea in place, so a command built earlier by constructData, which
        /// shares this array, changes as well. DetectArea must exist and be at least as long as
        /// val, and a rejected load may leave it null.
        /// </summary>
        public void SetDetectArea(int[] val)
        {
            for (int i = 0; i < val.Count(); i++)
            {
                DetectArea[i] = val[i];
            }
        }

        public void SetSceneFileName(string val)
        {
            SceneFileName = val;
        }
        /* NotifyCommand作成 */
        public CommandBase NotifyCommand(ushort id)
        {
            NotifyCameraSetting data = (NotifyCameraSetting)constructData("CameraSetting");
            data.id = id;
            return data;
        }

        /// <summary>
        /// The cast holds because constructData returns a ResponseGetCameraSetting for
        /// "GetCameraSetting".
        /// </summary>
        public CommandBase ResponseCommand(ushort id)
        {
            ResponseGetCameraSetting data = (ResponseGetCameraSetting)constructData("GetCameraSetting");
            data.id = id;
            return data;
        }

        /* 送信変数作成 */
        public CommandBase constructData(string type)
        {
            if (type == "CameraSetting")
            {
                /* CAMERASETTING */
                NotifyCameraSetting data = new NotifyCameraSetting();
                data.total = (ushort)CommonValue.CameraArray.Count();
                data.name = Name;
                data.ip_addr = IpAddress;
                data.zoom = MaxZoom;
                data.height = PositionHeight;
                data.distance = PositionDistance;
                data.angle = PositionAngle;
                data.angle_mode = new ushort[AngleMode.Count()];
                for (int i = 0; i < AngleMode.Count(); i++)
                {
                    data.angle_mode[i] = (AngleMode[i] == true) ? (ushort)1 : (ushort)0;
                }
                data.angle_zoom = AngleZoom;
                data.detection = Detection;
                data.lost = Lost;
                data.lost_action_wait_sec = LostActionWaitSec;
                data.auto_start = (AutoStart == true) ? (ushort)1 : (ushort)0;
                data.sensitivity = Sensitivity;
                data.template_matching_level = TemplateMatchingLevel;
                data.disable_area = new int[4];
                data.disable_area[0] = DisableArea.area_x;
                data.disable_area[1] = DisableArea.area_y;
                data.disable_area[2] = DisableArea.area_width;
                data.disable_area[3] = DisableArea.area_height;
                data.detect_area = DetectArea;
                data.scene_file_name = SceneFileName;
                return data;
            }
            if (type == "GetCameraSetting")
            {
                // This branch fills the same fields as the one above and only the object type
                // differs, so a field added to one branch needs adding to the other.
                ResponseGetCameraSetting data = new ResponseGetCameraSetting(true);
                data.total = (ushort)CommonValue.CameraArray.Count();
                data.name = Name;
                data.ip_addr = IpAddress;
                data.zoom = MaxZoom;
                data.height = PositionHeight;
                data.distance = PositionDistance;
                data.angle = PositionAngle;
                data.angle_mode = new ushort[AngleMode.Count()];
                for (int i = 0; i < AngleMode.Count(); i++)
                {
                    data.angle_mode[i] = (AngleMode[i] == true) ? (ushort)1 : (ushort)0;
                }
                data.angle_zoom = AngleZoom;
                data.detection = Detection;
                data.lost = Lost;
                data.lost_action_wait_sec = LostActionWaitSec;
                data.auto_start = (AutoStart == true) ? (ushort)1 : (ushort)0;
                data.sensitivity = Sensitivity;
                data.template_matching_level = TemplateMatchingLevel;
                data.disable_area = new int[4];
                data.disable_area[0] = DisableArea.area_x;
                data.disable_area[1] = DisableArea.area_y;
                data.disable_area[2] = DisableArea.area_width;
                data.disable_area[3] = DisableArea.area_height;
                data.detect_area = DetectArea;
                data.scene_file_name = SceneFileName;
                return data;
            }
            return null;
        }

        /// <summary>
        /// Returns true only when every setting matches, stopping at the first difference; Enable
        /// is not compared. Both instances need non-null arrays. Lengths are compared before the
        /// element loops so the indexes stay in range for input. Strings compare by value, so two
        /// separate but equal names count as the same.
        /// </summary>
        public bool CheckValues(CameraSetting input)
        {
            if (this.Name != input.Name)
            {
                return false;
            }
            if (this.IpAddress != input.IpAddress)
            {
                return false;
            }
            if (this.MaxZoom != input.MaxZoom)
            {
                return false;
            }
            if (this.PositionHeight != input.PositionHeight)
            {
                return false;
            }
            if (this.PositionDistance != input.PositionDistance)
            {
                return false;
            }
            if (this.PositionAngle != input.PositionAngle)
            {
                return false;
            }
            if (this.AngleZoom.Length != input.AngleZoom.Length || this.AngleMode.Length != input.AngleMode.Length ||
                this.DetectArea.Length != input.DetectArea.Length)
            {
                return false;
            }
            for (int i = 0; i < AngleZoom.Length; i++)
            {
                if (this.AngleZoom[i] != input.AngleZoom[i])
                {
                    return false;
                }
            }
            for (int i = 0; i < AngleMode.Length; i++)
            {
                if (this.AngleMode[i] != input.AngleMode[i])
                {
                    return false;
                }
            }
            if (this.Detection != input.Detection)
            {
                return false;
            }
            if (this.Lost != input.Lost)
            {
                return false;
            }
            if (this.LostActionWaitSec != input.LostActionWaitSec)
            {
                return false;
            }
            if (this.AutoStart != input.AutoStart)
            {
                return false;
            }
            if (this.Sensitivity != input.Sensitivity)
            {
                return false;
            }
            if (this.TemplateMatchingLevel != input.TemplateMatchingLevel)
            {
                return false;
            }
            if (this.DisableArea.area_x != input.DisableArea.area_x ||
                this.DisableArea.area_y != input.DisableArea.area_y ||
                this.DisableArea.area_width != input.DisableArea.area_width ||
                this.DisableArea.area_height != input.DisableArea.area_height)
            {
                return false;
            }
            // The DetectArea lengths were matched by the length check above, so this loop stays
            // inside input's array.
            for (int i = 0; i < DetectArea.Length; i++)
            {
                if(this.DetectArea[i] != input.DetectArea[i])
                {
                    return false;
                }
            }
            if (this.SceneFileName != input.SceneFileName)
            {
                return false;
            }
            return true;
        }
    }
}
