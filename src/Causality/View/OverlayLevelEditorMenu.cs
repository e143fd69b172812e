/*
 * Drives the level editor's menu overlay. It finds its buttons, level-name label and time-slot
 * input among its children, wires each button to a handler, and refreshes the label, input and
 * button layout every time it is shown. Each handler calls into LevelEditorController and then
 * closes the overlay. Save and Close first push the edited time-slot count back into the
 * controller; New, Load and Quit do not, so an edited count is dropped on those paths.
 */
using Causality.Model;
using Causality.View.Components;
using UnityEngine;

namespace Causality.View
{
    public sealed class OverlayLevelEditorMenu : AbstractViewWithSelectables
    {

        /// <summary>
        /// Child object names looked up under this transform in OnCreate; they must match the names
        /// in the scene hierarchy.
        /// </summary>
        const string kTextLevelName = "TextLevelName";
        const string kButtonNew = "ButtonNew";
        const string kButtonSave = "ButtonSave";
        const string kButtonSaveAs = "ButtonSaveAs";
        const string kButtonLoad = "ButtonLoad";
        const string kButtonClose = "ButtonClose";
        const string kButtonQuit = "ButtonQuit";
        const string kInputSlots = "InputSlots";

        tk2dTextMesh _textLevelName;
        tk2dButton _buttonNew;
        tk2dButton _buttonSave;
        tk2dButton _buttonSaveAs;
        tk2dButton _buttonLoad;
        tk2dButton _buttonClose;
        tk2dButton _buttonQuit;
        UIIntInput _timeSlots;

        protected override void OnCreate()
        {
            _textLevelName = transform.FindChild(kTextLevelName).GetComponent<tk2dTextMesh>();
            _buttonNew = transform.FindChild(kButtonNew).GetComponent<tk2dButton>();
            _buttonSave = transform.FindChild(kButtonSave).GetComponent<tk2dButton>();
            _buttonSaveAs = transform.FindChild(kButtonSaveAs).GetComponent<tk2dButton>();
            _buttonLoad = transform.FindChild(kButtonLoad).GetComponent<tk2dButton>();
            _buttonClose = transform.FindChild(kButtonClose).GetComponent<tk2dButton>();
            _buttonQuit = transform.FindChild(kButtonQuit).GetComponent<tk2dButton>();

            // Camera.main is read once here, so the buttons keep this camera even if the main
            // camera changes later.
            _buttonNew.viewCamera = Camera.main;
            _buttonSave.viewCamera = Camera.main;
            _buttonSaveAs.viewCamera = Camera.main;
            _buttonLoad.viewCamera = Camera.main;
            _buttonClose.viewCamera = Camera.main;
            _buttonQuit.viewCamera = Camera.main;

            _buttonNew.ButtonPressedEvent += HandleNewPressed;
            _buttonSave.ButtonPressedEvent += HandleSavePressed;
            // Save As shares the Save handler, and HandleSavePressed tells the two apart by the
            // source button.
            _buttonSaveAs.ButtonPressedEvent += HandleSavePressed;
            _buttonLoad.ButtonPressedEvent += HandleLoadPressed;
            _buttonClose.ButtonPressedEvent += HandleClosePressed;
            _buttonQuit.ButtonPressedEvent += HandleQuitPressed;

            _timeSlots = transform.FindChild(kInputSlots).GetComponent<UIIntInput>();
            _timeSlots.Setup();
        }

        private void HandleQuitPressed(tk2dButton source)
        {
            // Switches to the level-select view with null data before removing this overlay.
            this.ChangeLocation<ViewLevelSelect>(null);
            this.CloseOverlay<OverlayLevelEditorMenu>();
        }

        protected override void OnShowStart(object data)
        {
			base.OnShowStart(data);

            // Without a loaded level the label shows a placeholder instead of a file name.
            _textLevelName.text = LevelEditorController.HasLevelLoaded ? LevelEditorController.fileName : "<NEW LEVEL>";
            _textLevelName.Commit();
            // The input is refilled from the controller on every show, so a count left unsaved
            // after Quit, New or Load is not shown again.
            _timeSlots.amount = LevelEditorController.totalTimeSlots;

            // With no level loaded, Save As is hidden. With a level loaded, the Save sprite is
            // resized to 230 units wide and moved to x = -120.
            if (!LevelEditorController.HasLevelLoaded)
            {
                _buttonSaveAs.gameObject.SetActive(false);
            }
            else
            {
                var sprite = _buttonSave.GetComponent<tk2dSlicedSprite>();
                var dimensions = sprite.dimensions;
                dimensions.x = 230f;
                sprite.dimensions = dimensions;

                var position = sprite.transform.localPosition;
                position.x = -120f;
                sprite.transform.localPosition = position;
            }
        }

        private void HandleNewPressed(tk2dButton source)
        {
            LevelEditorController.New();
            this.CloseOverlay<OverlayLevelEditorMenu>();
        }


        private void HandleSavePressed(tk2dButton source)
        {
            SaveSettings();
            // The flag passed to Save is true only when the Save As button was the source.
            LevelEditorController.Save(source == _buttonSaveAs);
            this.CloseOverlay<OverlayLevelEditorMenu>();
        }


        private void HandleLoadPressed(tk2dButton source)
        {
            LevelEditorController.LoadFile();
            this.CloseOverlay<OverlayLevelEditorMenu>();
        }


        private void HandleClosePressed(tk2dButton source)
        {
            SaveSettings();
            this.CloseOverlay<OverlayLevelEditorMenu>();
        }


        /// <summary>
        /// Copies the time-slot input into the controller; Save and Close call it so the count is
        /// stored before saving or leaving.
        /// </summary>
        private void SaveSettings()
        {
            LevelEditorController.SetTotalTimeslots(_timeSlots.amount);
        }

    }
}
