/*
 * A UI element with paired Initialize and Uninitialize calls.
 */
namespace Garrato.UI
{
    public interface IInitializeUI
    {
        void Initialize();
        void Uninitialize();
    }
}
