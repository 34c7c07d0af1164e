// Stand-in for DunGen, the dungeon generator: only the type that the maze names.
namespace DunGen.Graph
{
    public class DungeonFlow : UnityEngine.Object { }
}
