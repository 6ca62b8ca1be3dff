/*
 * Shows one facial expression at a time on an avatar by setting blend-shape weights on its skinned
 * meshes. Awake finds the parent avatar and subscribes to blend-shape generation messages. When
 * the matching avatar regenerates, Rebuild maps each expression to a blend-shape index per mesh
 * and reapplies the current expression. SetExpression clears every mapped shape and then weights
 * the chosen one. An expression set before any Rebuild is only stored until the next Rebuild
 * applies it.
 */
using UnityEngine;

namespace Garrato.Avatar
{
    public class ExpressionAnimator : MonoBehaviour
    {
        public enum Expression
        {
            idle,
            pleasant,
            happy,
            angry,
            dislike,
            smirk
        }

        [System.Serializable]
        struct ExpressionShapeKey
        {
            public string shapeKey;
            public Expression expression;
        }

        [SerializeField]
        float transitionSpeed;
        [SerializeField]
        System.Collections.Generic.List<ExpressionShapeKey> expressions;

        Expression currentExpression = Expression.idle;
        Coroutine expressionCoroutine;
        System.Collections.Generic.List<SkinnedMeshRenderer> renderers;
        /// <summary>
        /// Maps each renderer to its expression-to-blend-shape indices; -1 means the mesh has no
        /// shape with that name.
        /// </summary>
        System.Collections.Generic.Dictionary<SkinnedMeshRenderer, System.Collections.Generic.Dictionary<Expression, int>> shapeKeys;

        AvatarComponent avatar;

        public Expression CurrentExpression
        {
            get { return currentExpression; }
        }

        private void Awake()
        {
            avatar = GetComponentInParent<AvatarComponent>();
            MessagingSystem.AddListener<GeneratedAvatarBlendShapesMessage>(new System.Action<AvatarComponent>(OnBlendShapeGenerate));
        }

        private void OnDestroy()
        {
            MessagingSystem.RemoveListener<GeneratedAvatarBlendShapesMessage>(new System.Action<AvatarComponent>(OnBlendShapeGenerate));
        }

        private void OnBlendShapeGenerate(AvatarComponent component)
        {
            // Messages for other avatars are ignored.
            if (component == avatar)
            {
                Rebuild();
            }
        }

        public void Rebuild()
        {
            renderers = avatar.GetSkinnedMeshRenderers();
            shapeKeys = new System.Collections.Generic.Dictionary<SkinnedMeshRenderer, System.Collections.Generic.Dictionary<Expression, int>>();
            foreach (var renderer in renderers)
            {
                shapeKeys[renderer] = new System.Collections.Generic.Dictionary<Expression, int>();

                foreach (var expression in expressions)
                {
                    // GetBlendShapeIndex returns -1 for a missing name. A later list entry for the
                    // same expression overwrites an earlier one.
                    shapeKeys[renderer][expression.expression] = renderer.sharedMesh.GetBlendShapeIndex(expression.shapeKey);
                }
            }

            SetExpression(currentExpression, true);
        }

        public void SetExpression(Expression expression, bool force = false)
        {
            // Without force, setting the same expression again changes no weights.
            if (currentExpression != expression || force)
            {
                SetAllShapes(0.0f);
                SetShape(expression, 1.0f);
            }

            currentExpression = expression;
        }

        void SetShape(ExpressionAnimator.Expression expression, float weight)
        {
            if (renderers == null)
            {
                return;
            }

            foreach (var renderer in renderers)
            {
                // Only expressions that were mapped and found on this mesh are weighted.
                if (shapeKeys[renderer].ContainsKey(expression) && shapeKeys[renderer][expression] != -1)
                {
                    renderer.SetBlendShapeWeight(shapeKeys[renderer][expression], weight);
                }
            }
        }

        void SetAllShapes(float weight)
        {
            if (renderers == null)
            {
                return;
            }

            foreach (var renderer in renderers)
            {
                // Relies on the enum running without gaps from idle to smirk; a value added after
                // smirk would not be cleared.
                for (int i = 0; i <= (int)Expression.smirk; i++)
                {
                    Expression expression = (Expression)i;
                    if (shapeKeys[renderer].ContainsKey(expression) && shapeKeys[renderer][expression] != -1)
                    {
                        renderer.SetBlendShapeWeight(shapeKeys[renderer][expression], weight);
                    }
                }
            }
        }
    }
}
