using System.Collections.Generic;
using Il2CppScheduleOne;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.UI.Shop;
using UnityEngine;

namespace WoodKit;

/// <summary>The kit's items: their templates, their game items and their place in the hardware stores.</summary>
public static class Catalog
{
    private static readonly Dictionary<string, ItemSpec> Specs = new();
    /// <summary>Shop prices, read when the item is added: a new price multiplier shows after a restart.</summary>
    private static readonly Dictionary<string, float> Prices = new();

    internal static IEnumerable<ItemSpec> All => Specs.Values;
    public static ItemSpec Get(string id) => id != null && Specs.TryGetValue(id, out var s) ? s : null;

    public static void Add(ItemSpec spec)
    {
        if (spec.Template == null)
        {
            var t = spec.BuildModel();
            t.SetActive(false);
            Object.DontDestroyOnLoad(t);
            spec.Template = t;
        }
        Specs[spec.Id] = spec;
        Prices[spec.Id] = spec.Price * Kit.PriceMultiplier();
        Registry.AddToRegistry(new ItemDefinition { ID = spec.Id, Name = spec.Name, Description = spec.Description, Icon = Icon(spec.IconColor) });
        ListInShops();
    }

    /// <summary>Every kit item goes on sale in each hardware store there is now.</summary>
    internal static void ListInShops()
    {
        foreach (var shop in ShopInterface.AllShops)
        {
            if (shop == null || shop.ShopName == null || !shop.ShopName.Contains("Hardware")) continue;
            foreach (var s in Specs.Values)
                if (!shop.Listings.Exists(l => l.Item?.ID == s.Id))
                    shop.Listings.Add(new ShopListing { Item = Registry.GetItem(s.Id), Price = Prices[s.Id] });
        }
    }

    private static Sprite Icon(Color c)
    {
        var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        var px = new Color32[32 * 32];
        for (int i = 0; i < px.Length; i++) px[i] = c;
        tex.SetPixels32(px);
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f);
    }
}
