/*
 * Reads one shop section: its type string becomes a SectionType, and each product element becomes
 * an MProduct that is stamped with that type before it is added.
 */
using static SPConstants;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class ShopSection
{
    public ShopSection(JToken data)
    {
        string type = SharedTransformers.TransformString(data.Value<string>("type"));
        // A null type string gives SectionType.None without calling TransformSectionType.
        Type = type == null ? SectionType.None : SharedTransformers.TransformSectionType(type);
        Products = new List<MProduct>();
        JArray array = data.Value<JArray>("products");
        if (array != null)
        {
            for (int i = 0; i < array.Count; i++)
            {
                MProduct product = new MProduct(array[i]);
                product.SectionType = Type;
                Products.Add(product);
            }
        }
    }

    public SectionType Type { get; set; }
    public List<MProduct> Products { get; set; }
}
