/*
 * Checks the server's identity and guards the connection settings used when the HTTPS client is
 * built. The certificate callback accepts a connection only when the certificate's public-key hex
 * string equals the stored constant. The guard shows a system message when production options are
 * off, and that message's OK button quits the app.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Bounce.Singletons;
using UnityEngine;

public static class Backend
{
    /// <summary>
    /// This is compared as an exact string with GetPublicKeyString's output, so any difference in
    /// formatting makes every production handshake fail.
    /// </summary>
    private const string PUB_KEY = "3082010A0282010100D7E1D5250585945ADFA757681B51EF0179A02F1C1A2F709D24AF3242DFDD6C5A1613C29D948B21870B83159E238BAA67D28A148123EA436105C65FC8D3EDFBE2CEE36637098961A82E22A0158C0166078CEE1CCFCB911CF94E3BD0EBBD3F079D743786A9ED14F64CA12A0C32B963CC9479057943C9FFA97EDB3FC01D29541F9ED7ECB9E6393504923BAF639CF369EEA404ED4EF783CE2909FC12D13E2C178B04C9FB344555F6A1CC9D7F3554E92B5C9B045E26964DF6439B6804F27BE927CB8023A5D55DFFB096848FEC0C6C5DF20263B55F2688C19A2127EF0E170020EBF6B62A666BEBA4F80313F7EEAE09A100F7A8AE1437957D0D6B44C35C439737AC14410203010001";

    public static bool ValidateServerCertificate
    (
        object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors sslPolicyErrors
    )
    {
        return certificate.GetPublicKeyString() == PUB_KEY;
    }

    public static void AssertUsingProductionInRelease()
    {
        if (!BackendManager.Instance.Options.UseProduction)
        {
            Debug.LogWarning("USING INSECURE CONNECTION SETTINGS");
            SystemMessage.SendSystemMessage("INVALID RELEASE SETTINGS", "TaleSpire is using dev connections settings in a release build. This is insecure and so we must terminate", "OK", AppStateManager.Quit, "", null);
        }
    }
}
