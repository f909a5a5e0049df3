using Galbetro.Components.Manager;
using Galbetro.Components.Managers;
using Galbetro.Components.Pooling;
using Galbetro.Helpers;
using Galbetro.Helpers.Pools;
using UnityEngine;

namespace Galbetro.Components.Poly
{
    /// <summary>
    /// One side of the poly. A bullet lights it; a bullet on a lit edge is a miss, which
    /// Polymaster either takes back (the edge goes dark) or ends the run with.
    /// </summary>
    public class Edge : Poolable
    {
        public GameObject GlowObject;

        public Bullet HitBullet { get; private set; }
        public bool Lit { get; private set; }
        public bool Critical { get; private set; }
        public bool Killer { get; private set; }

        protected Renderer GlowRenderer;
        private float _alpha = 1f;

        protected override void Awake()
        {
            GlowRenderer = GlowObject.GetComponent<Renderer>();
            base.Awake();
        }

        public void Reset()
        {
            HitBullet = null;
            Lit = false;
            Critical = false;
            Killer = false;
            _alpha = 1f;
            SetColor();
        }

        /// <summary>
        /// A bullet touches the edge.
        /// </summary>
        public void Hit(Bullet bullet)
        {
            HitBullet = bullet;

            if (!Lit)
            {
                Lit = true;
                SetColor();
                EventManager.Global.Fire(EventType.EdgeHit, this);
                return;
            }

            var edgesHit = Polymaster.Instance.EdgesHit;
            EventManager.Global.Fire(EventType.EdgeDegenerate, this);

            // Only a miss Polymaster took back darkens the edge, the one that shrinks the poly to
            // its death in Size mode too; an instant or critical-edge death, or a miss an ultra
            // shot absorbed, leaves it lit.
            if (Polymaster.Instance.EdgesHit < edgesHit)
            {
                Lit = false;
                if (Polymaster.Instance.CurrentSettings.Deathmode == Enums.Deathmode.CriticalEdge)
                {
                    Critical = true;
                    EventManager.Global.Fire(EventType.CriticalEdgeSet);
                }
                SetColor();
            }
        }

        /// <summary>
        /// Colours the edge from the current scheme by its state.
        /// </summary>
        public void SetColor()
        {
            var scheme = ColorSchemeManager.Instance.CurrentColorScheme;
            var color = Killer || (Critical && !Lit) ? scheme.Degen : Lit ? scheme.Highlight : scheme.Glow;
            GlowRenderer.material.color = color.A(_alpha);
        }

        public void SetKiller()
        {
            Killer = true;
            SetColor();
        }

        public void RemoveKiller()
        {
            Killer = false;
            SetColor();
        }

        /// <summary>
        /// Fades the edge out: 0 is fully shown and 1 gone.
        /// </summary>
        public void FadeTo(float t)
        {
            _alpha = 1f - Mathf.Clamp01(t);
            SetColor();
        }
    }
}
