/*
 * Rewrites the camera JSON file with one serialized CameraSetting object per line: first one line
 * for each entry of CommonValue.CameraArray, then fixed default entries for the remaining slot
 * numbers up to MaxCameraNum. The writer opens with append set to false, so each call replaces the
 * previous contents. The finally block closes the writer even when an exception escapes the loops.
 */
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace TrackingControl
{
    public class JsonFileControl
    {
        static public void UpdateCameraJson(){
            JavaScriptSerializer ser = new JavaScriptSerializer();
            StreamWriter sw = new StreamWriter(CommonValue.CameraJsonFilePath, false, Encoding.UTF8);
            try{
	            int cnt = 0;
	            foreach (var camera in CommonValue.CameraArray) {
	                CommandBase cmd_camera = camera.Setting.NotifyCommand(camera.ID);
	                string message = ser.Serialize(cmd_camera);
	                try {
	                	sw.WriteLine(message);
                        // cnt counts only lines written without an exception, and it decides the
                        // id at which the default entries begin.
                        cnt++;
	                } catch {
	                    CommonValue.Logger.Error("camera.json write error");
	                }
	            }
                //  write default camera setting
                int idx;
                if (cnt < Properties.Settings.Default.MaxCameraNum) {
                    try {
                        // For example, with MaxCameraNum 8 and three camera lines written, ids 4
                        // to 8 are added as five lines; when cnt reaches the maximum nothing is
                        // added.
                        for (idx = cnt + 1; idx <= Properties.Settings.Default.MaxCameraNum; idx++) {
                            sw.WriteLine(cameraSettingDefault(idx));
                        }
                    } catch {
                        CommonValue.Logger.Error("camera.json write error");
                    }
                 }
            } finally {
                sw.Close();
            }
        }
        static private string cameraSettingDefault(int id)
        {
            // The "00" format pads to two digits: id 4 gives "Camera04" and id 12 gives
            // "Camera12". The keys that follow match the fields of NotifyCameraSetting.
            string cmd_camera = "{\"id\":" + id.ToString() + ",\"name\":\"Camera" + id.ToString("00") + "\"";
            string trail = ",\"ip_addr\":\"\",\"zoom\":20,\"height\":250,\"distance\":1000,\"angle\":0,\"angle_mode\":[1,1,1],\"angle_zoom\":[0,0,0],\"detection\":\"manual\",\"lost\":\"none\",\"lost_action_wait_sec\":5,\"auto_start\":0,\"sensitivity\":5,\"template_matching_level\":5,\"disable_area\":[0,0,0,0],\"detect_area\":[0,0],\"scene_file_name\":\"\",\"total\":10,\"type\":\"notify\",\"command\":\"CameraSetting\"}";
            return cmd_camera + trail;
        }
    }
}
