// Stand-in for the editor's in-game layers of the game UI prefab beyond the HUD and menus: containers, trade, training, notes, rest, level-up, character creation, the queued info panels and item tooltips.
using System.Collections.Generic;
using Garrato.Item;
using Garrato.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;
using TMPro;

namespace Garrato.Player
{
    public static partial class GameContent
    {
        // The layers a job opens, each saved inactive until the game opens it.
        static void Layers(GameGUIManager gui, GameObject root, LayerUI inventory)
        {
            var categories = inventory.GetComponent<PlayerInventoryAttacher>().playerInventory.categories;
            gui.duelInventoryUI = DuelInventory(root, categories);
            // The quick-loot menu lists a row (a text) per stack.
            var quickLoot = gui.hudLayer.lookAtUI.quickLootMenu;
            quickLoot.listRoot = Child<RectTransform>(quickLoot.gameObject, "Rows");
            quickLoot.rowPrefab = Prefabs.Build("QuickLootRow", r => { r.AddComponent<RectTransform>(); r.AddComponent<TextMeshProUGUI>(); });
            gui.merchantInventoryPanel = Merchant(root, categories);
            gui.trainPanel = Train(root);
            gui.readNoteLayer = Child<ReadNoteUILayer>(root, "ReadNote");
            gui.readNoteLayer.prefabPlacement = Child<RectTransform>(gui.readNoteLayer.gameObject, "Note").gameObject;
            gui.readNoteLayer.gameObject.SetActive(false);
            gui.restPanel = Rest(root);
            gui.characterCreationPanel = CharacterCreation(root);
            // The panels and the level-up layer, initialized once the player loads.
            var messages = Child<InitializeManagerUI>(root, "Messages").gameObject;
            Messages(messages);
            gui.levelUpLayer = LevelUp(messages);
            ItemInfo(root);
            // The stat tooltip (a name and a row per line).
            gui.inventoryTooltipPrefab = Prefabs.Build("Tooltip", t =>
            {
                t.AddComponent<RectTransform>();
                var tooltip = t.AddComponent<TooltipUI>();
                tooltip.headerName = Child<TextMeshProUGUI>(t, "Name");
                tooltip.listParent = Child<RectTransform>(t, "Rows");
                tooltip.tooltipStringPrefab = Prefabs.Build("TooltipRow", r => { r.AddComponent<RectTransform>(); r.AddComponent<TextMeshProUGUI>(); });
            });
        }

        // The queued pop-ups: a tutorial (header, text, icon), a message, "Autosaved Game", a quest started, completed or failed (header and name) and a quest's step.
        static void Messages(GameObject parent)
        {
            var tutorial = Popup<TutorialInfoUI>(parent, "Tutorial", out GameObject panel);
            Set(tutorial, "headerText", Child<TextMeshProUGUI>(panel, "Header"));
            Set(tutorial, "contentText", Child<TextMeshProUGUI>(panel, "Content"));
            Set(tutorial, "iconImage", Child<Image>(panel, "Icon"));
            Set(Popup<GenericInfoUI>(parent, "Message", out panel), "contentText", Child<TextMeshProUGUI>(panel, "Content"));
            Popup<AutoSaveInfoUI>(parent, "AutoSave", out panel);
            Child<TextMeshProUGUI>(panel, "Content").text = "Autosaved Game";
            var quest = Popup<QuestInfoUI>(parent, "Quest", out panel);
            Set(quest, "titleText", Child<TextMeshProUGUI>(panel, "Header"));
            Set(quest, "contentText", Child<TextMeshProUGUI>(panel, "Content"));
            Set(quest, "startedHeaderString", "Quest Started");
            Set(quest, "successHeaderString", "Quest Completed");
            Set(quest, "failedHeaderString", "Quest Failed");
            Set(Popup<QuestPhaseInfoUI>(parent, "QuestStep", out panel), "phaseText", Child<TextMeshProUGUI>(panel, "Content"));
        }

        // The level-up layer: the level title, a row per skill (name, value, add and subtract, description tooltip), the points left, a preview per skill and the apply button.
        static LevelUpUILayer LevelUp(GameObject parent)
        {
            var layer = Child<LevelUpUILayer>(parent, "LevelUp");
            Set(layer, "titleText", Child<TextMeshProUGUI>(layer.gameObject, "Title"));
            Set(layer, "applyButton", Child<Button>(layer.gameObject, "Apply"));
            var skills = (ModifyStats)Get(layer, "attributesModifier");
            Set(skills, "prefabList", Child<RectTransform>(layer.gameObject, "Skills").gameObject);
            Set(skills, "pointsRemainingText", Child<TextMeshProUGUI>(layer.gameObject, "Points"));
            Set(skills, "previewList", Child<RectTransform>(layer.gameObject, "Previews").gameObject);
            var tooltip = Prefabs.Build("HoverTooltip", t => { t.AddComponent<RectTransform>(); t.AddComponent<TextMeshProUGUI>(); });
            Set(skills, "upgradePrefab", Prefabs.Build("SkillUpgrade", u =>
            {
                u.AddComponent<RectTransform>();
                var row = u.AddComponent<SkillUpgradePrefabUI>();
                Set(row, "nameText", Child<TextMeshProUGUI>(u, "Name"));
                Set(row, "valueText", Child<TextMeshProUGUI>(u, "Value"));
                Set(row, "iconImage", Child<Image>(u, "Icon"));
                Set(row, "addButton", Child<Button>(u, "Add"));
                Set(row, "subtractButton", Child<Button>(u, "Subtract"));
                var hover = u.AddComponent<SimpleHoverTooltip>();
                hover.tooltipPrefab = tooltip;
                Set(row, "tooltipComponent", hover);
            }));
            Set(skills, "previewPrefab", Prefabs.Build("SkillPreview", v =>
            {
                v.AddComponent<RectTransform>();
                var preview = v.AddComponent<AttributeVisualPrefabUI>();
                preview.nameText = Child<TextMeshProUGUI>(v, "Name");
                preview.valueText = Child<TextMeshProUGUI>(v, "Value");
            }));
            layer.gameObject.SetActive(false);
            return layer;
        }

        // The hovered item's info panel (the one the static calls reach, hidden when the pointer leaves): name, description, type, requirement, weight, value, stat rows and the stolen mark (no 3D preview: art is blank).
        static void ItemInfo(GameObject root)
        {
            var info = Child<ItemInfoListUI>(root, "ItemInfo");
            Set(info, "becomeInstance", true);
            info.hideOnLeave = true;
            var main = Child<RectTransform>(info.gameObject, "Main");
            Set(info, "mainTransform", main);
            foreach (string text in new[] { "titleText", "descriptionText", "typeText", "typeRequirementText", "weightText", "valueText" })
                Set(info, text, Child<TextMeshProUGUI>(main.gameObject, text));
            Set(info, "listTransform", Child<RectTransform>(main.gameObject, "Stats"));
            Set(info, "stolenTextTransform", Child<TextMeshProUGUI>(main.gameObject, "Stolen").transform);
            Set(info, "statPrefab", Prefabs.Build("ItemStat", r =>
            {
                r.AddComponent<RectTransform>();
                var stat = r.AddComponent<ItemInfoStatUI>();
                Set(stat, "layoutGroup", r.AddComponent<HorizontalLayoutGroup>());
                foreach (string text in new[] { "numberText", "relativeText", "statText" })
                    Set(stat, text, Child<TextMeshProUGUI>(r, text));
            }));
        }

        // The assets the layers read: a stat type (name) for each attribute and skill, the base book (the book note style), character creation's race.
        static void LayerAssets()
        {
            var master = (GarratoMasterData)Assets.Find("garrato-master-data", typeof(GarratoMasterData));
            var attributes = new[] { CoreStats.endurance, CoreStats.strength, CoreStats.agility, CoreStats.intelligence, CoreStats.charisma };
            master.allStats = new List<StatType>();
            foreach (var field in typeof(CoreStats).GetFields())
            {
                string id = (string)field.GetValue(null);
                master.allStats.Add(Ship(Assets.Create<StatType>(null, t => { t.name = t.id = id; t.statName = field.Name; t.isAttribute = System.Array.IndexOf(attributes, id) >= 0; })));
            }
            master.baseBookItem = Ship(Assets.Create<NoteItemData>(null, b => { b.name = "book"; Param(b.notePrefab, BookNote()); }));

            // Character creation's one race: the world's player character, of the world's race whatever the age and sex, with a speech bonus.
            // A created character's saves name the race itself, so the build ships it; its names (a first and a family name) give creation a random name.
            Ship(race);
            Param(race.nameSets, new List<NameSet>
            {
                Assets.Create<NameSet>(null, n => n.names.AddRange(new[] { "Aldo", "Bruna", "Ceno", "Dara" })),
                Assets.Create<NameSet>(null, n => n.names.AddRange(new[] { "Vell", "Marro", "Tasse" })),
            });
            var races = Ship(Assets.Create<Garrato.Avatar.CharacterDataRaceListAsset>(null, l => l.maleAdult = l.femaleAdult = l.maleOld = l.femaleOld = race));
            creationRace = Ship(Assets.Create<RacePreset>(null, p =>
            {
                p.name = p.raceName = "Garratan";
                p.description = "The folk of Garrato.";
                // The world's player data (the first the start ships): a created character is a child of it.
                p.characterData = (CharacterData)lookupTable.assets.Find(a => a is CharacterData);
                Param((Parameter)Get(p.characterData, "complexRace"), races);
                p.skillModifiers = new[] { new RacePreset.StatModifier { stat = CoreStats.speech, modifier = 5 } };
            }));
        }

        static RacePreset creationRace;

        // The world's character creator: the template character (the race's) and the spot its preview stands on.
        static void BuildCreator()
        {
            var creator = new GameObject("CharacterCreator").AddComponent<CharacterCreatior>();
            Set(creator, "templateCharacterData", creationRace.characterData);
            var spawn = new GameObject("CreatorSpawn").transform;
            spawn.SetParent(creator.transform, false);
            spawn.position = new Vector3(50, 0, 45);
            Set(creator, "spawnPoint", spawn);
        }

        // The character creation layer: the preview of the creator's character, the race, the name box, the sex, race and age dropdowns, the race text, the face sliders
        // (in their beard, horn and tusk containers), the tabs, and the random and create buttons; attributes, skills, traits, abilities and factions are off. Each control's change calls the layer's EventOnValuesChange.
        static CharacterCreateUILayer CharacterCreation(GameObject root)
        {
            var layer = Child<CharacterCreateUILayer>(root, "CharacterCreation");
            var screen = Child<CharacterAvatarScreen>(layer.gameObject, "Preview");
            screen.renderTextureRenderer = screen.gameObject.AddComponent<RawImage>();
            screen.interactionRectTransform = (RectTransform)screen.transform;
            screen.avatarPrefab = Prefabs.Build("AvatarScreen", a =>
            {
                var component = a.AddComponent<Garrato.Animation.AvatarScreenComponent>();
                Set(component, "camera", new GameObject("Camera").AddComponent<Camera>());
                foreach (string mode in new[] { "bodyPivot", "facePivot" })
                {
                    var pivot = new GameObject(mode).transform;
                    pivot.SetParent(a.transform, false);
                    var point = new GameObject("CameraPoint").transform;
                    point.SetParent(pivot, false);
                    Set(component, mode, new Garrato.Animation.AvatarScreenComponent.TargetMode { pivot = pivot, camera = point });
                }
                var avatar = new GameObject("Avatar").AddComponent<Garrato.Avatar.CharacterAvatar>();
                avatar.transform.SetParent(a.transform, false);
                avatar.enableCharacterAnimator = false;
            });
            Set(layer, "avatarScreen", screen);
            Set(layer, "racePresets", new List<RacePreset> { creationRace });
            var name = Child<TMP_InputField>(layer.gameObject, "Name");
            UnityEngine.StandIn.Events.AddPersistentListener(name.onValueChanged, (UnityAction)layer.EventOnValuesChange);
            Set(layer, "nameText", name);
            foreach (var (field, options) in new[] { ("sexDropdown", new[] { "Male", "Female" }), ("raceDropdown", new string[0]), ("ageDropdown", new[] { "Adult", "Old" }) })
            {
                var dropdown = Child<TMP_Dropdown>(layer.gameObject, field);
                dropdown.AddOptions(new List<string>(options));
                UnityEngine.StandIn.Events.AddPersistentListener(dropdown.onValueChanged, (UnityAction)layer.EventOnValuesChange);
                Set(layer, field, dropdown);
            }
            Set(layer, "raceInfo", Child<TextMeshProUGUI>(layer.gameObject, "RaceInfo"));
            foreach (string field in new[] { "hairSelectionSlider", "browsSelectionSlider", "hornsSelectionSlider", "beardSelectionSlider", "tuskSelectionSlider", "skinSlider", "hairSlider", "hornSlider", "eyesSlider", "teethSlider" })
            {
                var slider = Child<Slider>(layer.gameObject, field);
                UnityEngine.StandIn.Events.AddPersistentListener(slider.onValueChanged, (UnityAction)layer.EventOnValuesChange);
                Set(layer, field, slider);
            }
            foreach (var (field, slider) in new[] { ("beardContainers", "beardSelectionSlider"), ("hornContainers", "hornsSelectionSlider"), ("tuskContainers", "tuskSelectionSlider") })
                Set(layer, field, new List<GameObject> { ((Slider)Get(layer, slider)).gameObject });
            var master = (GarratoMasterData)Assets.Find("garrato-master-data", typeof(GarratoMasterData));
            Set(layer, "allSkills", master.allStats.FindAll(s => !s.isAttribute));
            // The starting-kit editor is open with no kit to pick (its choices are read whatever the setting).
            Set(layer, "enableItems", true);
            var kits = (SelectStats)Get(layer, "itemsEditor");
            Set(kits, "startingPoints", 0);
            Set(kits, "prefabList", Child<RectTransform>(layer.gameObject, "Kits").gameObject);
            Set(kits, "pointsRemainingText", Child<TextMeshProUGUI>(layer.gameObject, "KitPoints"));
            layer.tabs = Child<TabsUI>(layer.gameObject, "Tabs");
            var tabs = new List<Button>();
            foreach (string tab in new[] { "Looks", "General", "Background", "Skills", "Abilities" })
                tabs.Add(Child<Button>(layer.tabs.gameObject, tab + "Tab"));
            Set(layer.tabs, "buttons", tabs);
            Wired(layer.gameObject, "Random", layer.RandomizeEverything);
            Wired(layer.gameObject, "Create", layer.OnApplyClick);
            layer.gameObject.SetActive(false);
            return layer;
        }

        // An item list: slots, category tabs (all items, then the given categories, or apparel and misc) and a name column, from blank prefabs.
        static T ItemList<T>(GameObject parent, string name, List<ItemCategory> categories) where T : InventoryUI
        {
            var list = Child<T>(parent, name);
            list.inventoryList = Child<RectTransform>(list.gameObject, "Items").gameObject;
            list.categoryList = Child<RectTransform>(list.gameObject, "Categories").gameObject;
            list.columnList = Child<RectTransform>(list.gameObject, "Columns").gameObject;
            var column = new ItemCategory.CategoryColumn { type = ItemCategory.ColumnType.Name };
            list.allCategoryColumns = new List<ItemCategory.CategoryColumn> { column };
            list.categories = categories;
            if (categories == null)
            {
                list.categories = new List<ItemCategory> { null };
                foreach (string category in new[] { "Apparel", "Misc" })
                    list.categories.Add(Assets.Create<ItemCategory>(null, c => { c.name = c.categoryName = category; c.columns.Add(column); }));
            }
            list.categoryButtonPrefab = Prefabs.Build("CategoryButton", b => { b.AddComponent<RectTransform>(); b.AddComponent<Button>(); b.AddComponent<ItemCategoryButtonUI>(); });
            list.columnButtonPrefab = Prefabs.Build("ColumnButton", b =>
            {
                b.AddComponent<RectTransform>();
                var button = b.AddComponent<ItemColumnButtonUI>();
                button.button = b.AddComponent<Button>();
                button.layoutElement = b.AddComponent<LayoutElement>();
                button.text = Child<TextMeshProUGUI>(b, "Text");
            });
            list.inventorySlotPrefab = Prefabs.Build("InventorySlot", s =>
            {
                s.AddComponent<RectTransform>();
                var slot = s.AddComponent<InventorySlotUI>();
                slot.backgroundImage = s.AddComponent<Image>();
                slot.button = s.AddComponent<Button>();
                slot.iconImage = Child<Image>(s, "Icon");
                slot.equippedImage = Child<Image>(s, "Equipped");
                slot.columnList = Child<RectTransform>(s, "Columns").gameObject;
                slot.columnTextPrefab = Prefabs.Build("ColumnText", t =>
                {
                    t.AddComponent<RectTransform>();
                    var text = t.AddComponent<ItemSlotColumnUI>();
                    text.layoutElement = t.AddComponent<LayoutElement>();
                    text.text = Child<TextMeshProUGUI>(t, "Text");
                });
            });
            return list;
        }

        // The container and pickpocket layer: the player's list and the other inventory's, each offering transfer.
        static DuelInventoryUI DuelInventory(GameObject root, List<ItemCategory> categories)
        {
            var duel = Child<DuelInventoryUI>(root, "DuelInventory");
            duel.playerInventoryUI = ItemList<InventoryUI>(duel.gameObject, "PlayerInventory", categories);
            duel.externalInventoryUI = ItemList<InventoryUI>(duel.gameObject, "ExternalInventory", categories);
            duel.playerInventoryUI.isTransfer = duel.externalInventoryUI.isTransfer = true;
            duel.gameObject.SetActive(false);
            return duel;
        }

        // The trade layer: the player's and the merchant's lists, each with the list of what comes in, the trade value between them and the trade and cancel buttons.
        static MerchantInventoryUI Merchant(GameObject root, List<ItemCategory> categories)
        {
            var merchant = Child<MerchantInventoryUI>(root, "Merchant");
            foreach (string side in new[] { "Player", "Merchant" })
            {
                var list = ItemList<InventoryTradeUI>(merchant.gameObject, side + "Inventory", categories);
                list.otherInventoryList = Child<RectTransform>(list.gameObject, "Incoming");
                list.moneyText = Child<TextMeshProUGUI>(list.gameObject, "Money");
                if (side == "Player") merchant.playerInventoryUI = list;
                else merchant.merchantInventoryUI = list;
            }
            merchant.centerTradeValueText = Child<TextMeshProUGUI>(merchant.gameObject, "TradeValue");
            merchant.tradeButton = Wired(merchant.gameObject, "Trade", merchant.OnTradeClick);
            Wired(merchant.gameObject, "Cancel", merchant.OnCancelClick);
            merchant.gameObject.SetActive(false);
            return merchant;
        }

        // The training layer: its list of stat rows (name, cost, icon, button and the hover tooltip telling why one can't be trained), the fade of a lesson and a close button.
        static TrainLayerUI Train(GameObject root)
        {
            var train = Child<TrainLayerUI>(root, "Train");
            Set(train, "trainList", Child<RectTransform>(train.gameObject, "Stats"));
            Set(train, "fadeSpeed", 2f);
            Set(train, "waitTime", 0.5f);
            var tooltip = Prefabs.Build("HoverTooltip", t => { t.AddComponent<RectTransform>(); t.AddComponent<TextMeshProUGUI>(); });
            Set(train, "trainPrefab", Prefabs.Build("TrainStat", t =>
            {
                t.AddComponent<RectTransform>();
                var item = t.AddComponent<TrainItemUI>();
                Set(item, "nameText", Child<TextMeshProUGUI>(t, "Name"));
                Set(item, "costText", Child<TextMeshProUGUI>(t, "Cost"));
                Set(item, "iconImage", Child<Image>(t, "Icon"));
                Set(item, "button", t.AddComponent<Button>());
                var hover = t.AddComponent<SimpleHoverTooltip>();
                hover.tooltipPrefab = tooltip;
                Set(item, "tooltip", hover);
            }));
            Wired(train.gameObject, "Close", train.CloseLayer);
            train.gameObject.SetActive(false);
            return train;
        }

        // The rest layer (save, load and stop-resting buttons) and its clock: 24 hour buttons named Hour0..Hour23 (the last child is hour 0), the wait mark and fill, the time and the wait button.
        static LayerUI Rest(GameObject root)
        {
            var rest = Child<RestUILayer>(root, "Rest");
            Wired(rest.gameObject, "Save", rest.ButtonSaveGame);
            Set(rest, "loadButton", Wired(rest.gameObject, "Load", rest.ButtonLoadGame));
            Wired(rest.gameObject, "StopResting", rest.ButtonCloseResting);
            var clock = Child<ClockUI>(rest.gameObject, "Clock");
            Set(clock, "visualStartsAt0", true);
            Set(clock, "mainRotationTransform", Child<RectTransform>(clock.gameObject, "Hand"));
            Set(clock, "waitRotationTransform", Child<RectTransform>(clock.gameObject, "WaitHand"));
            var numbers = Child<RectTransform>(clock.gameObject, "Hours");
            for (int child = 0; child < 24; child++)
                Child<TextMeshProUGUI>(numbers.gameObject, "Hour" + (23 - child)).gameObject.AddComponent<Button>();
            Set(clock, "numberParentTransform", numbers);
            Set(clock, "waitButtonTransform", Wired(clock.gameObject, "Wait", clock.Wait).transform);
            Set(clock, "waitFill", Child<Image>(clock.gameObject, "WaitFill"));
            Set(clock, "timeText", Child<TextMeshProUGUI>(clock.gameObject, "Time"));
            rest.gameObject.SetActive(false);
            return rest;
        }

        // The note style a note's data names: a book of two pages, each section a text (or an image) row, turned by its next and previous buttons.
        static GameObject BookNote()
        {
            return Prefabs.Build("BookNote", b =>
            {
                b.AddComponent<RectTransform>();
                var book = b.AddComponent<BookNoteStyle>();
                book.leftPage = Child<RectTransform>(b, "LeftPage");
                book.rightPage = Child<RectTransform>(b, "RightPage");
                book.textContentPrefab = Prefabs.Build("NoteText", t => { t.AddComponent<RectTransform>(); Child<TextMeshProUGUI>(t, "Text"); });
                book.imageContentPrefab = Prefabs.Build("NoteImage", t => { t.AddComponent<RectTransform>(); Child<Image>(t, "Image"); });
                Wired(b, "NextPage", book.NextPage);
                Wired(b, "PreviousPage", book.PreviousPage);
            });
        }
    }
}
