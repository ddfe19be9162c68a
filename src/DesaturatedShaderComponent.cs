/*
 * Keeps an Inspector float and a reactive desaturation level in step every frame. The component
 * also holds a default and a desaturated shader, plus lists of renderers and UI graphics.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

using System.Collections.Generic;

public class DesaturatedShaderComponent : ComponentBehaviour
{
    [HideInInspector]
    public FloatReactiveProperty DesaturationLevel = new FloatReactiveProperty();

    public float desaturationLevel = 0;
    float previousDesaturationLevel = 0;

    public Shader DefaultShader;
    public Shader DesaturatedShader;

	public bool AutoAddRenderers = true;
    public List<Renderer> Renderers = new List<Renderer>();
	public List<MaskableGraphic> Graphics = new List<MaskableGraphic>();

	void Start()
	{
		this.DesaturationLevel.Value = desaturationLevel;
		previousDesaturationLevel = desaturationLevel;
	}

	/// <summary>
	/// Inspector edits win. If the field changed since last frame, its value goes to the property.
	/// Otherwise, a value set on the property by code, say 0.5, is copied back into the field.
	/// </summary>
	void Update()
	{
		if(desaturationLevel != previousDesaturationLevel)
		{
			DesaturationLevel.Value = desaturationLevel;
		}

		if(DesaturationLevel.Value != desaturationLevel)
		{
			desaturationLevel = DesaturationLevel.Value;
		}

		previousDesaturationLevel = desaturationLevel;
	}
}
