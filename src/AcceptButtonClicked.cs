/*
 * Declares an empty class with no fields or methods, so only its type can carry meaning.
 */
using UnityEngine;

public class AcceptButtonClicked
{
}
