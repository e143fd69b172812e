/*
 * Builds and runs the level editor's toolbar: fixed tool buttons plus one generated button per
 * data element, all routed through one press handler that picks the active tool and editor mode.
 * Setup must run first; it wires the child buttons, lays out the element buttons in a scrollable
 * container and selects the tile-add tool. The owner calls UpdateScroll every frame to drag that
 * container sideways, and the scrolling flag it sets also blocks tool presses so a drag is not
 * taken as a tap.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System.Collections;
using Causality.Model;

namespace Causality.View.Components
{
    public sealed class ComponentLevelEditorButtons : MonoBehaviour
    {
        /// <summary>
        /// After Setup this is never null, because SetEditorTool replaces a null button with the
        /// move button.
        /// </summary>
        public ComponentEditorButton selected { get; private set;  }
        public EditorMode mode { get; private set; }

        [SerializeField]
        private ComponentEditorButton _prefabEditorButton;

        /// <summary>
        /// Whether the element container is visible; only HandleModePressed with a real button
        /// source flips it.
        /// </summary>
        private bool _editComponents;
        private tk2dSlicedSprite _spriteBg;
        private Transform _containerComponents;

        private ViewLevelEditor _view;
        private UView.ViewController _controller;

        private ComponentEditorButton _buttonMove;
        private ComponentEditorButton _buttonEdit;
        private ComponentEditorButton _buttonTileAdd;
        private ComponentEditorButton _buttonTileRemove;
        private ComponentEditorButton _buttonConnections;
        private ComponentEditorButton _buttonCameraPoint;
        private ComponentEditorButton _buttonStrut;
        private ComponentEditorButton[] _buttonComponents;


        private bool _mouseDown;
        /// <summary>
        /// True when the current press began inside the scrollable strip, so drags elsewhere never
        /// move the container.
        /// </summary>
        private bool _mouseHit;
        private bool _isScrolling;
        private Vector3 _mouseLast;

        /// <summary>
        /// The maximum is the container's starting x and the minimum is that x moved left by how
        /// far the buttons overflow the screen.
        /// </summary>
        private float _scrollMin;
        private float _scrollMax;


        public void Setup(ViewLevelEditor view, UView.ViewController controller)
        {
            _view = view;
            _controller = controller;
            _editComponents = true;

            _spriteBg = transform.FindChild("SpriteBg").GetComponent<tk2dSlicedSprite>();
            _containerComponents = transform.FindChild("ContainerComponents");

			_buttonMove = transform.FindChild("ButtonMove").GetComponent<ComponentEditorButton>();
			_buttonEdit = transform.FindChild("ButtonEdit").GetComponent<ComponentEditorButton>();

			_buttonTileAdd = _containerComponents.FindChild("ButtonTileAdd").GetComponent<ComponentEditorButton>();
			_buttonTileRemove = _containerComponents.FindChild("ButtonTileRemove").GetComponent<ComponentEditorButton>();
			_buttonConnections = _containerComponents.FindChild("ButtonConnections").GetComponent<ComponentEditorButton>();
			_buttonCameraPoint = _containerComponents.FindChild("ButtonCameraPoint").GetComponent<ComponentEditorButton>();
			_buttonStrut = _containerComponents.FindChild("ButtonStrut").GetComponent<ComponentEditorButton>();

            _buttonMove.button.ButtonPressedEvent += HandleEditorButton;
            _buttonEdit.button.ButtonPressedEvent += HandleEditorButton;
            _buttonTileAdd.button.ButtonPressedEvent += HandleEditorButton;
            _buttonTileRemove.button.ButtonPressedEvent += HandleEditorButton;
            _buttonConnections.button.ButtonPressedEvent += HandleEditorButton;
            _buttonCameraPoint.button.ButtonPressedEvent += HandleEditorButton;
            _buttonStrut.button.ButtonPressedEvent += HandleEditorButton;


            int index = 0;
            int elementsLength = Singleton<DataController>.instance.elements.Length;
            _buttonComponents = new ComponentEditorButton[elementsLength];

            // Element buttons start at x 350 ((0 + 5) * 70) and are spaced 70 apart, leaving room
            // on the left for the fixed tool buttons.
            for(; index < elementsLength; index++)
            {
                var element = Singleton<DataController>.instance.elements[index];
                var button = Instantiate<ComponentEditorButton>(_prefabEditorButton, _containerComponents);
                button.transform.localPosition = new Vector3((index + 5) * 70, 0, 0);
                button.Setup(element);
                button.button.ButtonPressedEvent += HandleEditorButton;
                _buttonComponents[index] = button;
            }

            // Screen width in display units, so it compares directly with the 70-unit button
            // spacing.
            float screenWidth = Camera.main.pixelWidth / Singleton<DisplayController>.instance.scale;
            var dimensions = _spriteBg.dimensions;
            dimensions.x = screenWidth;
            _spriteBg.dimensions = dimensions;

            // After the loop index equals the element count; with 10 elements the content is 980
            // wide, and on an 800-wide screen the usable width is 450, so the container may slide
            // 530 units left. When all buttons fit, the overflow is 0 and min equals max, so
            // nothing scrolls.
            float containerWidth = (index + 4) * 70;
            float overflowWidth = Mathf.Max(containerWidth - (screenWidth - 350), 0);
            _scrollMin = _containerComponents.localPosition.x - overflowWidth;
            _scrollMax = _containerComponents.localPosition.x;

            // Goes through the normal handler, which skips it while an overlay is open; the null
            // source then applies the visible state without toggling it.
            HandleEditorButton(_buttonTileAdd.button);
            HandleModePressed(null);
        }

        public void UpdateScroll()
        {
            if(Input.GetMouseButton(0))
            {
                Vector3 mousePos = (Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition) / Singleton<DisplayController>.instance.scale;

                if(!_mouseDown)
                {
                    _mouseDown = true;
                    _mouseLast = mousePos;
                    // The strip is the bottom 70 units right of x 210, and only the first frame of
                    // a press decides it.
                    _mouseHit = mousePos.y <= 70 && mousePos.x >= 210;
                }

                if(_mouseHit)
                {
                    Vector3 delta = mousePos - _mouseLast;

                    // A horizontal move of more than 5 units starts a drag; from then on every
                    // delta moves the container, clamped to the scroll bounds.
                    if(_isScrolling || Mathf.Abs(delta.x) > 5)
                    {
                        Vector3 position = _containerComponents.localPosition;
                        position.x = Mathf.Clamp(position.x + delta.x, _scrollMin, _scrollMax);
                        _containerComponents.localPosition = position;
                        _isScrolling = true;
                    }

                    _mouseLast = mousePos;
                }
            }
            else if(_mouseDown)
            {
                _mouseDown = false;
                _mouseHit = false;

                // The flag is cleared two frames later, so button presses reported around the
                // release are still rejected by HandleEditorButton.
                if(_isScrolling)
                {
                    StartCoroutine(RoutineStopScroll());
                }
            }
        }

        private IEnumerator RoutineStopScroll()
        {
            yield return null;
            yield return null;
            _isScrolling = false;
        }

        public void Reset()
        {
            _editComponents = true;
            SetEditorTool(_buttonMove);
            HandleModePressed(null);
        }

        public void SetEditorTool(ComponentEditorButton button)
        {
            if(selected != null)
            {
                selected.ToggleSelected(false);
            }
            if(button == null)
            {
                button = _buttonMove;
            }
            
            // Connection highlights are cleared on every switch; the connections tool turns them
            // back on below.
            _view.ResetConnections();
            button.ToggleSelected(true);

            selected = button;

            if(button == _buttonTileAdd)
            {
                mode = EditorMode.AddTile;
            }
            else if(button == _buttonTileRemove)
            {
                mode = EditorMode.RemoveTile;
            }
            else if(button == _buttonMove)
            {
                // Pressing move while already in move mode recentres the scene camera on the
                // editor's focus point.
                if(mode == EditorMode.Move)
                {
                    _view.sceneComponents.ResetCamera(GameDefs.GetWorldPosition((int)LevelEditorController.cameraFocusPoint.x, (int)LevelEditorController.cameraFocusPoint.y, 5f));
                }

                mode = EditorMode.Move;
            }
            else if(button == _buttonEdit)
            {
                mode = EditorMode.Edit;
            }
            else if(button == _buttonConnections)
            {
                mode = EditorMode.Connections;
                _view.HighlightConnections(false, true);
            }
            else if(button == _buttonCameraPoint)
            {
                mode = EditorMode.CameraPoint;
            }
            else if(button == _buttonStrut)
            {
                mode = EditorMode.Strut;
            }
            else
            {
                mode = EditorMode.Element;
            }
        }

        private void HandleEditorButton(tk2dButton source)
        {
            // Presses are ignored while an overlay is open and during or just after a scroll drag.
            if(_controller.showingOverlays.Length > 0 || _isScrolling)
            {
                return;
            }

            var button = source.GetComponent<ComponentEditorButton>();
            SetEditorTool(button);
        }

        private void HandleModePressed(tk2dButton source)
        {
            // A null source only reapplies the current visibility, which Setup and Reset rely on.
            if(source != null)
            {
                _editComponents = !_editComponents;
            }

            if(_editComponents)
            {
                _containerComponents.gameObject.SetActive(true);
            }
            else
            {
                _containerComponents.gameObject.SetActive(false);

                // Hiding the container switches to the move tool, so no tool whose button is
                // hidden stays active; this goes through HandleEditorButton and so is skipped
                // while an overlay is open.
                if(mode != EditorMode.Move)
                {
                    HandleEditorButton(_buttonMove.button);
                }
            }
        }
    }
}
