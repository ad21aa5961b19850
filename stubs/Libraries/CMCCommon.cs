// Stand-in for the definitions shared with the classroom-management console: the browser property and value
// that CReceiver compares, and the client address type that CMCOnRemoteResponse takes.
namespace CMCCommon;

public static class CMCCommonDefs
{
    public const string CMC_BROWSER_PROP_BHOMODE = "BHOMODE";

    public const string CMC_BROWSER_VALUE_BHO_DISABLED = "0";
}

public class CMCClientAddress
{
}
