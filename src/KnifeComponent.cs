/*
 * Wraps KnifeType in a serializable reactive property subclass, so a knife holds an observable,
 * Inspector-editable type.
 */
using UniRx;
using AlphaECS.Unity;

[System.Serializable]
public class KnifeTypeReactiveProperty : ReactiveProperty<KnifeType>
{
    public KnifeTypeReactiveProperty(){}
    public KnifeTypeReactiveProperty(KnifeType initialValue) : base(initialValue){}
}

public class KnifeComponent : ComponentBehaviour
{
    public KnifeTypeReactiveProperty Type = new KnifeTypeReactiveProperty();
}
