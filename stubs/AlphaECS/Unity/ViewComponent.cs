// Stand-in for AlphaECS.Unity's ViewComponent: the transforms that show an entity.
using System.Collections.Generic;
using UnityEngine;

namespace AlphaECS.Unity
{
    public class ViewComponent : ComponentBehaviour
    {
        public List<Transform> Transforms = new List<Transform>();
    }
}
