/*
 * A single-line text field that polls mouse or touch input itself: a release over its background
 * gives it focus and clears the text, and while focused it types from the frame's keyboard string.
 * The stored text keeps its case but is shown in upper case, and an empty unfocused field shows
 * the placeholder at half opacity.
 */
using System;
using UnityEngine;

namespace Causality.View.Components
{
    public class UITextInput : AbstractUIComponent
    {
        public string text { get; private set; }
        public bool hasFocus { get; private set; }
        public string emptyText = string.Empty;

        private tk2dTextMesh _textInput;
        private tk2dSlicedSprite _spriteBg;

        public override object GetComponentValue()
        {
            return text;
        }

        public override void SetComponentValue(object v)
        {
            // Any object is stored in its ToString form.
            SetText(v.ToString());
        }

        public void Setup()
        {
            _textInput = transform.FindChild("TextInput").GetComponent<tk2dTextMesh>();
            _spriteBg = transform.FindChild("SpriteBg").GetComponent<tk2dSlicedSprite>();
            hasFocus = false;
            SetText(string.Empty);
        }

        private bool _mouseDown;
        private Vector3 _mouseLast;

        protected void Update()
        {
            if(Input.GetMouseButton(0))
            {
                Vector3 mousePos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;

                if(!_mouseDown)
                {
                    _mouseDown = true;
                }

                _mouseLast = mousePos;
            }
            else if(_mouseDown)
            {
                // Focus is decided on release, using the last position seen while the button was
                // held.
                Ray ray = Camera.main.ScreenPointToRay(_mouseLast);
                RaycastHit hit;
                if(Physics.Raycast(ray, out hit))
                {
                    // Clicking the background while unfocused focuses and clears; any other hit,
                    // including the background while focused, drops focus and redraws. A release
                    // that hits nothing leaves focus as it was.
                    if(!hasFocus && hit.collider == _spriteBg.GetComponent<Collider>())
                    {
                        hasFocus = true;
                        SetText(string.Empty);
                    }
                    else
                    {
                        hasFocus = false;
                        SetText(text);
                    }
                }
                
                _mouseDown = false;
            }

            if(hasFocus)
            {
                string newText = text;

                string input = Input.inputString;
                char character;
                for(int index = 0, length = input.Length; index < length; index++)
                {
                    character = input[index];
                    // Backspace removes the last character and does nothing on an empty string.
                    if (character == "\b"[0])
                    {
                        if (newText.Length != 0)
                        {
                            newText = newText.Substring(0, newText.Length - 1);
                        }
                    }
                    else if ((character == "\n"[0]) || (character == "\r"[0]))
                    {
                        // Enter or return drops focus, but the loop still appends any characters
                        // after it in this frame's string.
                        hasFocus = false;
                    }
                    else
                    {
                        newText += character;
                    }
                }

                if(newText != text)
                {
                    SetText(newText);
                }
            }
        }

        private void SetText(string txt)
        {
            text = txt;
            // Only an empty unfocused field shows the placeholder; a focused empty field shows
            // nothing, at full opacity.
            if(string.IsNullOrEmpty(txt) && !hasFocus)
            {
                _textInput.text = emptyText.ToUpper();
                _textInput.color = _textInput.color.SetAlpha(0.5f);
            }
            else
            {
                _textInput.text = txt.ToUpper();
                _textInput.color = _textInput.color.SetAlpha(1);
            }
            _textInput.Commit();
        }
    }
}
