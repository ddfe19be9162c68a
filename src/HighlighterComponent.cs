using UnityEngine;
using AlphaECS.Unity;
/// <summary>
/// Highlighter component.
/// </summary>
public class HighlighterComponent : ComponentBehaviour
{
	/// <summary>
	/// Colour used to highlight this object.
	/// </summary>
	public Color Color;
}
