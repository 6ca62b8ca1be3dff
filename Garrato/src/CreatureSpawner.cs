/*
 * Spawns a single creature from a CreatureData asset. SpawnEditorVisual renames the object after
 * the creature and, when the body prefab has a skinned mesh, places a copy of it as an editor
 * preview. Spawn clones the data, builds the creature at this transform through the data type's
 * SpawnCreature, and sets spawned.
 */
using UnityEngine;

namespace Garrato
{
    namespace Creature
    {
        [SelectionBaseAttribute]
        public class CreatureSpawner : Spawner
        {
            public CreatureData creatureData;
            
            public override void SpawnEditorVisual()
            {
                if(creatureData == null)
                {
                    return;
                }

                gameObject.name = creatureData.charName.Get() + " Spawner";

                if(creatureData.bodyPrefab.Get() == null)
                {
                    return;
                }

                if(creatureData.bodyPrefab.Get().GetComponentInChildren<SkinnedMeshRenderer>() == null)
                {
                    return;
                }

                editorVisual = GameObject.Instantiate(creatureData.bodyPrefab.Get());
                // DontSave keeps the preview out of the saved scene, and NotEditable stops it from
                // being changed in the editor.
                editorVisual.hideFlags = HideFlags.DontSave | HideFlags.NotEditable;
                editorVisual.name = "Editor Character Visual";
                editorVisual.transform.parent = transform;
                editorVisual.transform.localPosition = Vector3.zero;
            }

            public override void Spawn()
            {
                CreatureData data = CreatureData.CreateDataInstance(creatureData);

                Creature creatureInstance = (Creature)data.GetCreatureType().GetMethod("SpawnCreature").Invoke(null, new object[] { data, transform.position, transform });
                spawned = true;
            }
        }
    }
}
