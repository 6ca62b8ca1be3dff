/*
 * Converts one keyframe, a frame number and a mouth shape, to and from a tab-separated line
 * through the Rhubarb helper's conversions.
 */
using UnityEngine;

namespace Garrato
{
    namespace Rhubarb
    {
        [System.Serializable]
        public class RhubarbKeyframe
        {
            public int frame;
            public MouthShape phoneme;

            public bool Deserialize(string text)
            {
                string[] tokens = text.Split('\t');

                // Text that does not split into exactly two fields returns false and leaves the
                // keyframe unchanged.
                if (tokens.Length == 2)
                {
                    frame = Rhubarb.StringToFrame(tokens[0]);
                    phoneme = Rhubarb.GetPhonemeType(tokens[1]);

                    return true;
                }

                return false;
            }

            public string Serialize()
            {
                return Rhubarb.FrameToString(frame) + "\t" + Rhubarb.GetPhonemeName(phoneme);
            }
        }
    }
}
