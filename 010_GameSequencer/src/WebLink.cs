/*
 * Reports failed web requests to the player as system messages titled "Error". Exceptions and
 * plain failure strings get different message prefixes.
 */
using System.Net.Http;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections.Concurrent;

using static PhotonSimpleSingletonStateMBehaviour<CampaignSessionManager>;
using System.Net.Http.Headers;

using GarteTro;

public class WebLink : SingletonBehaviour<WebLink>
{
    public static void OnException(System.Exception e)
    {
        // Only the exception's Message is shown, with no type or stack trace.
        SystemMessage.SendSystemMessage("Error", "Request Exception: " + e.Message, "OK", null);
    }

    public static void OnFailure(string message)
    {
        SystemMessage.SendSystemMessage("Error", "Request Failure: " + message, "OK", null);
    }
}
