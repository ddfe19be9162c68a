/*
 * Two data types: one stores a GameObject reference, the other holds nothing.
 */
using UnityEngine;

    public class PastaAddRecord {
        public GameObject Target;

        public PastaAddRecord (GameObject target) {
            Target = target;
        }
    }

    public class FinishedPouringPastaEvent {

    }
