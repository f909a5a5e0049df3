/*
 * Sets the anchors and anchored position of a GameObject's RectTransform.
 */
using UnityEngine;

namespace Galbetro.Helpers
{
    public static class UIHelper
    {
        public static void Anchor(GameObject gameObject, Vector2 anchorMin, Vector2 anchorMax)
        {
            // The cast throws InvalidCastException when the object has a plain Transform rather
            // than a RectTransform.
            var rect = (RectTransform)gameObject.transform;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
        }

        public static void Position(GameObject gameObject, float x, float y)
        {
            ((RectTransform)gameObject.transform).anchoredPosition = new Vector2(x, y);
        }
    }
}
