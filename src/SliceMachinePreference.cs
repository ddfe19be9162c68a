/*
 * Asset holding a list of named ingredient entries, each with a free-form data string and an
 * editor foldout flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "CustomPreferences/SliceMachinePreference")]
public class SliceMachinePreference : ScriptableObject
{
    [Serializable]
    public struct Ingredient
    {
        public bool foldout;
        public string name;
        public string data;
    }

    public List<Ingredient> Ingredients = new List<Ingredient>();
}
