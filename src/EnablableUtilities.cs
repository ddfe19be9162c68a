/*
 * Maps each EnablableType to a fixed name string through a table that the static constructor
 * builds once; AsString only reads from it.
 */
using System.Collections.Generic;
using UnityEngine;

public static class EnablableUtilities
{
    static Dictionary<EnablableType, string> IDStringTable;

    public static string AsString(this EnablableType value)
    {
        // A type with no entry throws KeyNotFoundException. The names differ from the enum names,
        // so DefaultShop gives "Start" and TableViewShop gives "counter_cart".
        return IDStringTable[value];
    }

    static EnablableUtilities()
    {
        IDStringTable = new Dictionary<EnablableType, string>()
        {
            {EnablableType.DefaultShop, "Start"},
            {EnablableType.TableViewShop, "counter_cart"},
            {EnablableType.FoodMenuShop, "counter_menu"},
            {EnablableType.FridgeShop, "kitchen_fridge"},
            {EnablableType.ToolShop, "kitchen_tool"},
            {EnablableType.CuttingBoardShop, "cooking_cuttingboard"},
            {EnablableType.StoveShop, "cooking_stove"},
            {EnablableType.OvenShop, "cooking_oven"},
            {EnablableType.BBQShop, "cooking_bbq"},
        };
    }
}
