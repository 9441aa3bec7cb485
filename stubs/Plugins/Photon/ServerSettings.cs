// Stand-in for ServerSettings (PUN classic): the realtime app's settings; the app id comes from PHOTON_APP_ID, empty if unset (the rooms here need none). ServerAddress is where the room service runs (the server stand-in's address, given by the start); empty, the room is local to the program.
using System;

public class ServerSettings
{
    public string AppID = Environment.GetEnvironmentVariable("PHOTON_APP_ID") ?? "";
    public string ServerAddress = "";
}
