/*
 * Builds HttpClient instances and turns off proxy use when the current user's Windows Internet
 * Settings enable a proxy but name no proxy server. The registry is read only on the first Create
 * call, and the result is cached in static fields for the rest of the process.
 */
using System.Net.Http;
using Microsoft.Win32;
using UnityEngine;

/// <summary>
/// Logic to work around a weird Unity/Mono bug where weird europe edge cases can cause proying to be turned on erroneously
/// https://issuetracker.unity3d.com/issues/httpclient-sometimes-fails-with-defaultproxynotused-is-null
/// </summary>
public static class HttpClientCreator
{
    private static bool _initd, _disallowProxy;

    private static void EnsureInitialized()
    {
        if (!_initd)
        {
            _initd = true;
            // _initd is set before the check runs, so even a failed check is never repeated.
            _disallowProxy = HasProxySettingsThatCanTriggerMonoBug();
        }
    }

    private static bool HasProxySettingsThatCanTriggerMonoBug()
    {
        try
        {
            var key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", false);
            var ProxyEnable = (int)key.GetValue("ProxyEnable", 0);
            var ProxyServer = key.GetValue("ProxyServer", null) as string;

            // This returns true only for ProxyEnable nonzero together with a blank or missing
            // ProxyServer. For example, ProxyEnable = 1 with no ProxyServer value disables the
            // proxy.
            return ProxyEnable != 0 && string.IsNullOrWhiteSpace(ProxyServer);
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"HasProxySettingsThatCanTriggerMonoBug: {ex.Message} => {ex.StackTrace}");
            return false;
        }
    }

    public static HttpClient Create()
    {
        EnsureInitialized();
        return _disallowProxy ? new HttpClient(new HttpClientHandler { UseProxy = false }) : new HttpClient();
    }

    public static HttpClient Create(HttpClientHandler handler)
    {
        EnsureInitialized();
        // This changes the caller's handler object itself, not a copy.
        if (_disallowProxy)
            handler.UseProxy = false;
        return new HttpClient(handler: handler);
    }
}
