/*
 * Container marked as selection base that needs a StaticSaveComponent on its object.
 */
using Garrato;
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    [SelectionBase]
    [RequireComponent(typeof(StaticSaveComponent))]
    public class StaticContainer : Container
    {
    }
}
