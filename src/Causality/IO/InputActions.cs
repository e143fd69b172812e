/*
 * Declares the game's named player actions with InControl and builds three axes from pairs of
 * them. The constructor creates the actions and axes, and SetupBindings attaches default gamepad,
 * keyboard and mouse bindings. selectXValue and selectYValue turn the selection axes into whole
 * steps.
 */
using InControl;

using UnityEngine;

namespace Causality.IO
{
    public class InputActions : PlayerActionSet
    {
        public PlayerAction back;
        public PlayerAction reset;
        public PlayerAction confirm;
        public PlayerAction timeForward, timeBackwards;
        public PlayerAction selectLeft, selectRight, selectUp, selectDown;
        public PlayerAction mouse;
        public PlayerOneAxisAction time;
        public PlayerOneAxisAction selectX, selectY;

        public InputActions()
        {
            back = CreatePlayerAction("Go Back");
            reset = CreatePlayerAction("Reset Level");
            confirm = CreatePlayerAction("Confirm Selection");
            timeForward = CreatePlayerAction("Move Time Forwards");
            timeBackwards = CreatePlayerAction("Move Time Backwards");
            selectLeft = CreatePlayerAction("Select Left");
            selectRight = CreatePlayerAction("Select Right");
            selectUp = CreatePlayerAction("Select Up");
            selectDown = CreatePlayerAction("Select Down");
            mouse = CreatePlayerAction("Mouse");

            // The first action is the negative side: Move Time Backwards gives negative time
            // values, and for selectY, down is negative and up is positive.
            time = CreateOneAxisPlayerAction(this.timeBackwards, this.timeForward);
            selectX = CreateOneAxisPlayerAction(this.selectLeft, this.selectRight);
            selectY = CreateOneAxisPlayerAction(this.selectDown, this.selectUp);
        }

        /// <summary>
        /// Rounding makes an analog push under halfway read 0 and a fuller one read -1 or 1.
        /// GameInputController compares this with the last frame's value, so a held direction moves
        /// the selection only once.
        /// </summary>
        public int selectXValue { get { return Mathf.RoundToInt(this.selectX.Value); } }
        public int selectYValue { get { return Mathf.RoundToInt(this.selectY.Value); } }

        public void SetupBindings()
        {
            // The mouse action gets both buttons and all four pointer axis directions.
            mouse.AddDefaultBinding(Mouse.LeftButton);
            mouse.AddDefaultBinding(Mouse.RightButton);
            mouse.AddDefaultBinding(Mouse.PositiveX);
            mouse.AddDefaultBinding(Mouse.NegativeX);
            mouse.AddDefaultBinding(Mouse.PositiveY);
            mouse.AddDefaultBinding(Mouse.NegativeY);

            // Either Command on a gamepad or Escape on the keyboard.
            back.AddDefaultBinding(InputControlType.Command);
            back.AddDefaultBinding(Key.Escape);

            // Reset is Action2 or R; GameInputController fires its reset event when this is
            // released.
            reset.AddDefaultBinding(InputControlType.Action2);
            reset.AddDefaultBinding(Key.R);

            // Confirm accepts Action1, Space and both Enter keys.
            confirm.AddDefaultBinding(InputControlType.Action1);
            confirm.AddDefaultBinding(Key.Space);
            confirm.AddDefaultBinding(Key.PadEnter);
            confirm.AddDefaultBinding(Key.Return);

            // Each selection direction takes the D-pad, the left stick, an arrow key and a WASD
            // key.
            selectLeft.AddDefaultBinding(InputControlType.DPadLeft);
            selectLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
            selectLeft.AddDefaultBinding(Key.LeftArrow);
            selectLeft.AddDefaultBinding(Key.A);

            selectRight.AddDefaultBinding(InputControlType.DPadRight);
            selectRight.AddDefaultBinding(InputControlType.LeftStickRight);
            selectRight.AddDefaultBinding(Key.RightArrow);
            selectRight.AddDefaultBinding(Key.D);

            selectUp.AddDefaultBinding(InputControlType.DPadUp);
            selectUp.AddDefaultBinding(InputControlType.LeftStickUp);
            selectUp.AddDefaultBinding(Key.UpArrow);
            selectUp.AddDefaultBinding(Key.W);

            selectDown.AddDefaultBinding(InputControlType.DPadDown);
            selectDown.AddDefaultBinding(InputControlType.LeftStickDown);
            selectDown.AddDefaultBinding(Key.DownArrow);
            selectDown.AddDefaultBinding(Key.S);

            // Time forward uses the right trigger, right bumper, right stick right, or E.
            timeForward.AddDefaultBinding(InputControlType.RightTrigger);
            timeForward.AddDefaultBinding(InputControlType.RightBumper);
            timeForward.AddDefaultBinding(InputControlType.RightStickRight);
            timeForward.AddDefaultBinding(Key.E);

            // Time backwards mirrors this with the left trigger and bumper, right stick left, and
            // Q.
            timeBackwards.AddDefaultBinding(InputControlType.LeftTrigger);
            timeBackwards.AddDefaultBinding(InputControlType.LeftBumper);
            timeBackwards.AddDefaultBinding(InputControlType.RightStickLeft);
            timeBackwards.AddDefaultBinding(Key.Q);
        }
    }
}
