// Stand-in for Unity's UnityEngine.AI: no navigation mesh is baked and no agent is moved. An agent keeps its
// destination and settings and measures the straight line to its destination; NavMesh.Raycast finds no edge.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }

        public float distance { get; set; }

        public bool hit { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // Without a baked mesh there is no edge between the points: the whole line is open.
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition, distance = Vector3.Distance(sourcePosition, targetPosition) };
            return false;
        }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
    }

    public sealed class NavMeshAgent : Behaviour
    {
        public Vector3 destination { get; set; }

        public bool isStopped { get; set; }

        public float radius { get; set; } = 0.5f;

        public float stoppingDistance { get; set; }

        public int avoidancePriority { get; set; } = 50;

        public float remainingDistance { get { return Vector3.Distance(transform.position, destination); } }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }
    }
}
