/*
 * Holds one GameObject reference, set through the constructor.
 */
using AlphaECS;
using UnityEngine;

public class PastaSauceAddRecord
{
    public GameObject Target;

    public PastaSauceAddRecord(GameObject target)
    {
        this.Target = target;
    }
}
