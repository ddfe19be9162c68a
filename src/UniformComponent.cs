/*
 * Holds three lists that start empty: hat transforms, clothing renderers and clothing textures.
 */
using System.Collections.Generic;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class UniformComponent : AlphaECS.Unity.ComponentBehaviour
{
    public List<Transform> Hats = new List<Transform>();
    public List<Renderer> Clothing = new List<Renderer>();
    public List<Texture> ClothingTextures = new List<Texture>();
}
