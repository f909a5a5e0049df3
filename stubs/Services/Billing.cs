// Stand-in for the app store's billing service. It knows the products and prices of its catalogue
// setting and answers unpaid: a purchase is declined and a restore finds nothing, unless a test's
// own call to MarkOwned says the player owns the product.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Billing
{
    public class Product
    {
        public string Id;
        public string Price;
    }

    public static class Store
    {
        /// <summary>Host setting: product id to localized price.</summary>
        public static readonly Dictionary<string, string> Catalogue = new Dictionary<string, string>();

        private static readonly HashSet<string> owned = new HashSet<string>();

        /// <summary>Test only: the player has paid for this product.</summary>
        public static void MarkOwned(string id) => owned.Add(id);

        /// <summary>Host: the device starts again, owning nothing.</summary>
        public static void Reset() => owned.Clear();

        public static Product GetProduct(string id) =>
            Catalogue.TryGetValue(id, out var price) ? new Product { Id = id, Price = price } : null;

        public static void Purchase(string id, Action<Product> onSuccess, Action<string> onFailure)
        {
            var product = GetProduct(id);
            if (product != null && owned.Contains(id))
            {
                Host.Print("store: purchase of " + id + " succeeded");
                onSuccess(product);
            }
            else
            {
                Host.Print("store: purchase of " + id + " declined");
                onFailure("declined");
            }
        }

        public static void Restore(Action<List<Product>> onRestored)
        {
            var list = new List<Product>();
            foreach (var id in owned)
                if (GetProduct(id) != null) list.Add(GetProduct(id));
            Host.Print("store: restore found " + list.Count + " product(s)");
            onRestored(list);
        }
    }
}
