/*
 * ScriptableObject loaded on demand from Resources, holding inspector-set values that runtime code
 * reads through Instance. These include UI and enchantment colours, default item templates, tuning
 * numbers, debug switches and master lists of stats and traits. It offers two helpers: looking up
 * a stat by id, and rewriting dialog text with the configured colour codes.
 */
using Garrato;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Garrato.AI;
using Garrato.Item;
using Garrato.UI;
using Garrato.Utility;
using UnityEngine;
using UnityEngine.Assertions;
using UnityFx.Outline;

namespace Garrato
{
    //ScriptableObject for storing values / settings that need to be accessed during runtime. For instance, master lists of different effects, particles or scriptable objects
    [ScanClassForReload]
    public class GarratoMasterData : ScriptableObject
    {
        /// <summary>
        /// Cached asset; ClearOnReload resets it so the next Instance access loads it again.
        /// </summary>
        [ClearOnReload]
        private static GarratoMasterData instance;
        /// <summary>
        /// Loads the asset named "garrato-master-data" from a Resources folder on first use. If no
        /// such asset exists the result stays null, and every later access tries the load again.
        /// </summary>
        public static GarratoMasterData Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Resources.Load<GarratoMasterData>("garrato-master-data");
                }

                return instance;
            }
        }

        public WorldData worldData;

        [Header("Colors")]
        public Color defaultColor = Color.white;
        public Color altColor = Color.white;
        public Color positiveColor = Color.green;
        public Color negativeColor = Color.red;
        public Color enchantmentColor = Color.yellow;
        public Color itemTypeColor = Color.grey;
        public Color quickslotInventoryColor = Color.green;
        public Color tooltipTargetColor = Color.grey;
        public Color tooltipDurationColor = Color.grey;
        public Color enchantmentItemColor = Color.red;
        public float enchantmentItemSpeed = 2;
        public Vector2 enchantmentItemFadeAmount = new Vector2(0.1f, 0);
        public Vector2 enchantmentItemFresnelFadeAmount = new Vector2(0.2f, 0);
        public float enchantmentItemEmissiveAmount = 1;
        public float enchantmentItemFresnalScale = 0.3f;
        public float enchantmentItemFresnalPower = 0.9f;
        public float enchantmentItemFresnalStrength = 0.9f;

        [Header("Base Build Version")]
        public string baseBuildVersion;

        [Header("Editor")]
        public AutoScriptableObject autoScriptableObject;
        public AStarSettings astarSettings;

        [Tooltip("Value used in SaveParent - higher values means faster cell loading, but more calculations per frame")]
        public float asyncSaveCostPerFrame = 2;
        public float minItemCollisionSize = 0.2f;
        public float terrainGrassDistanceMultiplier = 0.25f;
        public float limitedEffectDamageVFXTime = 0.5f;
        public float fakeRangeMultiplier = 1;
        public float fakeIntensityMultiplier = 1;

        [Header("Default Items")]
        public ItemData goldItem;
        public ItemData baseKeyItem;
        public ItemData baseSpellSlateItem;
        public ItemData baseSpellScrollItem;
        public ItemData baseMiscItem;
        public ArmorItemData baseClothingItem;
        public NoteItemData baseBookItem;
        public string baseClothingAssetDirectory;
        public string baseSpellDirectory;

        public List<DialogUI.ColorCode> dialogColorCodes;
        [Header("Materials")]
        public Material characterAtlasMaterial;

        [Header("Debug")]
        public bool disableCharacterVoices;

        [Header("Misc")]
        public RaltadexAudioClip goldChangeSound;

        public OutlineLayerCollection outlineCollection;
        /// <summary>
        /// Master list searched by GetStatTypeById.
        /// </summary>
        public List<StatType> allStats;
        public List<TraitType> allTraits;

        public Material grassMaterial;
        public bool disableAbilities;

        public SceneMarkerData lightEnabledMarker;
        public SceneMarkerData lightDisabledMarker;

        public bool disableDynamicBlendMorphs;
        public bool disableGraphPool;

        [Header("Fake Light")]
        public Mesh fakeLightMesh;
        public Material fakeLightMaterial;

        public StatType GetStatTypeById(string id)
        {
            // LINQ First throws InvalidOperationException when no stat has this id; with duplicate
            // ids it returns the earliest in the list.
            return allStats.First(s => s.id == id);
        }

        /// <summary>
        /// Null input gives null. Each colour code is applied in list order to the output of the
        /// previous one, so later codes also see the replacement text of earlier ones.
        /// </summary>
        public string ApplyColorCodes(string speech)
        {
            if (speech == null) return null;
            string applied = speech;
            foreach (var code in dialogColorCodes)
            {
                // Start and end are placed inside character classes, so each is matched as a set
                // of characters. The lazy .*? takes the shortest span and does not cross line
                // breaks, and $2 keeps the inner text. For example, start and end "*" with
                // replacements "<b>" and "</b>" turn "a *b* c" into "a <b>b</b> c".
                applied = new Regex("([" + code.start + "])(.*?)([" + code.end + "])").Replace(applied, code.replaceWithStart + "$2" + code.replaceWithEnd);
            }

            return applied;
        }
    }
}
