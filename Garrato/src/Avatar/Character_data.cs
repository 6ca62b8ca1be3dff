/*
 * Picks one of four race assets by age and gender, and declares a serializable list of face
 * clothing overrides.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Garrato.Avatar
{
    [CreateAssetMenu(menuName = "Garrato/Character/Race List")]
    public class CharacterDataRaceListAsset : ScriptableObject
    {
        public CharacterRace maleAdult;
        public CharacterRace femaleAdult;
        public CharacterRace maleOld;
        public CharacterRace femaleOld;

        /// <summary>
        /// Any age other than Adult selects an old race, and any gender other than Male selects the
        /// female one.
        /// </summary>
        public CharacterRace GetRace(CharacterLooks.CharacterAge age, CharacterLooks.Gender gender)
        {
            if (age == CharacterLooks.CharacterAge.Adult)
            {
                return gender == CharacterLooks.Gender.Male ? maleAdult : femaleAdult;
            }
            else
            {
                return gender == CharacterLooks.Gender.Male ? maleOld : femaleOld;
            }
        }

        /// <summary>
        /// Reads the age and gender values from the character data and delegates to the overload
        /// above.
        /// </summary>
        public CharacterRace GetRace(CharacterData characterData)
        {
            return GetRace(characterData.age.Get(), characterData.gender.Get());
        }
    }

    [Serializable]
    public class CharacterFaceOverride
    {
        [SerializeField] public List<CharacterFace.FaceClothing> faceAssets;
    }
}
