// Stand-in for Unity's uGUI (UnityEngine.UI), UnityEvents and the navigation mesh (UnityEngine.AIModule):
// UI components hold their values; a button's onClick runs its listeners; the navmesh is flat walkable areas.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot = new(0.5f, 0.5f), sizeDelta, anchoredPosition;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new();
        public void AddListener(UnityAction a) => _calls.Add(a);
        public void Invoke() { foreach (var a in _calls.ToArray()) a(); }
    }
}

namespace UnityEngine.UI
{
    public enum HorizontalWrapMode { Wrap, Overflow }

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public sealed class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public HorizontalWrapMode horizontalOverflow;
        public bool supportRichText;
    }

    public sealed class Image : Graphic { }

    public sealed class Button : MonoBehaviour
    {
        public sealed class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new();
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit { public Vector3 position; public float distance; public bool hit; }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>Walkable ground: flat rectangles (x, z from min to max) at a height. Set by the game stand-in.</summary>
        public static readonly List<(Vector3 Min, Vector3 Max)> Areas = new();

        /// <summary>The nearest walkable point within maxDistance of the source.</summary>
        public static bool SamplePosition(Vector3 source, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (var (min, max) in Areas)
            {
                var q = new Vector3(Mathf.Clamp(source.x, min.x, max.x), min.y, Mathf.Clamp(source.z, min.z, max.z));
                float d = Vector3.Distance(q, source);
                if (d <= maxDistance && d < best) { best = d; hit = new NavMeshHit { position = q, distance = d, hit = true }; }
            }
            return hit.hit;
        }
    }
}
