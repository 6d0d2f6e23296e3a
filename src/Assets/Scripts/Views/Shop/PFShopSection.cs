/*
 * Fills a shop section with one item per product, cloned from a prefab into content:
 * ShopProductItem for a section's products, ShopVIPItem for a VIP list. Each item gets the same
 * action callback. Items are added after any already in content, so calling twice shows each
 * product twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BaseClasses;

public class PFShopSection : BaseMonoBehaviour
{

    public GameObject content;

    public ShopProductItem productItemPrefab;

    public ShopVIPItem vipItemPrefab;

    #region PublicMethods

    public void SetData(ShopSection section, Action<string, bool> action)
    {
        for (int i = 0; i < section.Products.Count; i++)
        {
            ShopProductItem item = Instantiate(productItemPrefab, content.transform, false);
            item.SetData(section.Products[i], action);
        }
    }

    public void SetData(List<VIPProduct> products, Action<string, bool> action)
    {
        for (int i = 0; i < products.Count; i++)
        {
            ShopVIPItem item = Instantiate(vipItemPrefab, content.transform, false);
            item.SetData(products[i], action);
        }
    }

    #endregion
}
