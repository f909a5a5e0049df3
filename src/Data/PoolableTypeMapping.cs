using System;
using UnityEngine;
using static Galbetro.Helpers.Enums;

namespace Galbetro.Data
{
    /// <summary>
    /// The prototype ComponentManager instantiates when no pooled component of the type is free.
    /// </summary>
    [Serializable]
    public class PoolableTypeMapping
    {
        public PoolableType PoolableType;
        public GameObject Prototype;
    }
}
