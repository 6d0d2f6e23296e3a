/*
 * Turns an array of category tokens into MItemCategory entries, either one entry per token or
 * regrouped for a gift view. Regrouping keeps Card and Cue categories as they are and merges the
 * items of every other category into a single Gifts category.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
using System.Linq;

public class MGiftsCategory : BaseModel
{
    public MItemCategory[] Data;

    public MGiftsCategory(JToken catDataJT)
    {
        JArray catDataArray = catDataJT.Value<JArray>();
        CreateGifts(catDataArray);
    }

    public MGiftsCategory(JToken catDataJT, bool groupGifts)
    {
        JArray catDataArray = catDataJT.Value<JArray>();
        if (groupGifts)
        {
            GroupGifts(catDataArray);
        }else
        {
            CreateGifts(catDataArray);
        }
    }

    private void CreateGifts(JArray dt){
        Data = new MItemCategory[dt.Count];
        for (int i = 0; i < dt.Count; i++)
        {
            Data[i] = new MItemCategory(dt[i]);
        }
    }

    /// <summary>
    /// The result has an empty placeholder at index 0 (Items null, Title empty), the merged Gifts
    /// category at index 1, and then Card and Cue categories in input order. For example, [Food,
    /// Cue, Drink, Card] becomes [placeholder, Gifts(Food+Drink items), Cue, Card].
    /// </summary>
    private void GroupGifts(JArray dt){
        List<MItemCategory> groupedGifts = new List<MItemCategory>();
        groupedGifts.Add(new MItemCategory());
        MItemCategory groupedItemCategory = new MItemCategory();
        // The title comes from LocalizationManager, so that manager has to be ready before
        // grouping.
        groupedItemCategory.Title = LocalizationManager.instance.GetLocalizedValue("kGifts");
        groupedItemCategory.Type = SPConstants.ItemCategory.Gifts;
        List<MItem> combinedGiftsList = new List<MItem>();
        for (int i = 0; i < dt.Count; i++)
        {
            MItemCategory currCategory = new MItemCategory(dt[i]);
            if(currCategory.Type == SPConstants.ItemCategory.Card || currCategory.Type == SPConstants.ItemCategory.Cue){
                groupedGifts.Add(currCategory);
            }else{
                combinedGiftsList.AddRange(currCategory.Items.ToList());
            }
        }
        // OrderByDescending puts VIP items first and is stable, so items keep their input order
        // within the VIP group and within the non-VIP group.
        groupedItemCategory.Items = combinedGiftsList.OrderByDescending(x=>x.isVip).ToArray();
        groupedGifts.Insert(1,groupedItemCategory);
        Data = groupedGifts.ToArray();
    }
}
