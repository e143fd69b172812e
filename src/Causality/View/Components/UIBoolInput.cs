/*
 * A tick-box input whose value starts true and flips on each press of its tick button, with the
 * tick sprite's renderer shown only while the value is true.
 */
using UnityEngine;

namespace Causality.View.Components
{
    public class UIBoolInput : AbstractUIComponent
    {
        public bool IsActive { get; private set; }

        private tk2dButton _button;
        private tk2dSprite _sprite;

        public override object GetComponentValue()
        {
            return IsActive;
        }

        public override void SetComponentValue(object v)
        {
            // The cast throws for anything but a boxed bool, and Setup must have run so the sprite
            // exists.
            IsActive = (bool)v;
            _sprite.GetComponent<Renderer>().enabled = IsActive;
        }

        public void Setup()
        {
            IsActive = true;

            _button = transform.FindChild("ButtonTick").GetComponent<tk2dButton>();
            _sprite = _button.GetComponent<tk2dSprite>();

            _button.viewCamera = Camera.main;
            _button.ButtonPressedEvent += HandleButtonPressedEvent;
            _sprite.GetComponent<Renderer>().enabled = IsActive;
        }

        private void HandleButtonPressedEvent (tk2dButton source)
        {
            IsActive = !IsActive;
            _sprite.GetComponent<Renderer>().enabled = IsActive;
        }
    }
}
