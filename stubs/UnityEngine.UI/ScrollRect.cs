// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): the scrolled content and the scroll position as plain
// values (0..1 each way; a new position calls onValueChanged). Nothing is laid out, so nothing moves. A placeholder
// scroll view gets a blank "Content" child as its content, as the prefab would hold.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : UnityEngine.EventSystems.UIBehaviour
    {
        public enum MovementType { Elastic, Clamped }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        RectTransform contentTransform;
        Vector2 position = new Vector2(0f, 1f);

        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public RectTransform content
        {
            get
            {
                if (contentTransform == null && gameObject.placeholder)
                {
                    var go = new GameObject("Content", gameObject.asset, true);
                    go.transform.SetParent(transform, false);
                    contentTransform = (RectTransform)go.transform;
                }
                return contentTransform;
            }
            set { contentTransform = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return position; }
            set
            {
                if (value == position) return;
                position = value;
                // Fires at once; Unity fires onValueChanged from LateUpdate after the content has
                // moved.
                onValueChanged.Invoke(position);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return position.x; }
            set { normalizedPosition = new Vector2(value, position.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return position.y; }
            set { normalizedPosition = new Vector2(position.x, value); }
        }
    }
}
