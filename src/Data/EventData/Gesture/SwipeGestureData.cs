using UnityEngine;

namespace Galbetro.Data.EventData.Gesture
{
    /// <summary>
    /// Data of a touch move: NormalizedSwipeDelta is the move as a share of the screen's width and
    /// height.
    /// </summary>
    public class SwipeGestureData
    {
        public Vector2 NormalizedSwipeDelta;
    }
}
