/*
 * Builds a property editor for one element tile each time it opens, with one label and one typed
 * input per property of the tile's element. The inputs are filled from a copy of the tile's state
 * at the edited time slot and kept in a dictionary keyed by property. When the overlay starts
 * hiding, their values are written into that copy, which replaces the tile's state only if it
 * differs from the original.
 */
using System;
using System.Collections.Generic;
using Causality.Game;
using Causality.Game.Display;
using Causality.Model;
using Causality.Model.Data;
using Causality.View.Components;
using UnityEngine;

namespace Causality.View
{
    public sealed class OverlayLevelEditorProperties : AbstractViewWithSelectables
    {

        /// <summary>
        /// Templates cloned for every property in OnShowStart; the property's type decides which
        /// input prefab is used.
        /// </summary>
        [Header("Prefabs")]
        [SerializeField] tk2dTextMesh _prefabUILabel = null;
        [SerializeField] UIEnumInput _prefabUIEnumInput = null;
        [SerializeField] UITextInput _prefabUITextInput = null;
        [SerializeField] UIBoolInput _prefabUIBoolInput = null;
        [SerializeField] UIIntInput _prefabUIIntInput = null;

        const string kTextTitle = "TextTitle";
        const string kButtonDone = "ButtonDone";
        const string kContainerItems = "ContainerItems";
        /// <summary>
        /// Row layout: labels sit at x = -100, inputs sit 50 units further right, and each row is
        /// 60 units below the previous one.
        /// </summary>
        const float kInputX = -100f;
        const float kInputOffset = 50f;
        const int kInputDistance = -60;

        tk2dButton _buttonDone;
        tk2dTextMesh _textTitle;
        Transform _containerItems;
        ElementTile _tile;
        /// <summary>
        /// State read from the tile on show, kept only to detect whether anything changed.
        /// </summary>
        AbstractElementState _stateOld;
        /// <summary>
        /// Clone of _stateOld that the inputs are written into on hide.
        /// </summary>
        AbstractElementState _state;
        Dictionary<PropertyVO, AbstractUIComponent> _properties;

        protected override void OnCreate()
        {
            _textTitle = transform.FindChild(kTextTitle).GetComponent<tk2dTextMesh>();
            _buttonDone = transform.FindChild(kButtonDone).GetComponent<tk2dButton>();
            _containerItems = transform.FindChild(kContainerItems);

            _buttonDone.viewCamera = Camera.main;

            _buttonDone.ButtonPressedEvent += HandleDonePressed;
        }

        protected override void OnShowStart(object data)
        {
            base.OnShowStart(data);
            // data is expected to be the ElementTile being edited.
            _tile = data as ElementTile;
            // The state at the edited slot serves as both the starting values and the baseline
            // that later edits are compared against.
            _stateOld = _tile.GetStateAt(_tile.vo.HasStatesLocked ? 0 : LevelEditorController.currentTimeSlot);
            // Elements whose states are locked are always edited at slot 0, whatever slot the
            // editor is on.
            _state = _stateOld.Clone(new Timeslot(_tile.vo.HasStatesLocked ? 0 : LevelEditorController.currentTimeSlot));

            _textTitle.text = "EDITING " + _tile.vo.name.ToUpper();
            _textTitle.Commit();

            _properties = new Dictionary<PropertyVO, AbstractUIComponent>();
            // Row i is placed at y = i * -60. For example, the third property (i = 2) gets its
            // label at (-100, -120) and its input at (-50, -120).
            for (int i = 0, n = _tile.vo.properties.Length; i < n; i++)
            {
                var prop = _tile.vo.properties[i];

                var uiLabel = Instantiate(_prefabUILabel);
                uiLabel.text = prop.displayName.ToUpper();
                uiLabel.Commit();
                uiLabel.transform.parent = _containerItems;
                uiLabel.transform.localPosition = new Vector3(kInputX, i * kInputDistance, 0f);

                AbstractUIComponent uiComponent = null;
                // Enum, string, bool and int properties each get a matching input, and Setup is
                // called after the type-specific fields are set.
                if (prop.type.IsEnum)
                {
                    uiComponent = Instantiate(_prefabUIEnumInput);
                    (uiComponent as UIEnumInput).Setup(prop.type);
                }
                else if (prop.type == typeof(string))
                {
                    uiComponent = Instantiate(_prefabUITextInput);
                    (uiComponent as UITextInput).Setup();
                }
                else if (prop.type == typeof(bool))
                {
                    uiComponent = Instantiate(_prefabUIBoolInput);
                    (uiComponent as UIBoolInput).Setup();
                }
                else if (prop.type == typeof(int))
                {
                    // Int properties are limited to 0..totalTimeSlots, using the slot count at the
                    // moment the overlay opens.
                    uiComponent = Instantiate(_prefabUIIntInput);
                    (uiComponent as UIIntInput).minAmount = 0;
                    (uiComponent as UIIntInput).maxAmount = LevelEditorController.totalTimeSlots;
                    (uiComponent as UIIntInput).Setup();
                }

                uiComponent.transform.parent = _containerItems;
                uiComponent.transform.localPosition = new Vector3(kInputX + kInputOffset, i * kInputDistance, 0f);
                uiComponent.SetComponentValue(_state.GetProperty(prop));

                // Dictionary.Add throws on a repeated key, so each property may appear only once
                // in the element's property list.
                _properties.Add(prop, uiComponent);

            }
        }

        protected override void OnHideStart()
        {
            // Every input's current value is written back, whether it was edited or not; the
            // equality check below decides whether the tile changes.
            foreach (var kvp in _properties)
            {
                _state.SetProperty(kvp.Key, kvp.Value.GetComponentValue());
            }

            // SetState is skipped when nothing differs from the state read on show.
            if (!_state.Equals(_stateOld))
            {
                _tile.SetState(_state);
            }
            base.OnHideStart();
        }


        /// <summary>
        /// Pressing Done only closes the overlay; the edits are applied in OnHideStart.
        /// </summary>
        private void HandleDonePressed(tk2dButton source)
        {
            this.CloseOverlay<OverlayLevelEditorProperties>();
        }


    }
}
