// Stand-in for Region (PUN classic): a realtime region the name server lists, with its code, cluster and measured ping, and the parse of a region string.
using System;

public class Region
{
    public CloudRegionCode Code;

    /// <summary>The cluster name; the local machine's one region gives its code here.</summary>
    public string Cluster;

    public int Ping;

    /// <summary>The code of a region string ("us", "eu/cluster"); none if it names no region.</summary>
    public static CloudRegionCode Parse(string codeAsString)
    {
        if (string.IsNullOrEmpty(codeAsString)) return CloudRegionCode.none;
        int slash = codeAsString.IndexOf('/');
        string code = (slash >= 0 ? codeAsString.Substring(0, slash) : codeAsString).ToLowerInvariant();
        if (code.Length == 0 || char.IsDigit(code[0])) return CloudRegionCode.none;
        return Enum.TryParse(code, out CloudRegionCode result) ? result : CloudRegionCode.none;
    }

    public override string ToString() => $"'{Code}' {Cluster} {Ping}ms";
}
