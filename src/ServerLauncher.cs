/*
 * Starts a local server executable as a child process and points the client's network manager at
 * it. PrepareProcess is the entry point: it settles the port, then either launches the server,
 * which blocks for three seconds before Connect, or connects at once when a process with the
 * server's name is already running. One launcher lives across scene loads, and quitting kills the
 * process it started.
 */
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public class ServerLaunchOptions
{
    /// <summary>
    /// Zero asks PrepareProcess to choose a port and write it back here.
    /// </summary>
    public int port;
    public int seed;
    public ServerNetworkMode networkMode = ServerNetworkMode.Online;
}

public class ServerLauncher : MonoBehaviour
{
    public static ServerLauncher Instance;

    private Process process;
    /// <summary>
    /// Port given to the process started here; PrepareProcess reuses it while that process is still
    /// alive.
    /// </summary>
    private int processPort;

    ProcessStartInfo startInfo;
    private void StartProcess(ServerLaunchOptions options)
    {
        startInfo = new ProcessStartInfo();
        startInfo.FileName = Application.dataPath + "/../Server/TinkertownServer.exe";
        startInfo.UseShellExecute = true;
        startInfo.Arguments = "-neoPort " + options.port;
        // Quotes and trailing backslashes are stripped because the value is wrapped in double
        // quotes below, and a trailing backslash would escape the closing quote.
        string friendCode = $"{Glade.Client.GameManager.Instance.FriendCode}".Replace("\"", "").TrimEnd('\\');
        startInfo.Arguments += " -friendCode \"" + friendCode + "\"";
        startInfo.Arguments += " -seed " + options.seed;
        if (options.networkMode == ServerNetworkMode.Offline)
        {
            startInfo.Arguments += " -offline";
        }
        
        try
        {
            process = new Process();
            process.StartInfo = startInfo;
            process.Start();
            processPort = options.port;
            // Blocks the calling thread for 3 seconds before Connect, so the game stalls that long
            // each time a server is launched here.
            Thread.Sleep(3000);

            Neo.Logging.Logger.Info($"Server Process started: {startInfo.FileName}");
            Connect(options);
        }
        catch (System.Exception e)
        {
            // On failure Connect is never reached; only the error and the executable path are
            // logged.
            Neo.Logging.Logger.Error("Failed to start Server Process: " + e.Message);
            Neo.Logging.Logger.Error(startInfo.FileName);
        }

    }

    private void Connect(ServerLaunchOptions options)
    {
        Glade.Client.NetworkManager.Instance.RemoteIp = Neo.Networking.HolePunch.GetLocalIPAddress();
        Glade.Client.NetworkManager.Instance.RemotePort = options.port;
        Glade.Client.NetworkManager.Instance.Connect();
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
            Instance = this;

        DontDestroyOnLoad(this.gameObject);
    }

    public void PrepareProcess(ServerLaunchOptions options)
    {
        // A port of 0 means "pick one": a free port is found and written back into options, so
        // Connect uses the same port. A server started here and still running keeps its port.
        if (options.port == 0)
            options.port = process != null && !process.HasExited ? processPort : Neo.Networking.HolePunch.FindFreePort();

        // Any process with this name counts, even one this launcher did not start; in that case
        // only Connect runs, using options.port.
        Process[] runningServers = Process.GetProcessesByName("TinkertownServer");
        
        if (runningServers.Length == 0)
        {
            StartProcess(options);
        }
        else
        {
            UnityEngine.Debug.Log("A TinkertownServer Process is already running.");
            Connect(options);
        }
    }
    
    private void OnApplicationQuit() {
        KillProcess();
    }

    public void KillProcess()
    {
        UnityEngine.Debug.Log("OnApplicationQuit");
        if (process != null && !process.HasExited)
        {
            UnityEngine.Debug.Log("Process still running");

            process.Kill();
            UnityEngine.Debug.Log("Killed process " + process.StartInfo.FileName);
        }
        else
        {
            UnityEngine.Debug.Log("No process running");
        }
    }
}
