/*
 * Pairs a PuzzleObject with a float delay, with no behaviour of its own.
 */
using UnityEngine;

namespace Garrato
{
    public class PuzzleObjectAffector
    {
        public PuzzleObject puzzleObject;
        public float delay;
    }
}
