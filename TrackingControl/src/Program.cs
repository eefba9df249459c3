/*
 * Starts the tracking control service. It allows only one process of this name, sets up logging
 * and the activation library, reads license and version data, and makes sure camera.json exists in
 * the user's application data folder. It then creates one Camera per configured slot, stops unless
 * every camera is enabled, and starts the WebSocket server. A pool thread refreshes license status
 * every 10 seconds while the main thread polls every 10 ms. Only in local mode can that loop end,
 * on a timeout or once every client has disconnected.
 */
using System;
using System.Reflection;
using System.Threading;
using System.IO;
using System.Diagnostics;
using log4net;

namespace TrackingControl
{
  public class Program
  {
    private static void Main(string[] args)
    {
      // Exits quietly, before the logger is even set, when another process with the same name is
      // running.
      if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
        return;
      CommonValue.Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      CommonValue.ActivateCheckLib = new CAutoTrackingLib_Wrapper();
      // Must follow the ActivateCheckLib assignment, since getAppStatus reads through it.
      getAppStatus();
      int execMode = Properties.Settings.Default.ExecMode;
      int localModeTimeout = Properties.Settings.Default.LocalModeTimeout;
      CommonValue.InitialConnectionFlag = false;
      Stopwatch stopwatch = new Stopwatch();
      CommonValue.Logger.Info("Tracking Control Start - Mode:" + execMode.ToString());
      checkCameraJson();
      // Local mode binds the loopback address so only this machine can connect; other modes listen
      // on all interfaces.
      string serverAddress = execMode != CommonValue.EXEC_MODE_LOCAL ? "ws://0.0.0.0:" + Properties.Settings.Default.WebSocketPort.ToString() : "ws://127.0.0.1:" + Properties.Settings.Default.WebSocketPort.ToString();
      ComWebApp comWebApp = new ComWebApp(serverAddress);
      int maxCameraNum = Properties.Settings.Default.MaxCameraNum;
      CommonValue.CameraArray = new Camera[maxCameraNum];
      bool allEnabled = true;
      // Ids start at 1, so array index i holds the camera with id i + 1.
      for (int index = 0; index < maxCameraNum; ++index)
      {
        ushort id = (ushort) (index + 1);
        CommonValue.CameraArray[index] = new Camera(id);
        if (!CommonValue.CameraArray[index].Setting.Enable)
          allEnabled = false;
      }
      // A single disabled camera stops start-up before the server starts, the status thread is
      // queued or the main loop is entered.
      if (allEnabled)
      {
        JsonFileControl.UpdateCameraJson();
        string message = "camera.json is OK";
        CommonValue.Logger.Info(message);
        Fleck.FleckLog.Info(message);
        comWebApp.Start();
        // The local-mode timer starts only once the server is running.
        if (execMode == CommonValue.EXEC_MODE_LOCAL)
          stopwatch.Start();
      }
      else
      {
        string message = "camera.json is NG";
        CommonValue.Logger.Error(message);
        return;
      }
      ThreadPool.QueueUserWorkItem(new WaitCallback(updateAppStatus));
      while (true)
      {
        if (execMode == CommonValue.EXEC_MODE_LOCAL)
        {
          if (checkApplicationStop(localModeTimeout, (int) stopwatch.ElapsedMilliseconds))
          {
            stopwatch.Stop();
            return;
          }
        }
        Thread.Sleep(10);
      }
    }

    /// <summary>
    /// Before the first connection, this returns true once elapsedTime reaches localModeTimeout,
    /// both in milliseconds. After it, the timeout no longer applies and only an empty SocketList
    /// ends the process. Example: with a timeout of 30000 and no client, the stop comes about 30 s
    /// after the server starts.
    /// </summary>
    private static bool checkApplicationStop(int localModeTimeout, int elapsedTime)
    {
      if (CommonValue.InitialConnectionFlag)
      {
        if (CommonValue.SocketList.Count == 0)
        {
          CommonValue.Logger.Info("Tracking Control Stop(All Connection Finished)");
          return true;
        }
      }
      else if (elapsedTime >= localModeTimeout)
      {
        CommonValue.Logger.Info("Tracking Control Stop(Connection Timeout)");
        return true;
      }
      return false;
    }

    /// <summary>
    /// Refreshes activation state, available license count, and library and application versions in
    /// CommonValue. Activation values 0, 252, 253 and 254 force the available count to 0, and a
    /// failed call zeroes both. LicenseCountUsing is reset to 0 on every call, including each
    /// periodic refresh.
    /// </summary>
    private static unsafe void getAppStatus()
    {
      byte result1;
      byte result2;
     int err1 = CommonValue.ActivateCheckLib.GetActivationStatus(&result1, &result2);
      if (err1 == 0)
      {
        CommonValue.AppActivate = (byte) result1;
        CommonValue.LicenseCountAvailable = (byte) result2;
        if ((int) CommonValue.AppActivate == 0 || (int) CommonValue.AppActivate == 252 || ((int) CommonValue.AppActivate == 253 || (int) CommonValue.AppActivate == 254))
          CommonValue.LicenseCountAvailable = (byte) 0;
      }
      else
      {
        CommonValue.AppActivate = (byte) 0;
        CommonValue.LicenseCountAvailable = (byte) 0;
        CommonValue.Logger.Error((object)("GetActivationStatus is Failed:" + err1.ToString()));
      }
      CommonValue.LicenseCountUsing = (byte) 0;
      byte major;
      byte minor;
      byte build;
      int err2 = CommonValue.ActivateCheckLib.GetLibraryVersion(&major, &minor, &build);
      if (err2 == 0)
      {
        CommonValue.AppVerLibraryMajor = major;
        CommonValue.AppVerLibraryMinor = minor;
        CommonValue.AppVerLibraryBuild = build;
      }
      else
      {
        // The value 255 in all three parts marks an unknown library version.
        CommonValue.AppVerLibraryMajor = byte.MaxValue;
        CommonValue.AppVerLibraryMinor = byte.MaxValue;
        CommonValue.AppVerLibraryBuild = byte.MaxValue;
        CommonValue.Logger.Error("GetLibraryVersion is Failed:" + err2.ToString());
      }
     Version version = Assembly.GetExecutingAssembly().GetName().Version;
      // Version parts are narrowed to byte, so a part above 255 wraps; 256 would show as 0.
      CommonValue.AppVerTrackingMajor = (byte) version.Major;
      CommonValue.AppVerTrackingMinor = (byte) version.Minor;
      CommonValue.AppVerTrackingBuild = (byte) version.Build;
    }

    /// <summary>
    /// Sets CameraJsonFilePath on every run, including when the file already exists and nothing is
    /// copied.
    /// </summary>
    private static void checkCameraJson()
    {
      CommonValue.CameraJsonFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Lorvolin\\TrackingControl\\camera.json";
      if (File.Exists(CommonValue.CameraJsonFilePath))
        return;
      // Seeds the per-user configuration from the copy beside the exe on first run; an existing
      // file is never overwritten. A failed copy is logged, and the camera check then fails.
      try
      {
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Lorvolin\\TrackingControl");
        File.Copy(AppDomain.CurrentDomain.BaseDirectory + "camera.json", CommonValue.CameraJsonFilePath, true);
      }
      catch (Exception ex)
      {
        CommonValue.Logger.Error(ex.Message);
      }
    }

    /// <summary>
    /// Runs forever on a pool thread. An exception is logged, and the 10-second sleep in finally
    /// still runs, so the loop carries on.
    /// </summary>
    private static void updateAppStatus(object param)
    {
      while (true)
      {
        try
        {
          getAppStatus();
        }
        catch (Exception ex)
        {
          CommonValue.Logger.Error("Update App Status is failed");
          CommonValue.Logger.Error(ex.Message);
        }
        finally
        {
          Thread.Sleep(10000);
        }
      }
    }
  }
}
