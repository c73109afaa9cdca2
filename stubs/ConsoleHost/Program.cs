// Stands in for the Android and iOS heads, which can't be built here: starts App on a console and
// answers the page's requests as the device would, until Ctrl+C.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CymeTro;
using CymeTro.ConsoleHost;
using SimpleJSON;
using Command = CymeTro.DeviceMessages.Command;

ConsolePlatformServices.Init();
_ = new App();

var dataFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CymeTro", "serializedPersistentData.json");
var url = "";

WebServer.OnRequest = (request, response) =>
{
    switch ((string)request["command"])
    {
        case Command.hello:
            response["deviceName"] = Environment.MachineName;
            response["isAndroid"] = false;
            response["isIOS"] = false;
            response["pendingPushNotifications"] = new JSONArray();
            response["serializedPersistentData"] = File.Exists(dataFile) ? File.ReadAllText(dataFile) : "";
            break;
        case Command.saveSerializedPersistentData:
            Directory.CreateDirectory(Path.GetDirectoryName(dataFile));
            File.WriteAllText(dataFile, request["json"]);
            break;
        case Command.setUrl:
            url = request["url"];
            break;
        case Command.getUrl:
            response["url"] = url;
            break;
        case Command.dialPhone:
            Console.WriteLine($"Would dial {(string)request["number"]}");
            break;
        case Command.setTheme:
            Console.WriteLine($"Would set isDark {request["isDark"]}, status bar colour {(string)request["statusBarColor"]}");
            var insets = new JSONObject();
            foreach (var edge in new[] { "left", "top", "right", "bottom" }) insets[edge] = 0;
            response["safeAreaInsetsRect"] = insets;
            break;
        default:
            throw new NotSupportedException($"Unknown command {(string)request["command"]}");
    }
    return Task.CompletedTask;
};
WebServer.OnResponse = payload => Console.WriteLine($"Page replied: {payload}");

using var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (sender, e) =>
{
    e.Cancel = true;
    stop.Set();
};
Console.WriteLine($"Open {WebServer.Uri}/index.html (Ctrl+C stops)");
stop.Wait();
WebServer.Stop();
