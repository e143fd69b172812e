/*
 * Asks for a file name for Save As. The text input and two buttons are found and wired once in
 * OnCreate. Save hands the entered name to LevelEditorController.SaveAs and closes the overlay,
 * while Cancel closes it without saving.
 */
using Causality.Model;
using Causality.View.Components;
using UnityEngine;

namespace Causality.View
{
    public sealed class OverlayLevelEditorSave : AbstractViewWithSelectables
    {

        const string kComponentTextInput = "ComponentTextInput";
        const string kButtonSave = "ButtonSave";
        const string kButtonCancel = "ButtonCancel";

        tk2dButton _buttonSave;
        tk2dButton _buttonCancel;
        UITextInput _textInput;

        protected override void OnCreate()
        {
            _textInput = transform.FindChild(kComponentTextInput).GetComponent<UITextInput>();
            _textInput.Setup();

            _buttonSave = transform.FindChild(kButtonSave).GetComponent<tk2dButton>();
            _buttonCancel = transform.FindChild(kButtonCancel).GetComponent<tk2dButton>();

            _buttonSave.viewCamera = Camera.main;
            _buttonCancel.viewCamera = Camera.main;

            _buttonSave.ButtonPressedEvent += HandleSavePressed;
            _buttonCancel.ButtonPressedEvent += HandleCancelPressed;
        }

        private void HandleSavePressed(tk2dButton source)
        {
            // A null or empty name is ignored and the overlay stays open, so nothing is saved
            // until a name is typed.
            if (!string.IsNullOrEmpty(_textInput.text))
            {
                LevelEditorController.SaveAs(_textInput.text);
                this.CloseOverlay<OverlayLevelEditorSave>();
            }
        }


        private void HandleCancelPressed(tk2dButton source)
        {
            this.CloseOverlay<OverlayLevelEditorSave>();
        }

    }
}
