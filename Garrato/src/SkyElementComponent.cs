/*
 * Lets an element reach a reactor only when nothing lies above it: a ray cast straight up for 500
 * units, starting half a unit above the reactor, must hit no collider.
 */
using UnityEngine;

namespace Garrato
{
    namespace ChemistryEngine
    {
        public class SkyElementComponent : ElementComponent
        {
            public override bool AllowReaction(ElementReactor reactor)
            {
                Ray ray = new Ray(reactor.transform.position + new Vector3(0, 0.5f, 0f), new Vector3(0, 1, 0));

                if(Physics.Raycast(ray, 500f))
                {
                    return false;
                }

                return true;
            }
        }
    }
}
