/*
 * A cycling selector over the values of an enum type: Setup loads the values, the next and
 * previous buttons step through them with wrap-around, and the label shows the current value in
 * upper case. Setup must run before any value is read or set.
 */
using System;
using UnityEngine;

namespace Causality.View.Components
{
    public class UIEnumInput : AbstractUIComponent
    {
        public Type enumType { get; private set; }
        public int currentIndex { get; private set; }

        private tk2dButton _buttonNext;
        private tk2dButton _buttonPrev;
        private tk2dTextMesh _textLabel;
        private Array _values;

        public object currentValue
        {
            get { return _values.GetValue(currentIndex); }
        }

        public override object GetComponentValue()
        {
            return currentValue;
        }

        public override void SetComponentValue(object v)
        {
            // Matches with Equals on the boxed values; a value not in the list leaves the
            // selection unchanged.
            int index = Array.IndexOf(_values, v);
            if(index > -1)
            {
                currentIndex = index;
                SetEnumValue();
            }
        }

        public void Setup(Type enumType)
        {
            this.enumType = enumType;

            _buttonNext = transform.FindChild("ButtonNext").GetComponent<tk2dButton>();
            _buttonPrev = transform.FindChild("ButtonPrev").GetComponent<tk2dButton>();
            _textLabel = transform.FindChild("TextLabel").GetComponent<tk2dTextMesh>();

            _buttonNext.viewCamera = Camera.main;
            _buttonPrev.viewCamera = Camera.main;

            _buttonNext.ButtonPressedEvent += HandleNextPressed;
            _buttonPrev.ButtonPressedEvent += HandlePrevPressed;

            // Selection always starts at the first value.
            currentIndex = 0;
            _values = UtilsEnum.GetEnumValues(enumType);
            SetEnumValue();
        }

        private void HandlePrevPressed(tk2dButton source)
        {
            currentIndex--;
            // Stepping back from the first value wraps to the last, so index 0 of 3 becomes 2, and
            // next wraps 2 back to 0.
            if(currentIndex < 0)
            {
                currentIndex = _values.Length - 1;
            }
			SetEnumValue();
        }

        private void HandleNextPressed(tk2dButton source)
        {
            currentIndex++;
            if(currentIndex >= _values.Length)
            {
                currentIndex = 0;
            }
			SetEnumValue();
        }

        private void SetEnumValue()
        {
            _textLabel.text = _values.GetValue(currentIndex).ToString().ToUpper();
            _textLabel.Commit();
        }
    }
}
