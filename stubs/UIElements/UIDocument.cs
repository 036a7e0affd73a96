// Stand-in for UI Toolkit's UIDocument, PanelSettings and VisualTreeAsset (read from UXML), and the panel's per-frame work.
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class PanelSettings : ScriptableObject
    {
    }

    public class VisualTreeAsset : ScriptableObject
    {
        private XElement _uxml;

        /// <summary>Host entry: reads a UXML file (VisualElement, Label, Button with name and text; other tags become VisualElements).</summary>
        public static VisualTreeAsset FromFile(string path)
        {
            var asset = CreateInstance<VisualTreeAsset>();
            asset._uxml = XDocument.Load(path).Root;
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }

        /// <summary>A new element holding a fresh copy of the UXML root's children.</summary>
        public VisualElement CloneTree()
        {
            var root = new VisualElement();
            AddChildren(root, _uxml);
            return root;
        }

        private static void AddChildren(VisualElement parent, XElement xml)
        {
            foreach (var x in xml.Elements())
            {
                var element = x.Name.LocalName switch
                {
                    "Label" => new Label(),
                    "Button" => new Button(),
                    _ => new VisualElement()
                };
                element.name = (string)x.Attribute("name");
                if (element is TextElement textElement && x.Attribute("text") != null)
                {
                    textElement.text = x.Attribute("text").Value;
                }
                parent.Add(element);
                AddChildren(element, x);
            }
        }
    }

    /// <summary>
    /// Shows a visual tree: each enable clones visualTreeAsset afresh (an empty root without one) and
    /// queues a GeometryChangedEvent on the root for the next frame step.
    /// </summary>
    public class UIDocument : MonoBehaviour
    {
        internal static readonly List<UIDocument> shown = new List<UIDocument>();

        private VisualElement _root;

        [field: SerializeField] public PanelSettings panelSettings { get; set; }
        [field: SerializeField] public VisualTreeAsset visualTreeAsset { get; set; }

        public VisualElement rootVisualElement => _root;

        /// <summary>Host entry: the enabled documents, in the order they were enabled.</summary>
        public static IReadOnlyList<UIDocument> Shown => shown;

        private void OnEnable()
        {
            _root = visualTreeAsset != null ? visualTreeAsset.CloneTree() : new VisualElement();
            _root.isPanelRoot = true;
            shown.Add(this);
            Panel.QueueGeometryChanged(_root);
        }

        private void OnDisable()
        {
            _root.isPanelRoot = false;
            shown.Remove(this);
            Panel.DropDetachedFocus();
        }
    }

    /// <summary>The panel's frame work: due scheduled items, then pending geometry events.</summary>
    internal static class Panel
    {
        private static readonly List<ScheduledItem> _items = new List<ScheduledItem>();
        private static readonly List<VisualElement> _pendingGeometry = new List<VisualElement>();

        static Panel()
        {
            EngineLoop.FrameWork += Update;
            EngineLoop.ResetWork += Reset;
        }

        internal static void Schedule(ScheduledItem item) => _items.Add(item);

        internal static void QueueGeometryChanged(VisualElement root) => _pendingGeometry.Add(root);

        internal static void DropDetachedFocus()
        {
            var focused = FocusController.Shared.focusedElement;
            if (focused != null && !focused.IsAttached) FocusController.Shared.focusedElement = null;
        }

        /// <summary>A due item runs only if its element is still in an enabled document; it is dropped either way.</summary>
        private static void Update()
        {
            foreach (var item in _items.ToArray())
            {
                if (!item.IsDue) continue;
                _items.Remove(item);
                if (item.element.IsAttached) item.action();
            }

            var roots = _pendingGeometry.ToArray();
            _pendingGeometry.Clear();
            foreach (var root in roots)
            {
                if (root.IsAttached) root.SendEvent(GeometryChangedEvent.GetPooled());
            }
        }

        private static void Reset()
        {
            _items.Clear();
            _pendingGeometry.Clear();
            FocusController.Shared.focusedElement = null;
            UIDocument.shown.Clear();
        }
    }
}
