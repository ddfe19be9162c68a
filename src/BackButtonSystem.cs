/*
 * Turns an Escape key press into closing the topmost open panel. Every frame it checks Escape,
 * then turns on the toggle of the first open panel, in the order exit, reset recipe, back to
 * overview, back, undo. When no ExitPanel is assigned, Escape quits the application, but only
 * while DPOnScreen is false.
 */
using System;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using AlphaECS;

public class BackButtonSystem : SystemBehaviour
{
    public StageToggle UndoPanel;
    public StageToggle UndoToggle;

    public StageToggle BackPanel;
    public StageToggle BackToggle;

    public StageToggle BackToOverviewPanel;
    public StageToggle BackToOverviewToggle;

    public StageToggle ResetRecipePanel;
    public StageToggle ResetRecipeToggle;

    public StageToggle ExitPanel;
    public StageToggle ExitToggle;

    /// <summary>
    /// Starting at true means an Escape before the first LateUpdate never quits.
    /// </summary>
    private bool DPOnScreen = true;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        var observable = Observable
            .EveryUpdate()
            .Where(_ => Input.GetKeyDown(KeyCode.Escape));
        observable
            .Subscribe(_ =>
            {
                if(ExitPanel == null)
                {
                    // The only quit path. It is reached only when ExitPanel is unassigned, not
                    // when it is merely closed.
                    if(!DPOnScreen)
                        Application.Quit();
                }
                else if (ExitPanel.IsOn)
                    ExitToggle.IsOn = true;
                else if (ResetRecipePanel.IsOn)
                    ResetRecipeToggle.IsOn = true;
                else if (BackToOverviewPanel.IsOn)
                    BackToOverviewToggle.IsOn = true;
                else if (BackPanel.IsOn)
                    BackToggle.IsOn = true;
                else if (UndoPanel.IsOn)
                    UndoToggle.IsOn = true;
                
            }).AddTo(Disposer);
    }

    /// <summary>
    /// Refreshes the flag after each frame's updates, so the next Escape check reads the latest
    /// value.
    /// </summary>
    void LateUpdate()
    {
        DPOnScreen = DRATEREX.Base.DPBase.IsOnScreen;
    }
}
