/*
 * Maps each Id value to a fixed string name through a table that the static constructor fills
 * once, before the first call to AsString; the extension method only reads from that table.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public static class DatProxyUtilities
{
    static Dictionary<Id, string> IDStringTable;

    public static string AsString(this Id value)
    {
        // An Id that has no entry in the table makes the dictionary indexer throw
        // KeyNotFoundException instead of returning null.
        return IDStringTable[value];
    }

    static DatProxyUtilities()
    {
        IDStringTable = new Dictionary<Id, string>()
        {
            {Id.None, "None"},
            {Id.ingredients01, "ingredients01"},
            {Id.ingredients02, "ingredients02"},
            {Id.ingredients03, "ingredients03"},
            {Id.ingredients04, "ingredients04"},
            {Id.utensils_stove, "utensils_stove"},
            {Id.utensils_oven, "utensils_oven"},
            {Id.utensils_blender, "utensils_blender"},
            {Id.utensils_cuttingboard, "utensils_cuttingboard"},
            {Id.utensils_bbq, "utensils_bbq"},
            {Id.recipe_salad, "recipe_salad"},
            {Id.recipe_sandwich, "recipe_sandwich"},
            {Id.recipe_pizza, "recipe_pizza"},
            {Id.utensils_bundle01, "utensils_bundle01"},
            {Id.recipe_bundle01, "recipe_bundle01"},
            {Id.ingredients_bundle01, "ingredients_bundle01"},
            {Id.themebundle_all01, "themebundle_all01"}
        };
    }
}
