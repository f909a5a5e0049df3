/*
 * Shows a weapon icon after pickup hits when the shooter pivot supports more than one shooter. It
 * hides the icon when only one shooter is supported or on a PolyDestroyed with false. The sprite
 * changes only when the shooter count differs from the last count seen. Show and Hide share one
 * fade handle, so a new fade cancels the old one instead of running against it.
 */
using UnityEngine;
using UnityEngine.UI;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;

namespace Galbetro.Components.UI
{
    public class WeaponOverlay : BaseComponent
    {
        public Image WeaponImage;
        public Sprite MonoSprite;
        public Sprite DuoSprite;
        public Sprite TrioSprite;
        public Sprite QuattroSprite;

        protected OverlayGroup Overlay;

        /// <summary>
        /// The last ShooterCount seen; it starts at 0, so the first pickup with a nonzero count
        /// sets the sprite.
        /// </summary>
        private int currentWeapon;
        private Coroutine FadeCoroutine;

        private static int[] EventTypes = {
            EventTypeId.PickupHit,
            EventTypeId.PolyDestroyed
        };

        protected override void Awake()
        {
            Overlay = GetComponent<OverlayGroup>();

            base.Awake();
        }

        public override void SubscribeEvents()
        {
            EventManager.Global.Subscribe(this, EventTypes);
        }

        public override void OnEvent(int eventName,
                                     object data)
        {
            switch(eventName)
            {
                case EventTypeId.PickupHit:
                    if(ShooterPivot.Instance.SupportedShooterCount == 1)
                        Hide();
                    else
                    {
                        if(ShooterPivot.Instance.ShooterCount != currentWeapon)
                        {
                            currentWeapon = ShooterPivot.Instance.ShooterCount;

                            // With one shooter active, the sprite follows the supported count (2
                            // gives Duo, 3 gives Trio, 4 gives Quattro, anything else gives Mono);
                            // with more than one active it is Mono.
                            if(currentWeapon == 1)
                            {
                                if(ShooterPivot.Instance.SupportedShooterCount == 2)
                                    WeaponImage.sprite = DuoSprite;
                                else if(ShooterPivot.Instance.SupportedShooterCount == 3)
                                    WeaponImage.sprite = TrioSprite;
                                else if(ShooterPivot.Instance.SupportedShooterCount == 4)
                                    WeaponImage.sprite = QuattroSprite;
                                else
                                    WeaponImage.sprite = MonoSprite;
                            }
                            else WeaponImage.sprite = MonoSprite;
                        }

                        Show();
                    }

                    break;
                case EventTypeId.PolyDestroyed:
                    // data must be a boxed bool, and only false hides the icon.
                    if(!(bool) data)
                        Hide();

                    break;
            }
        }

        private void StopFade()
        {
            if(FadeCoroutine != null)
            {
                StopCoroutine(FadeCoroutine);

                FadeCoroutine = null;
            }
        }

        private void Show()
        {
            // Skips when the overlay is already fully shown, so repeated pickups don't restart the
            // fade; a partly faded overlay fades in again from 0.
            if(Overlay.CanvasGroup.alpha != 1f)
            {
                StopFade();

                FadeCoroutine = StartCoroutine(Overlay.Fade(0f, 1f, 0.5f, false, true));
            }
        }

        private void Hide()
        {
            // Skips when the overlay is already fully hidden; otherwise any running fade is
            // cancelled and a fade from 1 to 0 starts.
            if(Overlay.CanvasGroup.alpha != 0f)
            {
                StopFade();
                
                FadeCoroutine = StartCoroutine(Overlay.Fade(1f, 0f, 0.5f, true));
            }
        }
    }
}
