/*
 * Links the owner's character to a second character, the slave. While mastering, each Update call
 * snaps the owner's character to the slave's position and rotation, and GetNavigator exposes the
 * slave's personal navigator. StartMaster and OnStartSlave subscribe to the other character's
 * death and despawn events, and either event ends the link through StopMaster or OnStopSlave,
 * which unsubscribe and drop the reference. Update runs only when the owner calls it, because the
 * class is not a MonoBehaviour.
 */
using UnityEngine;

namespace Garrato
{
    public class CharacterMasterSlaveController
    {
        private CharacterBase character;
        private CharacterData characterData;

        private bool isSlave;
        private bool isMaster;

        private CharacterBase slave;
        private CharacterBase master;

        private Transform slaveTransform;

        public bool IsMaster;

        public Garrato.AI.Navigator GetNavigator
        {
            get
            {
                // Slave status is checked first, so a character that is both slave and master gets
                // null here.
                if (isSlave) return null;
                if (isMaster)
                {
                    if (slave != null) return slave.personalNavigator;
                    return null;
                }
                return null;
            }
        }

        public void Update()
        {
            if (isMaster)
            {
                if (slaveTransform != null)
                {
                    // Position and rotation are copied outright on every call, so any movement
                    // made elsewhere is overwritten the next time Update runs.
                    character.transform.position = slaveTransform.position;
                    character.transform.rotation = slaveTransform.rotation;
                }
            }
        }

        public void StartMaster(CharacterBase slave)
        {
            isMaster = true;
            this.slave = slave;
            slave.OnDeathEvent += OnSlaveDeath;
            slave.OnCharacterDespawn += StopMaster;
            slaveTransform = slave.transform;
        }

        void OnSlaveDeath(DamageContext context)
        {
            StopMaster();
        }

        public void StopMaster()
        {
            isMaster = false;
            if (slave != null)
            {
                slave.OnDeathEvent -= OnSlaveDeath;
                slave.OnCharacterDespawn -= StopMaster;
                slave = null;
            }
            slaveTransform = null;
        }

        protected void OnStartSlave(CharacterBase master)
        {
            isSlave = true;
            this.master = master;
            master.OnDeathEvent += OnMasterDeath;
            master.OnCharacterDespawn += OnStopSlave;
        }

        void OnMasterDeath(DamageContext context)
        {
            OnStopSlave();
        }

        protected void OnStopSlave()
        {
            isSlave = false;
            if (master != null)
            {
                master.OnDeathEvent -= OnMasterDeath;
                master.OnCharacterDespawn -= OnStopSlave;
                master = null;
            }
        }
    }
}
