// Stand-in for Fabric Answers analytics: prints the events the game reports.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric.Answers
{
    /// <summary>
    /// Only writes each event to the Unity log, where the real Answers client reports it to the
    /// Fabric service.
    /// </summary>
    public static class Answers
    {
        public static void LogLevelStart(string levelName, Dictionary<string, object> customAttributes = null)
        {
            Debug.Log("[answers] level start: " + levelName + Attributes(customAttributes));
        }

        public static void LogLevelEnd(string levelName, double? score = null, bool? success = null, Dictionary<string, object> customAttributes = null)
        {
            Debug.Log("[answers] level end: " + levelName
                + (score.HasValue ? ", score " + score.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "")
                + (success.HasValue ? ", success " + success.Value : "")
                + Attributes(customAttributes));
        }

        private static string Attributes(Dictionary<string, object> attributes)
        {
            if (attributes == null || attributes.Count == 0) return "";
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, object> kv in attributes) parts.Add(kv.Key + "=" + kv.Value);
            return " {" + string.Join(", ", parts) + "}";
        }
    }
}
