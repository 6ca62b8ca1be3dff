/*
 * Pairs a name with an integer weight, which defaults to 1 when none is given.
 */
namespace Sobriquet {
    [System.Serializable]
    public class WeightedName {
        public string name;
        public int weight = 1;

        public WeightedName(string name, int weight = 1) {
            this.name = name;
            this.weight = weight;
        }
    }
}
