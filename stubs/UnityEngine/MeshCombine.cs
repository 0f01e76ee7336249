// Stand-in for the Unity engine (UnityEngine), not the real engine: CombineInstance, BoneWeight and
// Matrix4x4 as plain values for Mesh.CombineMeshes and skinned meshes (no maths).
namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
    }

    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
    }

    public struct Matrix4x4
    {
    }
}
