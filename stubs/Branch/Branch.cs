// Stand-in for the Branch deep-link service; no deep-link service runs here.
using System;
using System.Collections.Generic;
using System.Linq;

public class BranchUniversalObject
{
    public int contentIndexMode;
    public string canonicalIdentifier;
    public string title;
    public string contentDescription;
    public string imageUrl;
}

public class BranchLinkProperties
{
    public string feature;
    public Dictionary<string, string> controlParams = new Dictionary<string, string>();
}

public static class Branch
{
    public delegate void BranchCallbackWithParams(Dictionary<string, object> parameters, string error);

    /// <summary>The link parameters the host opened the app with, if any.</summary>
    public static Dictionary<string, object> LinkParameters;

    public static void initSession(BranchCallbackWithParams callback)
    {
        callback(LinkParameters ?? new Dictionary<string, object>(), null);
    }

    /// <summary>
    /// Builds the link locally and calls back at once with an empty channel, where the Branch SDK
    /// shows a share sheet and gets the link from its service.
    /// </summary>
    public static void shareLink(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string message, BranchCallbackWithParams callback)
    {
        string query = string.Join("&", linkProperties.controlParams.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        string link = "https://link.example/" + linkProperties.feature + (query.Length > 0 ? "?" + query : "");
        callback(new Dictionary<string, object> { { "sharedLink", link }, { "sharedChannel", "" } }, null);
    }
}
