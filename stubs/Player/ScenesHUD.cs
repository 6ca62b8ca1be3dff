// Stand-in for the editor's HUD content in the in-game UI prefab: quick-slot, ability and companion bars, compass, favourites wheel, NPC stealth marks, check/XP/lock/faction/journal/level/item pop-ups, dialog reputation, pickup tooltip, the layers' and the hovered item's key hints.
using System.Collections.Generic;
using Garrato.UI;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Garrato.Player
{
    public static partial class GameContent
    {
        // The HUD's parts: what the HUD layer and the in-game UI hold, the pop-ups, the key hints, and the widgets of the dialog and inventory layers.
        static void BuildHUD(GameGUIManager gui, LayerUI inventory)
        {
            GameObject root = gui.gameObject, hud = gui.hudLayer.gameObject;
            // The in-game UI is saved inactive: the HUD shows it once it opens (the player has spawned by then), and it stays up under the layers that hide the HUD.
            GameObject inGame = gui.inGameUI.gameObject;
            inGame.SetActive(false);

            // The quick-slot bar: one entry per filled slot (key, icon, count, cooldown).
            var quickSlots = Child<HUDQuickslotUI>(inGame, "QuickSlots");
            quickSlots.listRoot = Child<RectTransform>(quickSlots.gameObject, "Slots");
            quickSlots.slotItemPrefab = Prefabs.Build("HUDQuickSlot", s =>
            {
                var slot = CooldownSlot<HUDQuickSlotItemUI>(s);
                Set(slot, "keyText", Child<TextMeshProUGUI>(s, "Key"));
                Set(slot, "countText", Child<TextMeshProUGUI>(s, "Count"));
            });

            // The ability bar: one entry per slotted ability (key, icon, lock, cooldown).
            var abilities = Child<HUDAbilityUI>(inGame, "Abilities");
            abilities.listRoot = Child<RectTransform>(abilities.gameObject, "Slots");
            abilities.slotItemPrefab = Prefabs.Build("HUDAbilitySlot", s =>
            {
                var slot = CooldownSlot<HUDAbilityItemUI>(s);
                Set(slot, "keyText", Child<TextMeshProUGUI>(s, "Key"));
                Set(slot, "lockImage", Child<Image>(s, "Lock"));
            });

            // The companions' bars: name, level, despawn time, health and kill-timer bars and status effect icons.
            var companions = Child<CompanionHUDUI>(inGame, "Companions");
            Set(companions, "listTransform", Child<RectTransform>(companions.gameObject, "List"));
            Set(companions, "companionObject", Prefabs.Build("CompanionHUDItem", c =>
            {
                c.AddComponent<RectTransform>();
                var item = c.AddComponent<CompanionHUDItemUI>();
                item.healthbarName = Child<TextMeshProUGUI>(c, "Name");
                item.healthbarLevel = Child<TextMeshProUGUI>(c, "Level");
                item.despawnTime = Child<TextMeshProUGUI>(c, "DespawnTime");
                item.healthBarData = Bar(c, "Health");
                item.timerBarData = Bar(c, "Timer");
                item.statusEffectUI = Child<StatusEffectListUI>(c, "StatusEffects");
                item.statusEffectUI.statusEffectIconTransform = item.statusEffectUI.transform;
                item.statusEffectUI.statusEffectIconPrefab = Prefabs.Build("StatusEffectIcon", i =>
                {
                    i.AddComponent<RectTransform>();
                    var icon = i.AddComponent<StatusEffectIconPrefabUI>();
                    icon.image = i.AddComponent<Image>();
                    icon.levelText = Child<TextMeshProUGUI>(i, "Level");
                    icon.timeText = Child<TextMeshProUGUI>(i, "Time");
                });
            }));

            Child<CompassUI>(inGame, "Compass");

            // The favourites wheel, saved inactive: the favourites key held on the HUD shows it.
            var wheel = Child<QuickSlotListUI>(hud, "FavoriteWheel");
            wheel.entryRoot = wheel.transform;
            wheel.entryPrefab = Prefabs.Build("FavoriteEntry", e => { e.AddComponent<RectTransform>(); e.AddComponent<Image>(); });
            wheel.nameText = Child<TextMeshProUGUI>(wheel.gameObject, "Name");
            wheel.gameObject.SetActive(false);
            hud.AddComponent<QuickSlotInput>().quickSlotListUI = wheel;

            // The HUD's scene-marker overlay (markers over the world, on the canvas); it marks each NPC while the player crouches: aware, investigating or unseen.
            var markers = Child<SceneMarkerUI>(inGame, "SceneMarkers");
            markers.canvas = gui.canvas;
            markers.markerContainer = markers.transform;
            markers.markerPrefab = Prefabs.Build("SceneMarker", m => { m.AddComponent<RectTransform>(); m.AddComponent<SceneMarkerPrefab>().image = m.AddComponent<Image>(); });
            var stealth = markers.gameObject.AddComponent<NPCStealthUI>();
            stealth.markerAsset = Assets.Create<SceneMarkerData>(null, d => d.npcAboveHead = 0.3f);
            stealth.awareIcon = Icon("aware");
            stealth.investigatingIcon = Icon("investigating");
            stealth.invisibleIcon = Icon("unseen");
            gui.hudLayer.sceneMarkerUI = markers;

            // The looked-at pickup's tooltip: its name and a text row per line.
            TooltipUI tooltip = gui.hudLayer.lookAtUI.lookatPickupUI;
            tooltip.headerName = Child<TextMeshProUGUI>(tooltip.gameObject, "Name");
            tooltip.listParent = Child<RectTransform>(tooltip.gameObject, "Rows");
            tooltip.tooltipStringPrefab = Prefabs.Build("TooltipRow", r => { r.AddComponent<RectTransform>(); r.AddComponent<TextMeshProUGUI>(); });

            // The info pop-ups, initialized once the player loads: checks and XP.
            var popups = Child<InitializeManagerUI>(root, "Popups").gameObject;
            var check = Popup<SkillCheckInfoUI>(popups, "SkillCheck", out GameObject panel);
            Set(check, "headerText", Child<TextMeshProUGUI>(panel, "Header"));
            Set(check, "contentText", Child<TextMeshProUGUI>(panel, "Content"));
            Set(check, "successHeaderText", "Check succeeded");
            Set(check, "failHeaderText", "Check failed");
            var reputation = Popup<ReputationInfoUI>(popups, "ReputationCheck", out panel);
            Set(reputation, "headerText", Child<TextMeshProUGUI>(panel, "Header"));
            Set(reputation, "contentText", Child<TextMeshProUGUI>(panel, "Content"));
            Set(reputation, "successHeader", "Reputation +{0}%");
            Set(reputation, "failHeader", "Reputation -{0}%");
            var xp = Popup<XPInfoUI>(popups, "XP", out panel);
            Set(xp, "contentText", Child<TextMeshProUGUI>(panel, "Content"));
            Set(xp, "contentString", "+{0} XP");
            // The lock pop-ups: {0} is the lock's object, {1} its level.
            var lockpick = Popup<LockpickInfoUI>(popups, "Lockpick", out panel);
            Set(lockpick, "headerText", Child<TextMeshProUGUI>(panel, "Header"));
            Set(lockpick, "contentText", Child<TextMeshProUGUI>(panel, "Content"));
            Set(lockpick, "successHeaderText", "Lock picked");
            Set(lockpick, "failHeaderText", "Lockpick broken");
            Set(lockpick, "noPickHeaderText", "No lockpick");
            Set(lockpick, "successContentText", "{0} (level {1})");
            Set(lockpick, "failContentText", "{0} (level {1})");
            Set(lockpick, "noPickContentText", "You need a lockpick for {0}.");
            var breakLock = Popup<BreakLockInfoUI>(popups, "BreakLock", out panel);
            Set(breakLock, "headerText", Child<TextMeshProUGUI>(panel, "Header"));
            Set(breakLock, "contentText", Child<TextMeshProUGUI>(panel, "Content"));
            Set(breakLock, "successHeaderText", "Lock broken");
            Set(breakLock, "failHeaderText", "Lock held");
            Set(breakLock, "successContentText", "{0} (level {1})");
            Set(breakLock, "failContentText", "{0} (level {1})");
            // The faction pop-ups: a bounty change ({0} the amount, {1} the faction), and a standing that moves into another of the seven steps.
            var bounty = Popup<BountyInfoUI>(popups, "Bounty", out panel);
            Set(bounty, "headerText", Child<TextMeshProUGUI>(panel, "Header"));
            Set(bounty, "contentText", Child<TextMeshProUGUI>(panel, "Content"));
            Set(bounty, "bountyGainHeader", "Bounty +{0}");
            Set(bounty, "bountyLossHeader", "Bounty {0}");
            Set(bounty, "bountySetHeader", "Bounty set to {0}");
            var faction = Popup<FactionInfoUI>(popups, "Faction", out panel);
            Set(faction, "factionNameText", Child<TextMeshProUGUI>(panel, "Name"));
            Set(faction, "contentText", Child<TextMeshProUGUI>(panel, "Content"));
            var steps = new List<FactionInfoUI.RelationshipCategory>();
            foreach (string step in new[] { "Vilified", "Hated", "Disliked", "Neutral", "Accepted", "Liked", "Idolized" })
                steps.Add(new FactionInfoUI.RelationshipCategory { relationshipString = step, upBlurb = "{0} think better of you.", downBlurb = "{0} think less of you." });
            Set(faction, "relationshipCategories", steps);
            Set(faction, "upColor", Color.green);
            Set(faction, "downColor", Color.red);
            // The journal's newest entry, the level gained and the items given or taken.
            var journal = Popup<JournalInfoUI>(popups, "Journal", out panel);
            Set(journal, "contentText", Child<TextMeshProUGUI>(panel, "Content"));
            var levelUp = Popup<LevelUpInfoUI>(popups, "LevelUp", out panel);
            Set(levelUp, "contentText", Child<TextMeshProUGUI>(panel, "Content"));
            Set(levelUp, "contentString", "Level {0}");
            var items = Popup<InventoryChangeInfoUI>(popups, "InventoryChange", out panel);
            Set(items, "contentText", Child<TextMeshProUGUI>(panel, "Content"));

            // The open layer's key hints: a row per hint (name and key) in the list.
            gui.keybindUI = Child<LayerKeybindUI>(root, "Keybinds");
            gui.keybindUI.listTransform = Child<RectTransform>(gui.keybindUI.gameObject, "List");
            gui.keybindUI.layerKeybindItemUIPrefab = Prefabs.Build("LayerKeybind", k =>
            {
                k.AddComponent<RectTransform>();
                var item = k.AddComponent<LayerKeybindItemUI>();
                item.enableContainer = Child<RectTransform>(k, "Enabled").gameObject;
                item.keybindName = Child<TextMeshProUGUI>(item.enableContainer, "Name");
                item.keybindCode = Child<TextMeshProUGUI>(item.enableContainer, "Key");
            });

            // The hovered item's key hints (Equip, Quickslot, Favorite, Drop...): a row per hint, its label and key, on a background shown while there are hints.
            var inputPanel = Child<InputPanelUI>(root, "InputPanel");
            Set(inputPanel, "listRoot", Child<RectTransform>(inputPanel.gameObject, "List"));
            Set(inputPanel, "imageIfVisible", inputPanel.gameObject.AddComponent<Image>());
            Set(inputPanel, "prefab", Prefabs.Build("InputPanelOption", o =>
            {
                o.AddComponent<RectTransform>();
                var option = o.AddComponent<InputPanelOptionUI>();
                Set(option, "labelText", Child<TextMeshProUGUI>(o, "Label"));
                var key = Child<InputKeyDisplayUI>(o, "Key");
                key.keyText = Child<TextMeshProUGUI>(key.gameObject, "Text");
                Set(option, "keyDisplay", key);
            }));

            // The dialog's reputation mark: an icon coloured by how the speaker stands with the player (seven steps, hated to loved), its tooltip a row per standing.
            var colors = new List<Color>();
            for (int i = 0; i < 7; i++) colors.Add(Color.Lerp(Color.red, Color.green, i / 6f));
            var sprites = new List<Sprite>(new Sprite[7]);
            var mark = Child<DialogReputationUI>(gui.dialogPanel.gameObject, "Reputation");
            mark.owningTransform = Child<RectTransform>(mark.gameObject, "Mark");
            mark.image = mark.owningTransform.gameObject.AddComponent<Image>();
            mark.reputationColors = colors;
            mark.reputationSprites = sprites;
            mark.tooltipPrefab = Prefabs.Build("ReputationTooltip", t =>
            {
                t.AddComponent<RectTransform>();
                var list = t.AddComponent<DialogReputationTooltipUI>();
                list.listTransform = t.transform;
                list.reputationTooltipItem = Prefabs.Build("ReputationTooltipRow", r =>
                {
                    r.AddComponent<RectTransform>();
                    var row = r.AddComponent<DialogReputationTooltipItemUI>();
                    row.image = r.AddComponent<Image>();
                    row.titleText = Child<TextMeshProUGUI>(r, "Title");
                    row.statusText = Child<TextMeshProUGUI>(r, "Status");
                    row.reputationColors = colors;
                    row.reputationSprites = sprites;
                });
            });

            // The inventory's ability list: a row per known ability (name, icon, slotted mark) whose button slots or unslots it.
            var abilityList = Child<AbilityEquipListUI>(inventory.gameObject, "Abilities");
            Set(abilityList, "listTransform", Child<RectTransform>(abilityList.gameObject, "List"));
            Set(abilityList, "abilityItemPrefab", Prefabs.Build("AbilityEquipItem", a =>
            {
                a.AddComponent<RectTransform>();
                var row = a.AddComponent<AbilityEquipItemUI>();
                row.nameText = Child<TextMeshProUGUI>(a, "Name");
                row.iconImage = Child<Image>(a, "Icon");
                row.equipIcon = Child<RectTransform>(a, "Slotted");
                Wired(a, "SlotAbility", row.ButtonOnClick);
            }));
        }

        // A quick-bar entry: icon, selection frame and cooldown fill; a flash fades back in a quarter second.
        static T CooldownSlot<T>(GameObject s) where T : CooldownItemSlotUI
        {
            s.AddComponent<RectTransform>();
            var slot = s.AddComponent<T>();
            Set(slot, "iconImage", Child<Image>(s, "Icon"));
            Set(slot, "selectedFrameImage", Child<Image>(s, "Frame"));
            Set(slot, "cooldownImage", Child<Image>(s, "Cooldown"));
            Set(slot, "flashColor", Color.white);
            Set(slot, "flashSpeed", 4f);
            return slot;
        }

        // A blank icon.
        static Sprite Icon(string name)
        {
            var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = name;
            return sprite;
        }

        // A bar: its container and the fill in it.
        static AttributeBarData Bar(GameObject parent, string name)
        {
            var container = Child<RectTransform>(parent, name).gameObject;
            return new AttributeBarData { containerUI = container, fill = Child<Image>(container, "Fill") };
        }

        // A pop-up: its panel, saved inactive, shows for two seconds and hides (blank show and hide clips of a quarter second).
        static T Popup<T>(GameObject parent, string name, out GameObject panelObject) where T : MonoBehaviour
        {
            var popup = Child<T>(parent, name);
            var panel = Child<AnimatedUI>(popup.gameObject, "Panel");
            panelObject = panel.gameObject;
            Set(panel, "showAnimation", new AnimationClip { name = "show", length = 0.25f });
            Set(panel, "hideAnimation", new AnimationClip { name = "hide", length = 0.25f });
            Set(panel, "autoHide", true);
            Set(panel, "hideTime", 2f);
            panel.gameObject.SetActive(false);
            Set(popup, "animatedUI", panel);
            return popup;
        }
    }
}
