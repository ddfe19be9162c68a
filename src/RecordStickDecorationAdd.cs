/*
 * Holds one GameObject reference, set once by the constructor.
 */
using UnityEngine;

public class RecordStickDecorationAdd
{
    public GameObject Target;

    public RecordStickDecorationAdd(GameObject go)
    {
        Target = go;
    }
}
