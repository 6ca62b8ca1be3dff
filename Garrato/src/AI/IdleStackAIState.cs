/*
 * An idle AI state asset that forwards enter, leave, update and debug-drawing calls to the
 * manager's IdleStack. Every call is skipped when that stack is null, except the gizmo label,
 * which is always drawn.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/States/Idle Stack")]
    [System.Serializable]
    public class IdleStackAIState : AIState
    {
        public override void OnEnter()
        {
            Manager.IdleStack?.OnEnter();
        }

        public override void OnLeave(bool destroyed)
        {
            // As in the other states, leaving is forwarded only when the state is not being
            // destroyed.
            if (!destroyed)
            {
                Manager.IdleStack?.OnLeave();
            }
        }

        public override void Update()
        {
            Manager.IdleStack?.Update();
        }

        public override void DrawStateGizmos()
        {
            Drawing.Draw.ingame.Label2D(Character.EyePosition, "Idle", Color.green);
        }

        public override void DrawDearDebugger()
        {
            if (Manager.IdleStack != null)
            {
                Manager.IdleStack.DrawDearDebugger();
            }
        }

        public override void DrawGizmos()
        {
            if (Manager.IdleStack != null)
            {
                Manager.IdleStack.DrawGizmos();
            }
        }
    }
}
