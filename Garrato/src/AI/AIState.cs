/*
 * Base AI behaviour kept as a ScriptableObject asset. Init caches the controller, its character
 * and its blackboard wrapper, and the virtual hooks for entering, leaving, updating, saving,
 * loading and debug drawing do nothing until a subclass overrides them. Only DrawStateGizmos has a
 * default: it labels the character's eye position with the asset name.
 */
using System;
using Drawing;
using UnityEngine;

namespace Garrato.AI
{
    [Serializable]
    public class AIState : ScriptableObject
    {
        protected CharacterAIController Manager { get; private set; }
        protected NonPlayerCharacter Character { get; private set; }
        protected BlackboardWrapper Blackboard { get; private set; }
        
        /// <summary>
        /// Must run before any hook that reads Character or Blackboard, because these stay null
        /// until set here and their setters are private.
        /// </summary>
        public virtual void Init(CharacterAIController manager)
        {
	        Manager = manager;
	        Character = manager.Character;
	        Blackboard = manager.BlackboardWrapper;
        }
        
        public virtual void CreateState()
        {
	        
        }
        
        public virtual object SaveState()
        {
	        return null;
        }
        
        public virtual void LoadState(object data)
        {
        }

        public virtual void OnEnter()
        {
            
        }

        public virtual void OnLeave(bool destroyed)
        {
            
        }

        public virtual void Update()
        {
	        
        }
        
        public virtual void DrawGizmos()
        {
	        
        }
        
        public virtual void DrawDearDebugger()
        {
	        
        }

        public virtual void DrawStateGizmos()
        {
	        Draw.ingame.Label2D(Character.EyePosition, name, Color.green);
        }
    }
}
