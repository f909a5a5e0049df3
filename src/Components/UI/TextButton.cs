/*
 * Gives a UI element press feedback: pointer down fires ButtonPressed and grows the element to
 * 105% of its Awake scale, and pointer up or pointer exit restores that scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Galbetro.Components.Managers;

namespace Galbetro.Components.UI
{
    public class TextButton : BaseComponent,
                              IPointerDownHandler,
                              IPointerUpHandler,
                              IPointerExitHandler
    {
        protected Vector3 DefaultScale;
        protected Vector3 HoverScale;

        protected override void Awake()
        {
            // The scale is captured once, so for example 2,2,2 gives a pressed scale of 2.1, and
            // release always returns to this captured value.
            DefaultScale = transform.localScale;
            HoverScale = 1.05f * DefaultScale;

            base.Awake();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            transform.localScale = DefaultScale;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            EventManager.Global.Fire(EventTypeId.ButtonPressed);

            transform.localScale = HoverScale;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            transform.localScale = DefaultScale;
        }
    }
}
