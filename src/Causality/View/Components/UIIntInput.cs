/*
 * A numeric stepper whose buttons add or subtract one, with every change clamped to the range set
 * on the component and written to the label.
 */
using UnityEngine;

namespace Causality.View.Components
{
    public class UIIntInput : AbstractUIComponent
    {
        public int amount
        {
            get
            {
                return _amount;
            }
            // The setter writes the label, so Setup must run before any value is assigned; with a
            // range of 0 to 5, pressing next at 5 keeps 5.
            set
            {
                _amount = Mathf.Clamp(value, minAmount, maxAmount);
                _textLabel.text = _amount.ToString();
                _textLabel.Commit();
            }
        }
        public int minAmount;
        public int maxAmount;
        public int startAmount;
        private int _amount;

        private tk2dButton _buttonNext;
        private tk2dButton _buttonPrev;
        private tk2dTextMesh _textLabel;

		public override object GetComponentValue()
		{
			return amount;
		}

		public override void SetComponentValue (object v)
		{
			// The cast throws unless v is a boxed int; out-of-range values are clamped.
			amount = (int)v;
		}

        public void Setup()
        {
            _buttonNext = transform.FindChild("ButtonNext").GetComponent<tk2dButton>();
            _buttonPrev = transform.FindChild("ButtonPrev").GetComponent<tk2dButton>();
            _textLabel = transform.FindChild("TextLabel").GetComponent<tk2dTextMesh>();

            _buttonNext.viewCamera = Camera.main;
            _buttonPrev.viewCamera = Camera.main;

            _buttonNext.ButtonPressedEvent += HandleNextPressed;
            _buttonPrev.ButtonPressedEvent += HandlePrevPressed;

            // The start value is clamped like any other assignment.
            amount = startAmount;
        }

        private void HandlePrevPressed(tk2dButton source)
        {
            amount--;
        }

        private void HandleNextPressed(tk2dButton source)
        {
            amount++;
        }
    }
}
