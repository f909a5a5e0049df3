/*
 * Plays the title intro. Each letter starts edge-on, rotated 90° about Y, turns to face the viewer
 * in a staggered wave, then turns away the other way. MenuShow then fires and the overlay hides.
 * With ShowTitle off, MenuShow fires in Start with no animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using Galbetro.Components.Managers;
using Galbetro.Components.Manager;
using Galbetro.Helpers;

namespace Galbetro.Components.UI
{
    public class TitleOverlay : BaseComponent
    {
        public List<GameObject> Letters;
        public bool ShowTitle;

        protected OverlayGroup Overlay;

        protected override void Awake()
        {
            Overlay = GetComponent<OverlayGroup>();

            // Set in Awake so the letters are edge-on and unseen during the Constants.Wait.One
            // delay in Show.
            for(int i = 0; i < Letters.Count; i++)
                Letters[i].transform.localRotation = Quaternion.Euler(0f, 90f, 0f);

            base.Awake();
        }

        protected override void Start()
        {
            if(ShowTitle)
                StartCoroutine(Show());
            else
            {
                EventManager.Global.Fire(EventTypeId.MenuShow);
            }

            base.Start();
        }

        private IEnumerator Show()
        {
            yield return Constants.Wait.One;

            EventManager.Global.Fire(EventTypeId.AnimationStart);

            for(int i = 0; i < Letters.Count; i++)
            {
                Letters[i].transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
                // Every Letters entry needs a Text component; otherwise GetComponent returns null
                // and this line throws.
                Letters[i].GetComponent<Text>().color = ColorSchemeManager.Instance.CurrentColorScheme.Font;
            }

            float time = 0f;
            float duration = 1f;
            float letterInterval = 0.5f;
            // Letter i starts at 0.5·i s and turns for 1 s, so 5 letters take 1 + 0.5·4 = 3 s.
            float totalDuration = duration + letterInterval * (Letters.Count - 1);

            while(time < totalDuration)
            {
                time += Time.deltaTime;

                for(int i = 0; i < Letters.Count; i++)
                {
                    // A letter waits until its start time, and because Lerp clamps, finished
                    // letters rest at 0°.
                    if(time > letterInterval * i)
                        Letters[i].transform.localRotation = Quaternion.Euler(0f, Mathf.Lerp(90f, 0f, (time - letterInterval * i) / duration), 0f);
                }

                yield return null;
            }

            time = 0f;
            letterInterval = 0.1f;
            duration = 0.6f;
            // The exit wave is faster: 5 letters take 0.6 + 0.1·4 = 1.0 s and end at -90°.
            totalDuration = duration + letterInterval * (Letters.Count - 1);

            while(time < totalDuration)
            {
                time += Time.deltaTime;

                for(int i = 0; i < Letters.Count; i++)
                {
                    if(time > letterInterval * i)
                        Letters[i].transform.localRotation = Quaternion.Euler(0f, Mathf.Lerp(0f, -90f, (time - letterInterval * i) / duration), 0f);
                }

                yield return null;
            }

            // MenuShow fires only after both waves finish, and the letters stay rotated away.
            EventManager.Global.Fire(EventTypeId.MenuShow);
            Overlay.Hide();
        }
    }
}
