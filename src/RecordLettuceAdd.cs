/*
 * Holds one GameObject, given to the constructor, in its public target field.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UniRx;
using NobleMuffins.TurboSlicer;

public class RecordLettuceAdd
{
    public GameObject target;
    public RecordLettuceAdd(GameObject go)
    {
        target = go;
    }
}
