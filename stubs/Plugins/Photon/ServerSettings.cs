// Stand-in for ServerSettings (PUN classic): the realtime app's settings; the app id comes from PHOTON_APP_ID, empty if unset (the local room needs none).
using System;

public class ServerSettings
{
    public string AppID = Environment.GetEnvironmentVariable("PHOTON_APP_ID") ?? "";
}
