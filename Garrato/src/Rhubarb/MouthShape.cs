/*
 * Nine mouth shapes: A to H, plus X.
 */
namespace Garrato.Rhubarb {

    public enum MouthShape
    {
        A, B, C, D, E, F, G, H, X
    }
}
