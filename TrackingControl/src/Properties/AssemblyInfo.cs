// log4net reads its settings from the log4net section of TrackingControl.exe.config.
[assembly: log4net.Config.XmlConfigurator]
