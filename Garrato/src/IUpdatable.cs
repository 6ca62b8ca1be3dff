namespace Garrato
{
    /// <summary>
    /// A graph node that needs a tick: the running graph calls Update on it every time the graph
    /// itself is updated.
    /// </summary>
    public interface IUpdatable
    {
        void Update();
    }
}
