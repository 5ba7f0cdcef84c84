/*
 * Holds build identifiers and the base addresses the client loads from; ASSET_CDN_URL appends a
 * platform folder and slash to the CDN base, and APP_STORE_URL builds the store details URI from
 * BundleManager.id.
 */
using Platform;

public class Global
{
    public const string BUNDLE_VERSION = "r1804.build964";

    public const string SERVER_URL = "";
    public const int REVISION = 1804;
    public const string BRANCH = "trunk";

    public static string CYTATEC_URL = "";

    private const string CDN_URL = "https://cdn.game.example/";
    public const string CDN_URL_SERVER_LIST = "https://update.game.example/serverList.json";

    public const string LOCALE_CDN_URL = "https://cdn.game.example/localization/";
    public const string CONFIG_CDN_URL = "https://cdn.game.example/configuration/";

    public const string APP_STORE_ID = "YOUR_APP_STORE_ID";

    public static string ASSET_CDN_URL
    {
        get
        {
            // The platform segment is fixed to android.
            string platform = "android";
            return CDN_URL + platform + "/";
        }
    }

    public static string APP_STORE_URL
    {
        get
        {
            return "market://details?id=" + BundleManager.id;
        }
    }
}
