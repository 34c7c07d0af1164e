// Stand-in for Unity's navigation (UnityEngine.AI and the Unity.AI.Navigation package): an agent
// walks straight to its destination at its speed, one Frame.Run at a time; there is no mesh to bake.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Component
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public Vector3 destination;
        public Vector3 velocity;
        public bool hasPath;

        public bool pathPending => false;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, destination) : 0;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return hasPath = true;
        }

        internal void Move(float seconds)
        {
            Vector3 way = destination - transform.position;
            if (hasPath && way.magnitude > speed * seconds)
            {
                velocity = way.normalized * speed;
                transform.position = transform.position + velocity * seconds;
                return;
            }
            if (hasPath)
                transform.position = destination;
            hasPath = false;
            velocity = Vector3.zero;
        }
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : UnityEngine.Component
    {
        public void BuildNavMesh() { }
    }
}
