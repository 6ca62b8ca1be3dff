/*
 * Runs a character creation screen: it keeps one shared CharacterCreationState in step with
 * dropdowns, sliders and optional selection editors, and turns the final state into the data that
 * starts a game. Init stores the creator and state, prepares the avatar preview, pushes the state
 * into the widgets and builds whichever editors are enabled. User edits arrive through
 * EventOnValuesChange and randomize buttons through Randomize; both read the widgets into the
 * state, may change it, write it back and refresh the avatar, while isUpdating turns away change
 * events fired by that write-back. The apply button runs Validate, which stops at the first unmet
 * requirement with a dialog; otherwise CreateCharacter builds the character and starts the game.
 * Init has to run before any of the other calls, because they all read state and avatarScreen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Garrato.Avatar;
using Garrato.Item;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Garrato.UI
{
	/// <summary>
	/// Screen layer whose behaviour is switched per section by the enable flags below, so one
	/// component can serve different creation setups.
	/// </summary>
	public class CharacterCreateUILayer : LayerUI
	{
		[SerializeField] private CharacterAvatarScreen avatarScreen;

		/// <summary>
		/// Race dropdown index i maps straight to racePresets[i], both when the options are filled
		/// and when the choice is read back.
		/// </summary>
		[SerializeField] private List<RacePreset> racePresets;

		[SerializeField] private TMP_InputField nameText;

		[SerializeField] private TMP_Dropdown sexDropdown;

		[SerializeField] private TMP_Dropdown raceDropdown;

		[SerializeField] private TMP_Dropdown ageDropdown;

		[SerializeField] private TMP_Text raceInfo;

		// Face Editor
		[Header("Face Editor")]
		[SerializeField] private Slider hairSelectionSlider;

		[SerializeField] private Slider browsSelectionSlider;

		[SerializeField] private Slider hornsSelectionSlider;

		[SerializeField] private Slider beardSelectionSlider;

		[SerializeField] private Slider tuskSelectionSlider;

		[Space]
		[SerializeField] private Slider skinSlider;

		[SerializeField] private Slider hairSlider;

		[SerializeField] private Slider hornSlider;

		[SerializeField] private Slider eyesSlider;

		[SerializeField] private Slider teethSlider;

		/// <summary>
		/// Shown only when the current race has tusks; refreshed on each ApplyValuesToUI.
		/// </summary>
		[SerializeField] private List<GameObject> tuskContainers;

		[SerializeField] private List<GameObject> hornContainers;

		/// <summary>
		/// Shown only for male characters; refreshed on each ApplyValuesToUI.
		/// </summary>
		[SerializeField] List<GameObject> beardContainers;

		[Space]
		public bool enableMorphs = false;

		public bool enableVisibleMorphSliders = false;

		/// <summary>
		/// The morphId values become keys in state.boneMorphs, so each id here should appear once.
		/// </summary>
		public List<MorphSlider> boneMorphSliders;

		public List<MorphSlider> facialMorphSliders;

		public Transform boneMorphContainer;

		public Transform facialMorphContainer;

		public GameObject morphSliderPrefab;

		// Attribute Editor
		[Header("Attribute Editor")]
		[SerializeField] private bool enableAttributes;

		/// <summary>
		/// Base value given to every attribute the first time BuildUI runs with attributes enabled;
		/// with the default 4, each attribute starts at 4.
		/// </summary>
		[SerializeField] private int startingAttributes = 4;

		[SerializeField] private ModifyStats attributesModifier;

		[SerializeField] private List<StatType> allAttributes;

		// Skills
		[Header("Skill Editor")]
		[SerializeField] private bool enableSkills;

		[SerializeField] private ModifyStats skillsModifier;

		// Major skills
		[Header("Major Skills Editor")]
		[SerializeField] private bool enableMajorSkills;

		[SerializeField] private SelectStats majorSkillsEditor;

		/// <summary>
		/// Order matters: the major skills editor is filled in this order, and CreateCharacter maps
		/// selection index i back to allSkills[i].
		/// </summary>
		[SerializeField] private List<StatType> allSkills;

		[Header("Traits Editor")]
		[SerializeField] private bool enableTraits;

		[SerializeField] private SelectStats interestTraitsEditor;

		[SerializeField] private List<TraitType> allInterestTraits;

		[SerializeField] private SelectStats backgroundTraitsEditor;

		[SerializeField] private List<TraitType> allBackgroundTraits;


		// Abilities
		[Header("Abilities Editor")]
		[SerializeField] private bool enableAbilities;

		[SerializeField] private SelectStats abilityEditor;

		[SerializeField] private List<CharacterAbility> allAbilities;

		// Factions
		[Header("Faction Editor")]
		[SerializeField] private bool enableFactions;

		[SerializeField] private SelectStats factionsEditor;

		[SerializeField] private List<Faction> allFactions;

		[SerializeField] private bool joinFaction;

		// Items
		[Header("Item Editor")]
		[SerializeField] private bool enableItems;

		[SerializeField] private SelectStats itemsEditor;

		[SerializeField] private List<CharacterItemSelection> allItems;

		/// <summary>
		/// One selectable starting package: the editor shows its name, description and icon, and
		/// choosing it adds all of its items.
		/// </summary>
		[Serializable]
		public class CharacterItemSelection
		{
			public string name;
			public string description;
			public Sprite icon;
			public List<CountedItemData> items;
		}

		/// <summary>
		/// Inspector entry for one morph; slider and sliderContainer are not serialized and are
		/// only set once BuildMorphSliders runs.
		/// </summary>
		[Serializable]
		public class MorphSlider
		{
			public string name;
			public string morphId;
			[NonSerialized] public Slider slider;
			[NonSerialized] public GameObject sliderContainer;
		}

		// Sounds
		[Header("Sounds")]
		public List<RaltadexAudioClip> randomizeSound;

		// Music
		[Header("Music")]
		public RaltadexAudioClip characterCreationMusic;

		public RaltadexAudioClip gameStartMusic;
		public float gameStartMusicFade = 1f;

		// Misc
		[Header("Misc")]
		public TabsUI tabs;

		/// <summary>
		/// Shared with the creator; every read, randomize and write-back goes through this object.
		/// </summary>
		private CharacterCreationState state;

		private CharacterCreatior creator;

		/// <summary>
		/// Keeps BuildUI from resetting attributes to startingAttributes when it runs again;
		/// OnDisable clears it, so the next build after the layer is disabled resets them again.
		/// </summary>
		private bool initializedAttributes;

		/// <summary>
		/// Set while values are pushed into widgets; EventOnValuesChange returns at once while it
		/// is true, so programmatic slider changes are not read back as user edits.
		/// </summary>
		private bool isUpdating = false;

		/// <summary>
		/// Gives every configured morph id a starting weight of 0. Dictionary.Add throws if two
		/// sliders share a morphId. The dictionaries are replaced, so any earlier weights are
		/// dropped.
		/// </summary>
		public void InitializeMorphsToState(CharacterCreationState state)
		{
			state.boneMorphs = new Dictionary<string, float>();
			foreach (var se in boneMorphSliders)
			{
				state.boneMorphs.Add(se.morphId, 0.0f);
			}
			
			state.faceMorphs = new Dictionary<string, float>();
			foreach (var se in facialMorphSliders)
			{
				state.faceMorphs.Add(se.morphId, 0.0f);
			}
		}

		/// <summary>
		/// Order matters here: morph sliders must exist before ApplyValuesToUI writes to them, and
		/// BuildUI comes after the state has been pushed to the widgets. The stopwatch started at
		/// the end measures the time until the character is created.
		/// </summary>
		public void Init(CharacterCreatior creator, CharacterCreationState state)
		{
			this.creator = creator;
			this.state = state;
			avatarScreen.OverrideCharacter(creator);
			avatarScreen.Initialize();

			if (enableMorphs && enableVisibleMorphSliders)
			{
				BuildMorphSliders();
			}
			
			// Keeps the slider callbacks triggered by ApplyValuesToUI from re-entering
			// EventOnValuesChange during the first sync.
			isUpdating = true;
			ApplyValuesToUI();
			state.OnStateUpdate();
			state.ApplyToCharacter(avatarScreen.CharacterLooks, avatarScreen.CharacterData);
			avatarScreen.UpdateAvatar();
			isUpdating = false;
			BuildUI();

			stopWatch = new Stopwatch();
			stopWatch.Start(); 
		}

		private void OnDisable()
		{
			initializedAttributes = false;
		}

		/// <summary>
		/// Creates one prefab instance per morph under its container, labels it, stores the Slider
		/// back on the entry, and makes any value change run the normal edit path.
		/// </summary>
		void BuildMorphSliders()
		{
			foreach (var se in boneMorphSliders)
			{
				var o = Object.Instantiate(morphSliderPrefab, boneMorphContainer);
				o.GetComponentInChildren<TMP_Text>().text = se.name;
				se.slider = o.GetComponentInChildren<Slider>();
				se.sliderContainer = o;
				
				se.slider.onValueChanged.AddListener((s) => EventOnValuesChange());
			}
			
			foreach (var se in facialMorphSliders)
			{
				var o = Object.Instantiate(morphSliderPrefab, facialMorphContainer);
				o.GetComponentInChildren<TMP_Text>().text = se.name;
				se.slider = o.GetComponentInChildren<Slider>();
				se.sliderContainer = o;
				
				se.slider.onValueChanged.AddListener((s) => EventOnValuesChange());
			}
		}

		public List<RacePreset> GetRacePresets()
		{
			return racePresets;
		}

		/// <summary>
		/// Uses the first CharacterCreatior found in the loaded scenes and passes on whether morphs
		/// are enabled.
		/// </summary>
		public void OpenCreatorAndInit()
		{
			var creator = Object.FindObjectOfType<CharacterCreatior>();
			creator.Init(enableMorphs);
		}

		/// <summary>
		/// Sets up each enabled editor. The selection editors get parallel name, icon and
		/// description arrays in list order, so the selection indices they return later line up
		/// with the source lists.
		/// </summary>
		public void BuildUI()
		{
			if (enableAttributes)
			{
				var startingAttributesObj = state.attributes;
				// Attributes are reset only once per enable cycle, so reopening the tabs keeps
				// points already spent.
				if (!initializedAttributes)
				{
					foreach (var att in startingAttributesObj.stats)
					{
						att.Value.BaseValue = startingAttributes;
					}

					initializedAttributes = true;
				}

				attributesModifier.Init(startingAttributesObj, RPGBalance.Instance.attributeLevelCap);
				attributesModifier.OnOpen();
			} 

			if (enableSkills)
			{
				var skills = state.skills;
				skillsModifier.Init(skills, RPGBalance.Instance.skillLevelCap);
				skillsModifier.OnOpen();
			}

			if (enableMajorSkills)
			{
				var names = new string[allSkills.Count];
				var descriptions = new string[allSkills.Count];
				var icons = new Sprite[allSkills.Count];
				for (var index = 0; index < allSkills.Count; index++)
				{
					names[index] = allSkills[index].statName;
					descriptions[index] = allSkills[index].statDescription;
					icons[index] = allSkills[index].icon;
				}

				majorSkillsEditor.Init(names, icons, descriptions);
				majorSkillsEditor.OnOpen();
			}

			if (enableTraits)
			{
				var interestTraitNames = new string[allInterestTraits.Count];
				var interestTraitDescriptions = new string[allInterestTraits.Count];
				var interestTraitIcons = new Sprite[allInterestTraits.Count];
				for (var index = 0; index < allInterestTraits.Count; index++)
				{
					interestTraitNames[index] = allInterestTraits[index].traitName;
					// Trait descriptions are built from the current attributes and skills, so they
					// reflect the state at the time BuildUI runs.
					interestTraitDescriptions[index] = allInterestTraits[index].GetDescription(state.attributes, state.skills);
					interestTraitIcons[index] = allInterestTraits[index].icon;
				}

				interestTraitsEditor.Init(interestTraitNames, interestTraitIcons, interestTraitDescriptions);
				interestTraitsEditor.OnOpen();
				
				var backgroundTraitNames = new string[allBackgroundTraits.Count];
				var backgroundTraitDescriptions = new string[allBackgroundTraits.Count];
				var backgroundTraitIcons = new Sprite[allBackgroundTraits.Count];
				for (var index = 0; index < allBackgroundTraits.Count; index++)
				{
					backgroundTraitNames[index] = allBackgroundTraits[index].traitName;
					backgroundTraitDescriptions[index] = allBackgroundTraits[index].GetDescription(state.attributes, state.skills);
					backgroundTraitIcons[index] = allBackgroundTraits[index].icon;
				}

				backgroundTraitsEditor.Init(backgroundTraitNames, backgroundTraitIcons, backgroundTraitDescriptions);
				backgroundTraitsEditor.OnOpen();
			}

			if (enableAbilities)
			{
				var abilityNames = new string[allAbilities.Count];
				var abilityDescriptions = new string[allAbilities.Count];
				var abilityIcons = new Sprite[allAbilities.Count];
				for (var index = 0; index < allAbilities.Count; index++)
				{
					abilityNames[index] = allAbilities[index].AbilityName;
					abilityIcons[index] = allAbilities[index].AbilityIcon;
					abilityDescriptions[index] = allAbilities[index].AbilityDescription;
				}

				abilityEditor.Init(abilityNames, abilityIcons, abilityDescriptions);
				abilityEditor.OnOpen();
			}

			if (enableFactions)
			{
				var factionNames = new string[allFactions.Count];
				var factionDescriptions = new string[allFactions.Count];
				var factionIcons = new Sprite[allFactions.Count];
				for (var index = 0; index < allFactions.Count; index++)
				{
					factionNames[index] = allFactions[index].title;
					factionIcons[index] = allFactions[index].icon;
					factionDescriptions[index] = allFactions[index].description;
				}

				factionsEditor.Init(factionNames, factionIcons, factionDescriptions);
				factionsEditor.OnOpen();
			}

			if (enableItems)
			{
				var itemNames = new string[allItems.Count];
				var itemDescriptions = new string[allItems.Count];
				var itemIcons = new Sprite[allItems.Count];
				for (var index = 0; index < allItems.Count; index++)
				{
					itemNames[index] = allItems[index].name;
					itemIcons[index] = allItems[index].icon;
					itemDescriptions[index] = allItems[index].description;
				}

				itemsEditor.Init(itemNames, itemIcons, itemDescriptions);
				itemsEditor.OnOpen();
			}
		}

		/// <summary>
		/// Builds the race panel text: the race description with color codes applied, then one line
		/// per skill modifier. A modifier of 5 shows as "+5" in the positive color, -3 as "-3" in
		/// the negative color, and 0 as "0" in the negative color, because only values above zero
		/// count as positive.
		/// </summary>
		private void UpdateRaceInfo()
		{
			var result = GarratoMasterData.Instance.ApplyColorCodes(state.race.description);

			result += "\n";

			var posColor = ColorUtility.ToHtmlStringRGB(GarratoMasterData.Instance.positiveColor);
			var negColor = ColorUtility.ToHtmlStringRGB(GarratoMasterData.Instance.negativeColor);
			
			foreach (var skillUp in state.race.skillModifiers)
			{
				// First throws if no entry in allSkills has the modifier's stat id, so every skill
				// a race modifies must be listed in allSkills.
				var skillName = allSkills.First((a) => a.id == skillUp.stat).statName;
				var modifier = $"{(skillUp.modifier > 0 ? "+" : "")}" + skillUp.modifier.ToString();
				modifier = $"<color=#{(skillUp.modifier > 0 ? posColor : negColor)}>" + modifier + $"</color>";
				result += $"{modifier} {skillName}\n";
			}

			raceInfo.text = result;
		}

		/// <summary>
		/// Randomizes every enabled editor, then the body (including morphs when enabled) and the
		/// name, all in one Randomize pass so the avatar is refreshed only once.
		/// </summary>
		public void RandomizeEverything()
		{
			Randomize(() =>
			{
				if (enableAttributes)
				{
					attributesModifier.Randomize();
				}
			
				if (enableMajorSkills)
				{
					majorSkillsEditor.Randomize();
				}

				if (enableItems)
				{
					itemsEditor.Randomize();
				}

				if (enableAbilities)
				{
					abilityEditor.Randomize();
				}

				if (enableFactions)
				{
					factionsEditor.Randomize();
				}
			
				if (enableTraits)
				{
					interestTraitsEditor.Randomize();
					backgroundTraitsEditor.Randomize();
				}
				
				state.GenerateRandomBody(enableMorphs);
				state.GenerateRandomName();
			});
		}

		public void RandomAttributes()
		{
			Randomize(() => { attributesModifier.Randomize(); });
		}

		public void RandomMajorSkills()
		{
			Randomize(() => { majorSkillsEditor.Randomize(); });
		}

		public void RandomItems()
		{
			Randomize(() => { itemsEditor.Randomize(); });
		}

		public void RandomAbilities()
		{
			Randomize(() => { abilityEditor.Randomize(); });
		}

		public void RandomFaction()
		{
			Randomize(() => { factionsEditor.Randomize(); });
		}

		/// <summary>
		/// Does nothing when morphs are disabled, because the morph dictionaries would then not be
		/// in use.
		/// </summary>
		public void RandomFacialMorphs()
		{
			if (!enableMorphs) return;
			Randomize(() => { state.GenerateRandomFaceMorphs(); });
		}

		public void RandomBoneMorphs()
		{
			if (!enableMorphs) return;
			Randomize(() => { state.GenerateRandomBoneMorphs(); });
		}

		public void RandomInterestTraits()
		{
			Randomize(() => { interestTraitsEditor.Randomize(); });
		}

		public void RandomBackgroundTraits()
		{
			Randomize(() => { backgroundTraitsEditor.Randomize(); });
		}

		public void RandomName()
		{
			Randomize(() => { state.GenerateRandomName(); });
		}

		public void RandomColors()
		{
			Randomize(() => { state.GenerateRandomColors(); });
		}

		public void RandomFace()
		{
			Randomize(() => { state.GenerateRandomFaceValues(); });
		}

		public void RandomBody()
		{
			Randomize(() => { state.GenerateRandomBody(enableMorphs); });
		}

		/// <summary>
		/// Reads the widgets into the state first, so that fields the action leaves alone keep what
		/// the user set, then applies the random change, writes everything back, refreshes the
		/// avatar and plays a randomize sound. isUpdating stays true the whole time so the
		/// write-back does not start EventOnValuesChange.
		/// </summary>
		private void Randomize(Action doRandom)
		{
			isUpdating = true;
			ReadValuesFromUI();
			doRandom();
			ApplyValuesToUI();

			state.OnStateUpdate();

			state.ApplyToCharacter(avatarScreen.CharacterLooks, avatarScreen.CharacterData);

			avatarScreen.UpdateAvatar();

			isUpdating = false;
			
			SoundManager.PlayAudio(randomizeSound);
		}

		/// <summary>
		/// Pushes the whole state into the widgets. The race dropdown options are rebuilt on every
		/// call. Sex index 0 means Male and 1 Female; age index 0 means Adult and 1 Old, matching
		/// how ReadValuesFromUI decodes them.
		/// </summary>
		private void ApplyValuesToUI()
		{
			// Update general tab
			SetDropdownValues(
				raceDropdown,
				racePresets.Select(n => n.raceName).ToList(), racePresets.IndexOf(state.race));

			nameText.text = state.name;
			sexDropdown.value = state.gender == CharacterLooks.Gender.Male ? 0 : 1;
			ageDropdown.value = state.age == CharacterLooks.CharacterAge.Adult ? 0 : 1;

			// Update face sliders
			hairSelectionSlider.value = state.hairSelection;
			hornsSelectionSlider.value = state.hornsSelection;
			beardSelectionSlider.value = state.beardSelection;
			browsSelectionSlider.value = state.browsSelection;
			tuskSelectionSlider.value = state.tusksSelection;

			skinSlider.value = state.skinColorValue;
			hairSlider.value = state.hairColorValue;
			hornSlider.value = state.hornColorValue;
			eyesSlider.value = state.eyesColorValue;
			teethSlider.value = state.teethColorValue;

			// Update object containers
			foreach (var o in tuskContainers)
			{
				o.SetActive(state.race.showTusk);
			}

			foreach (var o in hornContainers)
			{
				o.SetActive(state.race.showHorns);
			}

			foreach (var o in beardContainers)
			{
				o.SetActive(state.gender == CharacterLooks.Gender.Male);
			}

			// TryGetValue leaves a slider unchanged if its morph id has no entry in the state.
			if (enableMorphs && enableVisibleMorphSliders)
			{
				foreach (var morphSlider in boneMorphSliders)
				{
					if (state.boneMorphs.TryGetValue(morphSlider.morphId, out var result))
					{
						morphSlider.slider.value = result;
					}
				}
			
				foreach (var morphSlider in facialMorphSliders)
				{
					if (state.faceMorphs.TryGetValue(morphSlider.morphId, out var result))
					{
						morphSlider.slider.value = result;
					}
				}
			}

			// Slider ranges and race text depend on the race and gender just written, so they are
			// refreshed last.
			UpdateDynamicInputs();
			UpdateRaceInfo();
		}

		/// <summary>
		/// Each selection slider's range follows the number of assets available; with 5 hair
		/// options the slider runs to index 4.
		/// </summary>
		private void UpdateDynamicInputs()
		{
			hairSelectionSlider.maxValue = state.AssetSelections.hairs.Count - 1;
			beardSelectionSlider.maxValue = state.AssetSelections.beards.Count - 1;
			hornsSelectionSlider.maxValue = state.AssetSelections.horns.Count - 1;
			browsSelectionSlider.maxValue = state.AssetSelections.brows.Count - 1;
			tuskSelectionSlider.maxValue = state.AssetSelections.tusks.Count - 1;
		}

		// Returns true if the race or gender has changed
		private bool ReadValuesFromUI()
		{
			// Kept so the return value can report whether race or gender changed during this read.
			var oldRace = state.race;
			var oldGender = state.gender;

			// Draw general tab
			state.race = racePresets[raceDropdown.value];
			state.name = nameText.text;
			state.gender = sexDropdown.value == 0 ? CharacterLooks.Gender.Male : CharacterLooks.Gender.Female;
			state.age = ageDropdown.value == 0 ? CharacterLooks.CharacterAge.Adult : CharacterLooks.CharacterAge.Old;
			// Update dynamic sliders since they are parameterized on the chosen values.
			UpdateDynamicInputs();

			// Draw face tab
			state.hairSelection = (int)hairSelectionSlider.value;
			state.hornsSelection = (int)hornsSelectionSlider.value;
			state.beardSelection = (int)beardSelectionSlider.value;
			state.browsSelection = (int)browsSelectionSlider.value;
			state.tusksSelection = (int)tuskSelectionSlider.value;

			state.skinColorValue = skinSlider.value;
			state.hairColorValue = hairSlider.value;
			state.hornColorValue = hornSlider.value;
			state.eyesColorValue = eyesSlider.value;
			state.teethColorValue = teethSlider.value;

			if (enableMorphs && enableVisibleMorphSliders)
			{
				foreach (var morphSlider in boneMorphSliders)
				{
					// The indexer adds any id that is missing, unlike Add in
					// InitializeMorphsToState.
					state.boneMorphs[morphSlider.morphId] = morphSlider.slider.value;
				}
			
				foreach (var morphSlider in facialMorphSliders)
				{
					state.faceMorphs[morphSlider.morphId] = morphSlider.slider.value;
				}
			}

			return oldRace != state.race || oldGender != state.gender;
		}

		/// <summary>
		/// An empty list still gets a single "None" option, and a negative index, such as IndexOf
		/// finding no match, selects option 0.
		/// </summary>
		private void SetDropdownValues(TMP_Dropdown dropdown, List<string> values, int index)
		{
			dropdown.ClearOptions();
			if (values.Count > 0)
			{
				dropdown.AddOptions(values);
			}
			else
			{
				dropdown.AddOptions(new List<string> {"None"});
			}

			if (index >= 0)
			{
				dropdown.value = index;
			}
			else
			{
				dropdown.value = 0;
			}
		}

		/// <summary>
		/// Handles a user edit. A change of race or gender makes the previous looks unsuitable, so
		/// name (only if the user has not edited it), colors, face values and morphs are
		/// regenerated and written back; otherwise only the state is recomputed and the avatar
		/// redrawn. The race text is refreshed in both cases.
		/// </summary>
		public void EventOnValuesChange()
		{
			if (isUpdating)
			{
				return;
			}
			isUpdating = true;
			
			if (ReadValuesFromUI())
			{
				state.GenerateRandomNameIfNotModified();
				state.GenerateRandomColors();
				state.GenerateRandomFaceValues();
				
				if (enableMorphs)
				{
					state.GenerateRandomFaceMorphs();
					state.GenerateRandomBoneMorphs();
				}

				ApplyValuesToUI();
			}

			state.OnStateUpdate();
			state.ApplyToCharacter(avatarScreen.CharacterLooks, avatarScreen.CharacterData);

			avatarScreen.UpdateAvatar();

			UpdateRaceInfo();
			
			isUpdating = false;
		}

		//Step is here to prevent the dialog loop :|
		private void Validate(int step = 0)
		{
			// Check name exists
			if (step <= 0 && !NameExists())
			{
				DialogMessageUI.OpenDialogMessage("Missing Name", "Please enter your character name.",
					() => { tabs.SetIndex(1); });
				return;
			}
			if (step <= 0 && !NameLengthGood())
			{
				DialogMessageUI.OpenDialogMessage("Name Invalid", "Name too long",
					() => { tabs.SetIndex(1); });
				return;
			}

			// Check faction
			if (step <= 1 && enableFactions)
			{
				// Any positive currentPoints left on the faction editor counts as no faction
				// chosen.
				if (factionsEditor.currentPoints > 0)
				{
					DialogMessageUI.OpenDialogMessage("No Faction Chosen",
						$"You have not selected a <b>Faction</b>. ",
						() => { tabs.SetIndex(2); });
					return;
				}
			}
			if (step <= 2 && enableTraits)
			{
				if (interestTraitsEditor.currentPoints > 0)
				{
					DialogMessageUI.OpenDialogMessage("Excess Interest Trait Points",
						$"You have more <b>Interest Trait</b> points to spend. ",
						() => { tabs.SetIndex(2); });
					return;
				}
			}
			if (step <= 3 && enableTraits)
			{
				if (backgroundTraitsEditor.currentPoints > 0)
				{
					DialogMessageUI.OpenDialogMessage("Excess Background Trait Points",
						$"You have more <b>Background Trait</b> points to spend.",
						() => { tabs.SetIndex(2); });
					return;
				}
			}
			if (step <= 4 && enableAttributes)
			{
				if (attributesModifier.currentPoints > 0)
				{
					DialogMessageUI.OpenDialogMessage("Excess Attribute Points",
						$"You have more <b>Attribute</b> points to spend. ",
						() => { tabs.SetIndex(3); });
					return;
				}
			}

			if (step <= 5 && enableMajorSkills)
			{
				if (majorSkillsEditor.currentPoints > 0)
				{
					DialogMessageUI.OpenDialogMessage("Excess Major Skill Points",
						$"You have more <b>Major Skill</b> points to spend.",
						() => { tabs.SetIndex(3); });
					return;
				}
			}

			if (step <= 6 && enableAbilities)
			{
				if (abilityEditor.currentPoints > 0)
				{
					DialogMessageUI.OpenDialogMessage("Excess Ability Points",
						$"You have more <b>Ability</b> points to spend.",
						() => { tabs.SetIndex(4); });
					return;
				}
			}

			if (step <= 7 && enableItems)
			{
				if (itemsEditor.currentPoints > 0)
				{
					DialogMessageUI.OpenDialogMessage("No Items Chosen", $"You have not selected <b>Items</b>.",
						() => { tabs.SetIndex(3); });
					return;
				}
			}

			CreateCharacter();
		}

		/// <summary>
		/// Only space characters are removed before the length check, so a name of "   " counts as
		/// missing.
		/// </summary>
		private bool NameExists()
		{
			if (nameText.text.Replace(" ", "").Length == 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The raw text is measured before trimming, so 39 characters pass and 40 fail.
		/// </summary>
		private bool NameLengthGood()
		{
			return nameText.text.Length < 40;
		}

		public void OnApplyClick()
		{
			Validate(0);
		}

		/// <summary>
		/// Turns the validated state into a PlayerCreationSelection and starts the game. The
		/// character data is a child instance of the race's template, with the level fixed at 20
		/// and the attributes, skills, traits, abilities, factions, items and looks filled in from
		/// the state and the editors.
		/// </summary>
		private void CreateCharacter()
		{
			if (enableAttributes)
			{
				// Called before the attribute values are copied from state.attributes further
				// down.
				attributesModifier.ApplyUpgrade();
			}

			var characterData = (CharacterData)ParameterizedObject.CreateChildInstance(state.race.characterData);

			// General
			characterData.CharName = nameText.text.Trim();
			characterData.startingLevel.Get().automatic = false;
			characterData.startingLevel.Get().value = 20;

			// Base attributes.
			var attributes = characterData.startingAttributes.Get();
			attributes.agility = state.attributes.GetStat(CoreStats.agility).Value;
			attributes.charisma = state.attributes.GetStat(CoreStats.charisma).Value;
			attributes.endurance = state.attributes.GetStat(CoreStats.endurance).Value;
			attributes.intelligence = state.attributes.GetStat(CoreStats.intelligence).Value;
			attributes.strength = state.attributes.GetStat(CoreStats.strength).Value;

			if (enableMajorSkills)
			{
				// Major skills
				var majorSkillSelections = majorSkillsEditor.GetModifications();
				List<string> chosenMajorSkills = new List<string>();
				// Selection index i refers to allSkills[i], the order BuildUI used when filling
				// the editor.
				for (int i = 0; i < majorSkillSelections.Length; i++)
				{
					if (majorSkillSelections[i])
					{
						chosenMajorSkills.Add(allSkills[i].id);
					}
				}

				characterData.majorSkills.Get().SetMajorSkills(chosenMajorSkills);
			}


			// Declared outside the enableTraits block because SubmitAnalytics receives them either
			// way; they stay empty when traits are disabled.
			List<TraitType> chosenBackgroundTraits = new List<TraitType>();
			List<TraitType> chosenInterestTraits = new List<TraitType>();
			if (enableTraits)
			{
				var backgroundTraitsSelections = backgroundTraitsEditor.GetModifications();
				var interestTraitsSelections = interestTraitsEditor.GetModifications();

				var allTraits = new List<TraitType>();
				for (var i = 0; i < backgroundTraitsSelections.Length; i++)
				{
					if (backgroundTraitsSelections[i])
					{
						chosenBackgroundTraits.Add(allBackgroundTraits[i]);
						allTraits.Add(allBackgroundTraits[i]);
					}
				}

				for (var i = 0; i < interestTraitsSelections.Length; i++)
				{
					if (interestTraitsSelections[i])
					{
						chosenInterestTraits.Add(allInterestTraits[i]);
						allTraits.Add(allInterestTraits[i]);
					}
				}

				// Background traits come first in the combined list, then interest traits.
				characterData.traits.Set(allTraits);
			}


			if (enableAbilities)
			{
				// Abilities
				var abilitiesSelections = abilityEditor.GetModifications();
				var abilityObjects = new List<CharacterAbility>();
				for (var i = 0; i < abilitiesSelections.Length; i++)
				{
					if (abilitiesSelections[i])
					{
						abilityObjects.Add(allAbilities[i]);
					}
				}

				characterData.abilities.Set(abilityObjects);
			}

			// Faction
			var factionSelections = factionsEditor.GetModifications();
			var factionObjects = new List<Faction>();
			if (enableFactions)
			{
				for (var i = 0; i < factionSelections.Length; i++)
				{
					if (factionSelections[i])
					{
						factionObjects.Add(allFactions[i]);
					}
				}

				// Chosen factions are added to the template's starting factions only when
				// joinFaction is set; they still count as joined in the creation selection below.
				if (joinFaction)
				{
					var fa = characterData.startingFactions.Get();
					fa.AddRange(factionObjects);
					characterData.startingFactions.Set(fa);
				}
			}

			// Items
			var creationState = new PlayerCreationSelection();
			creationState.items = new List<CountedItemData>();
			var itemSelections = itemsEditor.GetModifications();
			// Each chosen package adds all of its counted items to one flat list.
			for (var i = 0; i < itemSelections.Length; i++)
			{
				if (itemSelections[i])
				{
					creationState.items.AddRange(allItems[i].items);
				}
			}

			// Looks
			creationState.instanceData = new CharacterInstanceData();
			creationState.instanceData.looks = new CharacterLooks();
			// The looks are written into a new CharacterLooks object rather than the preview
			// avatar's.
			state.ApplyToCharacter(creationState.instanceData.looks, characterData);

			// Misc
			creationState.characterData = characterData;
			creationState.creationState = state;
			creationState.joinedFactions = new List<Faction>();
			creationState.notJoinedFactions = new List<Faction>();
			
			// Splits allFactions into joined and not joined; with factions disabled both lists
			// stay empty.
			if (enableFactions)
			{
				foreach (var faction in allFactions)
				{
					if (factionObjects.Contains(faction))
					{
						creationState.joinedFactions.Add(faction);
					}
					else
					{
						creationState.notJoinedFactions.Add(faction);
					}
				}
			}
			
			// The game is started in the load screen callback; analytics are sent straight after
			// the switch is requested.
			AutoSaver.SaveImmediately = true;
			LoadScreenUI.instance.OnSwitchFromMenu(() => { GarratoMaster.PlayGame(creationState); });

			SubmitAnalytics(attributes, factionObjects, chosenInterestTraits, chosenBackgroundTraits);
		}

		// Analytics
		Stopwatch stopWatch;

		private void SubmitAnalytics(CharAttributeDataList startingAttributes, List<Faction> factionObjects,
			List<TraitType> chosenInterestTraits, List<TraitType> chosenBackgroundTraits)
		{
			// ElapsedMilliseconds / 100 is integer division, so the value is in tenths of a
			// second: 12,345 ms gives 123.
			AnalyticsUtil.SubmitDesignEvent("CreateCharacterTime", Mathf.Round((stopWatch.ElapsedMilliseconds / 100)));
			stopWatch.Stop();


			AnalyticsUtil.SubmitDesignEvent("CreateCharacterRace", state.race.raceName);
			AnalyticsUtil.SubmitDesignEvent("CreateCharacterGender", state.gender.ToString());
			AnalyticsUtil.SubmitDesignEvent("CreateCharacterAge", state.age.ToString());

			AnalyticsUtil.SubmitDesignEvent("CreateCharacterAttributes", startingAttributes.agility, "Agility");

			if (enableFactions && factionObjects.Count > 0)
			{
				AnalyticsUtil.SubmitDesignEvent("CreateCharacterFaction", factionObjects[0].id);
			}

			if (enableAttributes)
			{
				AnalyticsUtil.SubmitDesignEvent("CreateCharacterAttributes", startingAttributes.agility, "Agility");
				AnalyticsUtil.SubmitDesignEvent("CreateCharacterAttributes", startingAttributes.strength, "Strength");
				AnalyticsUtil.SubmitDesignEvent("CreateCharacterAttributes", startingAttributes.charisma, "Charisma");
				AnalyticsUtil.SubmitDesignEvent("CreateCharacterAttributes", startingAttributes.endurance, "Endurance");
				AnalyticsUtil.SubmitDesignEvent("CreateCharacterAttributes", startingAttributes.intelligence,
					"Intelligence");
			}

			if (enableTraits)
			{
				foreach (var chosenInterestTrait in chosenInterestTraits)
				{
					AnalyticsUtil.SubmitDesignEvent("CreateCharacterInterestTraits", chosenInterestTrait.traitName);
				}

				foreach (var chosenBackgroundTrait in chosenBackgroundTraits)
				{
					AnalyticsUtil.SubmitDesignEvent("CreateCharacterBackgroundTraits", chosenBackgroundTrait.traitName);
				}
			}
		}

		/// <summary>
		/// Removes itself from the current player's completion event before removing the character
		/// creation track, so this handler runs once for each subscription.
		/// </summary>
		private void OnSongComplete()
		{
			MusicManager.Instance.CurrentMusicPlayer.OnSongComplete -= OnSongComplete;
			MusicManager.Instance.CurrentMusicPlayer.RemoveSongs(new List<RaltadexAudioClip> {characterCreationMusic});
		}

		/// <summary>
		/// The escape key cannot close this layer.
		/// </summary>
		public override bool AllowEscape()
		{
			return false;
		}

		/// <summary>
		/// Returns UnlockOnly as this layer's pause mode.
		/// </summary>
		public override PauseType PausesGame()
		{
			return PauseType.UnlockOnly;
		}

		/// <summary>
		/// Requests the blur effect behind this layer.
		/// </summary>
		public override bool EnableBlurEffect()
		{
			return true;
		}
	}
}
