using UnityEngine;
using static Galbetro.Helpers.Enums;

namespace Galbetro.Components.Pooling
{
    /// <summary>
    /// A component ComponentManager can hand out again: Pooled marks it free. It registers itself
    /// with ComponentManager when it wakes.
    /// </summary>
    public class Poolable : BaseComponent
    {
        public PoolableType PoolableType;

        public bool Pooled { get; private set; }

        protected override void Awake()
        {
            ComponentManager.Instance.RegisterComponent(this);
            base.Awake();
        }

        /// <summary>
        /// Takes the component out of the pool and shows it.
        /// </summary>
        public void Activate()
        {
            Pooled = false;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides the component and gives it back to the pool.
        /// </summary>
        public virtual void Deactivate()
        {
            Pooled = true;
            gameObject.SetActive(false);
        }
    }
}
