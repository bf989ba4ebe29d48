// Stand-in for Android Java bridge (AndroidJavaClass, AndroidJavaObject): keeps the intent a share builds and prints the intent startActivity would start.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>A Java object seen from C#. The stand-in knows what NativeShare needs of android.content.Intent,
    /// android.net.Uri and the Unity player's activity; other calls return default values.</summary>
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Stand-in extra: the intents passed to startActivity (as printed).</summary>
        public static readonly List<string> StartedIntents = new List<string>();

        private readonly string m_ClassName;
        // Intent state
        private string m_Action;
        private string m_Type;
        private readonly List<KeyValuePair<string, object>> m_Extras = new List<KeyValuePair<string, object>>();
        private AndroidJavaObject m_Target;     // a chooser's intent
        private string m_Title;                 // a chooser's title
        private string m_Uri;                   // android.net.Uri

        public AndroidJavaObject(string className, params object[] args)
        {
            // The constructor arguments are ignored in this stub: no Java object is created,
            // unlike Unity, which passes them to the Java class's constructor.
            m_ClassName = className;
        }

        public void Call(string methodName, params object[] args)
        {
            // Only startActivity is acted on in this stub; it records and logs the intent, while
            // every other void call does nothing, unlike Unity, which invokes the named Java
            // method.
            if (methodName == "startActivity" && args.Length > 0)
            {
                string intent = Describe(args[0] as AndroidJavaObject);
                StartedIntents.Add(intent);
                Debug.Log("[android] startActivity " + intent);
            }
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            object result = null;
            // Only an Intent's setAction, setType and putExtra are handled; any other call returns
            // default(ReturnType) rather than calling Java as Unity does.
            if (m_ClassName == "android.content.Intent")
            {
                switch (methodName)
                {
                    case "setAction":
                        m_Action = args.Length > 0 ? Convert.ToString(args[0]) : null;
                        result = this;
                        break;
                    case "setType":
                        m_Type = args.Length > 0 ? Convert.ToString(args[0]) : null;
                        result = this;
                        break;
                    case "putExtra":
                        if (args.Length > 1) m_Extras.Add(new KeyValuePair<string, object>(Convert.ToString(args[0]), args[1]));
                        result = this;
                        break;
                }
            }
            return result is ReturnType ? (ReturnType)result : default(ReturnType);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            // Only the four Intent constants and UnityPlayer.currentActivity are known here; any
            // other static field reads as default(FieldType), where Unity reads the real Java
            // field.
            object value = StaticField(m_ClassName, fieldName);
            return value is FieldType ? (FieldType)value : default(FieldType);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            object result = null;
            if (m_ClassName == "android.net.Uri" && methodName == "parse" && args.Length > 0)
            {
                AndroidJavaObject uri = new AndroidJavaObject("android.net.Uri");
                uri.m_Uri = Convert.ToString(args[0]);
                result = uri;
            }
            else if (m_ClassName == "android.content.Intent" && methodName == "createChooser" && args.Length > 0)
            {
                AndroidJavaObject chooser = new AndroidJavaObject("android.content.Intent");
                chooser.m_Action = "android.intent.action.CHOOSER";
                chooser.m_Target = args[0] as AndroidJavaObject;
                chooser.m_Title = args.Length > 1 ? Convert.ToString(args[1]) : null;
                result = chooser;
            }
            return result is ReturnType ? (ReturnType)result : default(ReturnType);
        }

        /// <summary>
        /// Empty in this stub, whereas Unity releases the Java reference here.
        /// </summary>
        public void Dispose()
        {
        }

        public override string ToString()
        {
            if (m_Uri != null) return m_Uri;
            if (m_ClassName == "android.content.Intent") return Describe(this);
            return m_ClassName;
        }

        private static object StaticField(string className, string fieldName)
        {
            if (className == "android.content.Intent")
            {
                switch (fieldName)
                {
                    case "ACTION_SEND": return "android.intent.action.SEND";
                    case "EXTRA_SUBJECT": return "android.intent.extra.SUBJECT";
                    case "EXTRA_TEXT": return "android.intent.extra.TEXT";
                    case "EXTRA_STREAM": return "android.intent.extra.STREAM";
                }
            }
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
            return null;
        }

        private static string Describe(AndroidJavaObject intent)
        {
            if (intent == null) return "(null intent)";
            StringBuilder sb = new StringBuilder();
            sb.Append("Intent { action=").Append(intent.m_Action);
            if (intent.m_Type != null) sb.Append(", type=").Append(intent.m_Type);
            if (intent.m_Title != null) sb.Append(", title=\"").Append(intent.m_Title).Append('"');
            foreach (KeyValuePair<string, object> e in intent.m_Extras)
                sb.Append(", extra ").Append(e.Key).Append("=\"").Append(e.Value).Append('"');
            if (intent.m_Target != null) sb.Append(", target=").Append(Describe(intent.m_Target));
            sb.Append(" }");
            return sb.ToString();
        }
    }

    /// <summary>A Java class seen from C#: its static fields and methods.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
