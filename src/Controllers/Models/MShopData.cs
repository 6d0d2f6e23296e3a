/*
 * Builds the whole shop model from one JSON token. The constructor walks the sections,
 * vip_products, item_sections and campaigns arrays in turn and wraps each element in its own model
 * class, then wraps the extra object in ShopExtra.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class MShopData
{
    public MShopData(JToken data)
    {
        Sections = new List<ShopSection>();
        // Value<JArray> gives null for a missing key, so an absent array leaves the list empty
        // instead of throwing.
        JArray sectionsArray = data.Value<JArray>("sections");
        if (sectionsArray != null)
        {
            for (int i = 0; i < sectionsArray.Count; i++)
            {
                Sections.Add(new ShopSection(sectionsArray[i]));
            }
        }

        VIPProducts = new List<VIPProduct>();
        JArray vipArray = data.Value<JArray>("vip_products");
        if (vipArray != null)
        {
            for (int i = 0; i < vipArray.Count; i++)
            {
                VIPProducts.Add(new VIPProduct(vipArray[i]));
            }
        }

        ItemSections = new List<ItemSection>();
        JArray itemSectionsArray = data.Value<JArray>("item_sections");
        if (itemSectionsArray != null)
        {
            for (int i = 0; i < itemSectionsArray.Count; i++)
            {
                ItemSections.Add(new ItemSection(itemSectionsArray[i]));
            }
        }

        JArray campaignsArray = data.Value<JArray>("campaigns");
        if (campaignsArray != null)
        {
            // Unlike the other lists, Campaigns is created only inside this branch, so it is null,
            // not empty, when the payload has no campaigns array.
            Campaigns = new List<Campaign>(campaignsArray.Count);
            for (int i = 0; i < campaignsArray.Count; i++)
            {
                Campaigns.Add(new Campaign(campaignsArray[i]));
            }
        }

        // Extra is always built; with no extra key ShopExtra gets null and leaves its strings
        // null.
        Extra = new ShopExtra(data.Value<JToken>("extra"));
    }

    public List<ShopSection> Sections { get; set; }
    public List<VIPProduct> VIPProducts { get; set; }
    public List<ItemSection> ItemSections { get; set; }
    public List<Campaign> Campaigns { get; set; }
    public ShopExtra Extra { get; set; }
}
