/*
 * Turns raw key events into the one hardware button held now: Escape, Enter, Up and Down map to
 * Back, Enter, Up and Down, and every other key is ignored. Only one button is tracked, so a
 * second press replaces the first. ButtonStateChanged is raised only when the held button really
 * changes.
 */
using System;
using System.Windows.Forms;

using Honeywell.SPMFlex.MainApp.Platform;

namespace Honeywell.SPMFlex.MainApp.LocalUI.Input
{
    // Maps the key presses of the device's four buttons to the button held now.
    public class ButtonKeyProcessor
    {
        private HardwareButton downButton = HardwareButton.None;

        public event Action ButtonStateChanged;

        public ButtonKeyProcessor(RotationController rotationController)
        {
        }

        public HardwareButton DownButton
        {
            get { return downButton; }
        }

        public void KeyDown(Keys keyData)
        {
            HardwareButton button = ToButton(keyData);
            if (button != HardwareButton.None)
            {
                SetDownButton(button);
            }
        }

        public void KeyUp(Keys keyData)
        {
            HardwareButton button = ToButton(keyData);
            // A release counts only for the held button: hold Up, press Down, then release Up, and
            // Down stays held.
            if (button != HardwareButton.None && button == downButton)
            {
                SetDownButton(HardwareButton.None);
            }
        }

        private void SetDownButton(HardwareButton button)
        {
            // Pressing the held button again changes nothing and raises no event.
            if (button == downButton)
            {
                return;
            }

            downButton = button;
            if (ButtonStateChanged != null)
            {
                ButtonStateChanged();
            }
        }

        private static HardwareButton ToButton(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Escape:
                    return HardwareButton.Back;

                case Keys.Enter:
                    return HardwareButton.Enter;

                case Keys.Up:
                    return HardwareButton.Up;

                case Keys.Down:
                    return HardwareButton.Down;

                default:
                    return HardwareButton.None;
            }
        }
    }
}
