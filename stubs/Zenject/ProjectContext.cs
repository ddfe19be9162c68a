// Stand-in for Zenject's ProjectContext: one GameObject kept across scenes, with the container
// that the whole game resolves from; made anew after each EngineHost reset.
using UnityEngine;

namespace Zenject
{
    public class ProjectContext : MonoBehaviour
    {
        static ProjectContext instance;

        static ProjectContext()
        {
            EngineHost.Resetting += () => instance = null;
        }

        public static ProjectContext Instance
        {
            get
            {
                if (instance == null)
                {
                    var gameObject = new GameObject("ProjectContext");
                    DontDestroyOnLoad(gameObject);
                    instance = gameObject.AddComponent<ProjectContext>();
                }
                return instance;
            }
        }

        public DiContainer Container { get; } = new DiContainer();

        /// <summary>Adds the installer to this GameObject, injects it and runs its InstallBindings.</summary>
        public TInstaller Install<TInstaller>() where TInstaller : MonoInstaller
        {
            var installer = gameObject.AddComponent<TInstaller>();
            Container.Inject(installer);
            installer.InstallBindings();
            return installer;
        }
    }
}
