/*
 * Damage receiver that only plays a hit animation trigger and a visual effect at the hit point. It
 * absorbs nothing, returns zero from both damage calls, and hides its healthbar.
 */
using UnityEngine;

namespace Garrato
{
    public class AnimateOnDamage : MonoBehaviour, IDamagable
    {
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private string triggerName = "damage";
        [SerializeField] 
        private VisualEffect vfxOnHitPoint;
        
        float IDamagable.Damage(float damage, DamageContext context)
        {
            return 0;
        }

        float IDamagable.DamagePoint(float damage, Vector3 position, DamageContext context)
        {
            animator.SetTrigger(triggerName);
            vfxOnHitPoint.PlayEffect(position, null);
            return 0;
        }

        HealthbarUIData IDamagable.GetHealthbarData()
        {
            return new HealthbarUIData
            {
                display = false
            };
        }
    }
}
