/*
 * Stores four hidden lists of recipes, step stages, target transforms and zoom values.
 * RequireComponent makes Unity add a CameraTarget to the same GameObject.
 */
using AlphaECS;
using AlphaECS.Unity;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CameraTarget))]
public class RecipeCameraTarget : ComponentBehaviour
{
    [HideInInspector]
    public List<RecipeType> recipes = new List<RecipeType>();
    [HideInInspector]
    public List<StepStage> states  = new List<StepStage>();
    [HideInInspector]
    public List<Transform> targets = new List<Transform>(); 
    [HideInInspector]
    public List<float> zooms = new List<float>();    
}
