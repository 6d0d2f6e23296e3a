/*
 * A shop section listing ItemProducts built from the token's products array; without that array,
 * Products is an empty list, not null.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class ItemSection
{
    public ItemSection(JToken data)
    {
        Products = new List<ItemProduct>();
        JArray array = data.Value<JArray>("products");
        if (array != null)
        {
            for (int i = 0; i < array.Count; i++)
            {
                Products.Add(new ItemProduct(array[i]));
            }
        }
    }

    public List<ItemProduct> Products { get; set; }
}
