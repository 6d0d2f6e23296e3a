/*
 * MItemCategory groups shop items under one category. The token constructor reads the category
 * type and builds an MItem for each entry of its items array through
 * TransformUndefinedToBaseModel. It then picks a fixed display title from the type. The
 * parameterless constructor makes an empty placeholder with null Items and an empty Title.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

public class MItemCategory : BaseModel
{
    public MItemCategory(JToken itemCatDataJT) {
        Type = SharedTransformers.TransformItemCategory(itemCatDataJT.Value<string>("type"));
        JArray itemDataJA = itemCatDataJT.Value<JArray>("items");
        // The array is sized from the JSON array, so an empty items array gives a zero-length
        // array rather than null.
        Items = new MItem[itemDataJA.Count];
        for (int i = 0; i < itemDataJA.Count; i++)
        {
            Items[i] = SharedTransformers.TransformUndefinedToBaseModel<MItem>(itemDataJA[i]);
        }
        // Types with no case here, such as Empty or Gifts, leave Title unset, so it stays null for
        // token-built categories.
        switch(Type){
            case SPConstants.ItemCategory.Cue:
                Title = "ISTAKA";
                break;
            case SPConstants.ItemCategory.Card:
                Title = "TAŞ";
            	break;
            case SPConstants.ItemCategory.Drink:
                Title =  "İÇECEK";
            	break;
            case SPConstants.ItemCategory.Entertainment:
                Title = "EĞLENCE";
            	break;
            case SPConstants.ItemCategory.Flirt:
                Title = "FLÖRT";
            	break;
            case SPConstants.ItemCategory.Food:
                Title = "YİYECEK";
            	break;
            case SPConstants.ItemCategory.Luck:
                Title = "ŞANS";
            	break;
            case SPConstants.ItemCategory.Luxury:
                Title = "LÜKS";
            	break;
            case SPConstants.ItemCategory.Pot:
                Title = "ÇANAK";
            	break;
            case SPConstants.ItemCategory.Tobacco:
                Title = "TÜTÜN";
            	break;
        }
    }

    public MItemCategory(){
        Items = null;
        Title = string.Empty;
    }

    public MItem[] Items { get; set; }
    public SPConstants.ItemCategory Type { get; set; }
    public string Title { get; set; }
}
