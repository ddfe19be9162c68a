/*
 * Maps each PanelTags value to a fixed name string through a static lookup table, exposed as the
 * AsString extension method.
 */
using System.Collections.Generic;

public static class PanelTagUtilities
{
    /// <summary>
    /// Each PanelTags member needs a row here: a member without one makes AsString throw
    /// KeyNotFoundException instead of returning a name.
    /// </summary>
    private static Dictionary<PanelTags, string> IDStringTable = new Dictionary<PanelTags, string>
    {
        {PanelTags.Custom, "Custom"},
        {PanelTags.InventoryPanel, "InventoryPanel"},
        {PanelTags.CuttingBoardPanel, "CuttingBoardPanel"},
		{PanelTags.CondimentPanel, "CondimentPanel"},
		{PanelTags.SaucePanel, "SaucePanel"},
		{PanelTags.PastaPanel, "PastaPanel"},
		{PanelTags.StovePanel, "StovePanel"},
		{PanelTags.StagePanel, "StagePanel"},
		{PanelTags.SlicePanel, "SlicePanel"},
		{PanelTags.OvenPanel, "OvenPanel"},
		{PanelTags.FluidSaucePanel, "FluidSaucePanel"},
		{PanelTags.CheesePanel, "CheesePanel"},
		{PanelTags.DressingPanel, "DressingPanel"},
		{PanelTags.BladePanel, "BladePanel"},
		{PanelTags.StickPanel, "StickPanel"},
		{PanelTags.CurryPanel, "CurryPanel"},
		{PanelTags.RicePanel, "RicePanel"}
    };

    /// <summary>
    /// Looks the value up with the dictionary indexer, so an unmapped value, such as one cast from
    /// an out-of-range integer, throws rather than returning null.
    /// </summary>
    public static string AsString(this PanelTags value)
    {
        return IDStringTable[value];
    }
}
