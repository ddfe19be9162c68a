/*
 * Declares an empty class with no fields, properties or methods.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;

public class BBQHeatingCompleted
{
}
