using System.Xml.Linq;

/// <summary>
/// Flags read from AdapterSvrS0Config.xml; a flag missing from the file stays false.
/// </summary>
public class AdapterSvrS0Config
{
    public static bool SendRobotWifiAdditionalPackages = false;
    public static bool SendTrafficToMirrorServer = false;

    public static void LoadConfig(string path)
    {
        XElement root = XDocument.Load(path).Root;
        SendRobotWifiAdditionalPackages = (bool?)root.Element("SendRobotWifiAdditionalPackages") ?? false;
        SendTrafficToMirrorServer = (bool?)root.Element("SendTrafficToMirrorServer") ?? false;
    }
}
