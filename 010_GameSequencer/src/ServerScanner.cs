using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using Bounce.Singletons;
using UnityEngine;

public class ServerScanner : SimpleSingletonBehaviour<ServerScanner>
{
    private const int MAX_TIMEOUT_IN_SECONDS = 15;
    private static readonly string[] _prodServers = new []
    {
        "goetia0.game-hosts.example",
        "prod10.game-hosts.example",
        "prod0.game-hosts.example",
        "prod1.game-hosts.example",
        "prod2.game-hosts.example"
    };

    private const float NORMAL_CHECK_FREQUENCY = 300f; // 5 mins
    /// <summary>
    /// The value -1 turns off periodic rescans until RequestScan sets it to 0. After that, Update
    /// scans on the next frame and then every 300 seconds.
    /// </summary>
    private static float _nextScanTime = -1f;

    private static HttpClient _client;

    private static readonly List<string> _activeServers = new List<string>();

    public static bool HasActiveServers => _activeServers.Count > 0;

    protected override void OnInstanceSetup()
    {
        WebRequestHandler handler = new WebRequestHandler()
        {
            UseDefaultCredentials = true, AllowPipelining = true
        };

        if (BackendManager.Instance.Options.UseProduction)
        {
            handler.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(Backend.ValidateServerCertificate);
        }

        _client = HttpClientCreator.Create(handler);
            
        _client.Timeout = TimeSpan.FromSeconds(MAX_TIMEOUT_IN_SECONDS);
        _client.Timeout = new TimeSpan(hours: 0, minutes: 0, seconds: MAX_TIMEOUT_IN_SECONDS);

        if (BackendManager.Instance.Options.UseProduction)
        {
            StartScan();
        }
        else
        {
            _activeServers.Add(BackendManager.Instance.Options.Server);
        }
    }

    void Update()
    {
        // Each check reads the Options object again, so rescans happen only in production.
        if (BackendManager.Instance.Options.UseProduction && _nextScanTime >= 0f && Time.time > _nextScanTime)
        {
            StartScan();
            _nextScanTime = Time.time + NORMAL_CHECK_FREQUENCY;
        }
    }

    public static void RequestScan()
    {
        _nextScanTime = 0f;
    }

    public static string GetRandomActiveServer()
    {
        if (!HasActiveServers)
        {
            return null;
        }
        // Random.Range with int arguments excludes the upper bound, so this index always falls
        // within the list.
        return _activeServers[UnityEngine.Random.Range(0, _activeServers.Count)];
    }

    public static string GetRandomActiveServer(CampaignGuid key)
    {
        // The campaign key is narrowed to its w component before the lookup.
        return GetRandomActiveServer(key.Value.Data.w);
    }
    
    private static string GetRandomActiveServer(uint key)
    {
        if (!HasActiveServers)
        {
            return null;
        }
        return _activeServers[UnityEngine.Random.Range(0, _activeServers.Count)];
    }

    public static string GetNextServerAfter(string server)
    {
        var idx = _activeServers.IndexOf(server);
        // This wraps around the list. With three servers, the one at index 2 leads to index 0. A
        // server that is not in the list gives an index of -1, so the result is the first entry.
        var nextIdx = (idx + 1) % _activeServers.Count;
        return _activeServers[nextIdx];
    }

    private static void StartScan()
    {
        for (var i = 0; i < _prodServers.Length; i++)
        {
            Ping(_prodServers[i]);
        }
    }
    
    private static async void Ping(string server)
    {
        try
        {
            var ips = await Dns.GetHostAddressesAsync(server);
            for (int j = 0, jMax = ips.Length; j < jMax; j++)
            {
                var ip = ips[j];
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    // The server string is replaced here, so the list stores the address-based URL
                    // rather than the hostname. The removal in the catch block uses whichever form
                    // the string had reached when the failure happened.
                    server = $"https://{ip}:443";
                    break;
                }
            }

            string apiPingUrl = $"{server}/api/ping";
            var response = await _client.GetAsync(apiPingUrl);
                
            // A non-success HTTP status throws here, which routes that server into the removal
            // path.
            response.EnsureSuccessStatusCode();

            // The check before adding keeps repeated scans from listing the same server twice.
            if (!_activeServers.Contains(server))
            {
                _activeServers.Add(server);
            }
        }
        catch (Exception)
        {
            _activeServers.Remove(server);
        }
    }
}
