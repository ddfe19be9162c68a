/*
 * Registers each entity group with Zenject as one shared instance, so every class that injects a
 * group sees the same object and the same entity membership.
 */
using Zenject;

public class GroupsInstaller : MonoInstaller<GroupsInstaller>
{
    public override void InstallBindings()
    {
        
        // Each type is bound to itself with AsSingle, so Zenject creates it once, on first
        // request, rather than at install time.
        Container.Bind<StageToggleEntities>().To<StageToggleEntities>().AsSingle();
        Container.Bind<StageNavigationEntities>().To<StageNavigationEntities>().AsSingle();
        Container.Bind<CameraEntities>().To<CameraEntities>().AsSingle();
        Container.Bind<InventoryEntities>().To<InventoryEntities>().AsSingle();
        Container.Bind<DishEntities>().To<DishEntities>().AsSingle();
        Container.Bind<OvenEntities>().To<OvenEntities>().AsSingle();

        // Customer groups; SeatedCustomers admits characters whose state falls between Sitting and
        // Leaving.
        Container.Bind<CurrentCustomers>().To<CurrentCustomers>().AsSingle();
        Container.Bind<SeatedCustomers>().To<SeatedCustomers>().AsSingle();
        
        // Heaters and absorbers are split per appliance, each group filtering by its own heat or
        // absorb types.
        Container.Bind<StoveHeaters>().To<StoveHeaters>().AsSingle();
        Container.Bind<StoveAbsorbers>().To<StoveAbsorbers>().AsSingle();
        
        Container.Bind<BarbecueHeaters>().To<BarbecueHeaters>().AsSingle();
        Container.Bind<BarbecueAbsorbers>().To<BarbecueAbsorbers>().AsSingle();
        
        Container.Bind<OvenAbsorbers>().To<OvenAbsorbers>().AsSingle();
        
        Container.Bind<PastaPackageSelectors>().To<PastaPackageSelectors>().AsSingle();
        
        // Grouped dirty items.
        Container.Bind<DirtyObjects>().To<DirtyObjects>().AsSingle();
        Container.Bind<DirtyPlates>().To<DirtyPlates>().AsSingle();
        Container.Bind<DirtyTablecloths>().To<DirtyTablecloths>().AsSingle();
    }
}
