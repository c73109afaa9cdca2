using System.Collections.Generic;

namespace CymeTro
{
    public static class DeviceMessages
    {
        /*
         * The object $deviceBackend in DeviceBackend.js contains all necessary Singleton methods and definitions, basically
         * it wraps sendMessage to changing the signatures to match all methods below.
         * 
         * THE ANDROID AND IOS CODE AND RUNTIME BEHAVIOUR MUST ALWAYS BE IN SYNC!
         */

        public class PushNotification
        {
            /// <summary>
            /// Left null unless the sender supplies it, unlike title and message, which default to
            /// empty strings.
            /// </summary>
            public IDictionary< string, string> customData;
            public string title = "";
            public string message = "";
            /// <summary>
            /// True when the notification arrived while the app was in the background.
            /// </summary>
            public bool fromBackground = false;
        }

        /// <summary>
        /// Holds four edge values rather than a position and size, so right and bottom are
        /// distances, not coordinates.
        /// </summary>
        public class Rect
        {
            public double left;
            public double top;
            public double right;
            public double bottom;
        }

        public abstract class Request
        {
            /// <summary>
            /// Set by each request's constructor from a Command constant, so a request built that
            /// way always carries its command name.
            /// </summary>
            public string command;
        }

        public abstract class Response
        {
            /// <summary>
            /// Defaults to success with an empty message, so a handler only needs to touch these
            /// fields on failure.
            /// </summary>
            public bool ok = true;
            public string message = "";
        }

        public class DialPhoneRequest : Request
        {
            public DialPhoneRequest()
            {
                command = Command.dialPhone;
            }
            
            // Instructs the device to open the phone dialog with the given number.
            public string number = "";
        }

        public class DialPhoneResponse : Response
        {
        }

        public class GetUrlRequest : Request
        {
            public GetUrlRequest()
            {
                command = Command.getUrl;
            }
        }

        public class GetUrlResponse : Response
        {
            // The currently set URL.
            public string url = "";
        }

        public class HelloRequest : Request
        {
            public HelloRequest()
            {
                command = Command.hello;
            }
        }

        public class HelloResponse : Response
        {
            public string appCenterInstallID = "";
            public string deviceName = "";
            public bool isAndroid = false; // Guaranteed to be consistent with the platform we are currently running on.
            public bool isIOS = false; // Guaranteed to be consistent with the platform we are currently running on.
            /// <summary>
            /// May be null when none are pending, since no default list is assigned.
            /// </summary>
            public List<PushNotification> pendingPushNotifications;
            /// <summary>
            /// Hands the previously saved JSON back to the page at startup, matching what
            /// saveSerializedPersistentData stored.
            /// </summary>
            public string serializedPersistentData = "";
        }

        public class PushNotificationReceivedRequest : Request
        {
            // Informs javascript of a received push notification.
            // If application was in the background, usually the native implementation raises the app and optionally display a system notification.
            public PushNotificationReceivedRequest()
            {
                command = Command.pushNotificationReceived;
            }
            
            public PushNotification pushNotification;
        }

        public class PushNotificationReceivedResponse : Response
        {
        }

        public class SaveSerializedPersistentDataRequest : Request
        {
            // Save persistent data. The data will be write to disk before the response is processed.
            // We return the status via the response and not a JS event so that javascript can wait for the changes before continuing operation.
            public SaveSerializedPersistentDataRequest()
            {
                command = Command.saveSerializedPersistentData;
            }
            
            /// <summary>
            /// Stored as an opaque string; the native side does not need to parse it.
            /// </summary>
            public string json = "";
        }

        public class SaveSerializedPersistentDataResponse : Response
        {
        }

        public class SetSafeAreaInsetsRequest : Request
        {
            public SetSafeAreaInsetsRequest()
            {
                command = Command.setSafeAreaInsets;
            }
            
            public Rect safeAreaInsetsRect;
        }

        public class SetSafeAreaInsetsResponse : Response
        {
        }

        public class SetThemeRequest : Request
        {
            public SetThemeRequest()
            {
                command = Command.setTheme;
            }
            
            public bool isDark = false;
            /// <summary>
            /// Passed as a string so the page can send any color notation the native side accepts.
            /// </summary>
            public string statusBarColor = "";
        }

        public class SetThemeResponse : Response
        {
            /// <summary>
            /// Setting the theme can change the insets, so the new ones come back with this
            /// response.
            /// </summary>
            public Rect safeAreaInsetsRect;
        }

        public class SetUrlRequest : Request
        {
            public SetUrlRequest()
            {
                command = Command.setUrl;
            }
            
            public string url = "";
        }

        public class SetUrlResponse : Response
        {
        }

        /// <summary>
        /// These strings are the command names shared with the JavaScript side, so renaming one
        /// breaks the message until both sides change together.
        /// </summary>
        public static class Command
        {
            public const string dialPhone = "dialPhone";
            public const string getUrl = "getUrl";
            public const string hello = "hello";
            public const string pushNotificationReceived = "pushNotificationReceived";
            public const string saveSerializedPersistentData = "saveSerializedPersistentData";
            public const string setSafeAreaInsets = "setSafeAreaInsets";
            public const string setTheme = "setTheme";
            public const string setUrl = "setUrl";
        }
    }
}
