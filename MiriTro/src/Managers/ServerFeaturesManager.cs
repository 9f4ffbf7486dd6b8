/*
 * Names the optional capabilities a server can advertise and lets callers ask whether the current
 * login session's server supports each one. Each ServerFeature wraps a feature-name string, and
 * its check defers to the session on every call, so answers follow whichever session is active.
 * When there is no login session, every feature reports unsupported.
 */
namespace MiriTro.Managers
{
    public static class ServerFeaturesManager
    {
        /// <summary>
        /// FeatureName is the exact string handed to the session's feature check.
        /// </summary>
        public class ServerFeature
        {
            public string FeatureName { get; }

            public ServerFeature(string featureName)
            {
                FeatureName = featureName;
            }

            /// <summary>
            /// The result is not cached: each call queries the current session, so the answer can
            /// change after login or logout, and it is false when LoginSession is null.
            /// </summary>
            public bool Supports()
            {
                return SessionManager.Instance.LoginSession?.DoesServerSupportFeature(FeatureName) ?? false;
            }
        }

        /// <summary>
        /// Each field's string equals its field name; how names are matched is decided by the
        /// session's DoesServerSupportFeature.
        /// </summary>
        public static readonly ServerFeature CHANGE_PASSWORD = new ServerFeature("CHANGE_PASSWORD");
        public static readonly ServerFeature COMPRESS_FORMS = new ServerFeature("COMPRESS_FORMS");
        public static readonly ServerFeature GRID_FEATURES_2 = new ServerFeature("GRID_FEATURES_2");
        public static readonly ServerFeature BULK_IMAGE_DOWNLOAD = new ServerFeature("BULK_IMAGE_DOWNLOAD");
        public static readonly ServerFeature DEFAULT_ENABLED = new ServerFeature("DEFAULT_ENABLED");
        public static readonly ServerFeature AUDIO_NOTIFICATIONS = new ServerFeature("AUDIO_NOTIFICATIONS");
        public static readonly ServerFeature OBJECT_PERMISSIONS = new ServerFeature("OBJECT_PERMISSIONS");
        public static readonly ServerFeature DISPLAY_PLACEHOLDERS = new ServerFeature("DISPLAY_PLACEHOLDERS");
        public static readonly ServerFeature GRID_DYNAMIC_HEADERS = new ServerFeature("GRID_DYNAMIC_HEADERS");
        public static readonly ServerFeature GRAPHICS_URL = new ServerFeature("GRAPHICS_URL");
        public static readonly ServerFeature UPLOAD_STREAMING = new ServerFeature("UPLOAD_STREAMING");
        public static readonly ServerFeature GROUP_BOXES = new ServerFeature("GROUP_BOXES");
        public static readonly ServerFeature AUTO_STRETCH_PERCENTAGES = new ServerFeature("AUTO_STRETCH_PERCENTAGES");
        public static readonly ServerFeature PICKER_CLICK_EVENT = new ServerFeature("PICKER_CLICK_EVENT");
        public static readonly ServerFeature GET_OBJECT_PAYLOAD_LIST = new ServerFeature("GET_OBJECT_PAYLOAD_LIST");
        public static readonly ServerFeature DOWNLOAD_DATA = new ServerFeature("DOWNLOAD_DATA");
        public static readonly ServerFeature ASYNC_REPORT = new ServerFeature("ASYNC_REPORT");
        public static readonly ServerFeature INVOKE_HANDLER_STREAMED = new ServerFeature("INVOKE_HANDLER_STREAMED");
    }
}
