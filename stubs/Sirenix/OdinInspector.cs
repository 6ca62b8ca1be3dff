// Stand-in for Odin Inspector (Sirenix.OdinInspector): the Odin-serialized Unity base classes the game derives from.
namespace Sirenix.OdinInspector
{
    /// <summary>A ScriptableObject whose extra members Odin would serialize; the stand-in keeps them in memory only.</summary>
    public abstract class SerializedScriptableObject : UnityEngine.ScriptableObject
    {
    }

    /// <summary>A MonoBehaviour whose extra members Odin would serialize; the stand-in keeps them in memory only.</summary>
    public abstract class SerializedMonoBehaviour : UnityEngine.MonoBehaviour
    {
    }
}
