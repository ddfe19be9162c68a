/*
 * Groups piece entities together under one shared parent transform.
 */
using System.Collections.Generic;
using UnityEngine;
using AlphaECS;

public class OutsideFood
{
    public Transform Parent;
    public List<IEntity> Pieces = new List<IEntity>();
}
