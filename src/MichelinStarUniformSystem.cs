/*
 * Keeps a character's uniform textures and visible hat in step with its star count. On
 * registration both are set to the last seen level. The UpgradingPanda stage then starts the
 * upgrade animation, whose UpgradeUniform and UpgradeHat events apply the new count. Both updates
 * select by list index, so list order has to follow star levels.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class MichelinStarUniformSystem : SystemBehaviour
{
    #region Private (Variables)


    [Inject]
    GameDataSystem GameDataSystem { get; set; }
    [Inject]
    StreamSystem StreamSystem;

    IGroup Uniforms;

    #endregion

    #region SystemBehaviour

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        Uniforms = CreateGroup(typeof(MichelinStarComponent), typeof(UniformComponent), typeof(Animator), typeof(ViewComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        Uniforms
            .OnAdd()
            .Subscribe(entity =>
			{
				MichelinStarComponent msc = entity.GetComponent<MichelinStarComponent>();
				UniformComponent uniform = entity.GetComponent<UniformComponent>();
				Animator animator = entity.GetComponent<Animator>();
				ViewComponent viewComponent = entity.GetComponent<ViewComponent>();

                // This uses the same seen-award rule as the star display but without clamping.
                // Amount 0 not seen gives -1, which matches no texture and hides every hat.
                int starLevel = GameDataSystem.AwardsSeen.Contains(msc.Amount.Value) ? msc.Amount.Value : msc.Amount.Value - 1;

                TryUpgradeUniform(uniform, starLevel);
                TryUpgradeHat(uniform, starLevel);

				StreamSystem.MichelinStarAwardStream
					.Where(evt => evt.Progress == AwardProgress.UpgradingPanda)
					.Subscribe(evt =>
					{
                        animator.SetBool(ZenleTixParameters.Idle, false);
                        // The new count is set in the same step as IsUpgrading, so it is already
                        // in place when the flag turns on.
                        animator.SetInteger(AnimatorParameters.Stars, msc.Amount.Value);
						animator.SetBool(ZenleTixParameters.IsUpgrading, true);
					})
					.AddTo(Disposer)
					.AddTo(msc.Disposer);

				// Animation events are not filtered by source, so any proxy event with these
				// strings updates this entity; each one applies the current Amount, not starLevel.
				EventSystem
					.OnEvent<AnimationEventProxy>()
					.Subscribe(evt =>
					{
						if (string.IsNullOrEmpty(evt.AnimationEvent.stringParameter))
						{
							return;
						}

						if (evt.AnimationEvent.stringParameter == "UpgradeUniform")
						{
							TryUpgradeUniform(uniform, msc.Amount.Value);
						}

						if (evt.AnimationEvent.stringParameter == "UpgradeHat")
						{
							TryUpgradeHat(uniform, msc.Amount.Value);
						}
					})
					.AddTo(Disposer)
					.AddTo(msc.Disposer);
			})
			.AddTo(Disposer);
    }

    /// <summary>
    /// Applies the texture at index level to every material of every clothing renderer. The inner
    /// loop only looks for that index, so a level outside the texture list changes nothing.
    /// </summary>
    private void TryUpgradeUniform(UniformComponent uniform, int level)
    {
        for(int i = 0; i < uniform.Clothing.Count;i++)
        {
            for(int j = 0; j < uniform.ClothingTextures.Count;j++)
            {
                if (j == level)
                {

                    Renderer clothingMesh = uniform.Clothing[i];
                    Texture tex = uniform.ClothingTextures[j];

                    // Get all materials from clothingMesh and replace them all
                    foreach (Material material in clothingMesh.materials)
                    {
                        material.mainTexture = tex;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows only the hat at index level. Example: level 1 with three hats shows hats[1] and hides
    /// 0 and 2; an out-of-range level hides them all.
    /// </summary>
    private void TryUpgradeHat(UniformComponent uniform, int level)
    {
        for (int i = 0; i < uniform.Hats.Count; i++)
        {
            Transform hat = uniform.Hats[i];
            hat.gameObject.SetActive(i == level);
        }
    }
    #endregion
}
