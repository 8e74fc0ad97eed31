/*
 * Logs each trigger entry with the collider's name, layer and root object, at most once per second
 * for each name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValheimScooter
{
    /// <summary>Logs colliders entering this trigger, at most once a second per collider.</summary>
    public class TrampleProbe : MonoBehaviour
    {
        private readonly Dictionary<string, float> _last = new Dictionary<string, float>();

        private void OnTriggerEnter(Collider c)
        {
            Say("enter", c);
        }
        private void Say(string what, Collider c)
        {
            // The key is built from the event and the collider name, so colliders that share a
            // name share one throttle. An entry at 10.2 s logs, a repeat at 10.9 s is skipped and
            // one at 11.3 s logs again.
            string key = what + c.name;
            if (_last.TryGetValue(key, out float t) && Time.time - t < 1f) return;
            _last[key] = Time.time;
            Plugin.Log.LogInfo($"trample probe {what}: {c.name} layer={LayerMask.LayerToName(c.gameObject.layer)} root={c.transform.root.name}");
        }
    }
}
